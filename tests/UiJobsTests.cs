/*
 * Drives the example game's scenes with typed commands and checks, job by job, three things: the
 * text on screen, the values kept in PlayerPrefs, and what the backend recorded in its
 * BackendState. Most tests start with Jogo.Novo, log in with Jogo.Entrar, then feed command
 * strings through R. R stops at the first command that does not apply. The screen is read through
 * Mostra, Todas and Coluna. Each of them splits a screen line at its first double space, with the
 * object path before it and the shown value after it. Backend collections are mostly read and
 * changed inside lock(S.Lock), and "wait" commands give scene loads and requests time to finish
 * before the next assertion.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using QuavitorServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests;

// One test a job (SCOPE.md 1-8, 14-17, 20-23): the example's scenes driven by typed commands, then what the
// screen shows, what PlayerPrefs keep and what the backend recorded.
public class UiJobsTests
{
    /// <summary>
    /// S is an expression-bodied property, so it is read again on each access and always reflects
    /// whatever State the server holds at that moment.
    /// </summary>
    static BackendState S => Jogo.Servidor.State;
    static string Cena => UnityHost.CurrentScene;
    static string Url => Jogo.Servidor.BaseUrl;

    // Runs commands, each of which must apply (a missing or inactive button fails).
    static void R(params string[] comandos)
    {
        // Jogo.Run returns an empty string when a command applied. Any other text fails this
        // assertion and stops the commands after it, so a later command never runs on top of a
        // step that did not happen.
        foreach (var c in comandos) Assert.Equal("", Jogo.Run(c));
    }

    // What the screen shows for the object at this path (its line after the path).
    static string Mostra(string caminho) => Parte(Jogo.Linha(caminho));

    /// <summary>
    /// The message label at the Canvas root. Its values look like "\"text\" cor #RRGGBB", so the
    /// colour is compared together with the text.
    /// </summary>
    static string Msg => Mostra("Canvas/TxtMensagem");

    // The same for every object whose path ends so, in screen order.
    static string[] Todas(string caminho) =>
        Jogo.Ecra().Split('\n').Where(l => l.Split("  ")[0].EndsWith(caminho)).Select(Parte).ToArray();

    /// <summary>
    /// Joins the matches of Todas with newlines, so a whole column of cards can be compared with
    /// one raw string literal. Todas matches on the path part by suffix, which is why card messages
    /// are read as "Card(Clone)/TxtMensagem": a bare "TxtMensagem" would also match the Canvas
    /// label.
    /// </summary>
    static string Coluna(string caminho) => string.Join("\n", Todas(caminho));

    /// <summary>
    /// Keeps everything after the first double space. For example, "Canvas/TxtMensagem  \"Ok\" cor
    /// #00FF00" gives "\"Ok\" cor #00FF00". A line with no double space gives an empty string.
    /// </summary>
    static string Parte(string linha) => linha.Contains("  ") ? linha.Substring(linha.IndexOf("  ") + 2) : "";

    /// <summary>
    /// Game.Find can return null, as other tests assert, and GetComponent on that null result
    /// throws. The object must therefore exist and carry an Image.
    /// </summary>
    static Sprite SpriteDe(string caminho) => Game.Find(caminho).GetComponent<Image>().sprite;

    /// <summary>
    /// Uses a fixed pattern and the invariant culture, so expected end dates built from backend
    /// values match the screen text on any machine locale.
    /// </summary>
    static string Data(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    // Countdowns (dd:hh:mm:ss) tick while the test runs: their seconds are not compared.
    static string SemSegundos(string s) => Regex.Replace(s, @"(\d\d:\d\d:\d\d):\d\d", "$1:ss");

    [Fact]
    public void Job01_Login_Erros_Sessao_LembrarMe_Mensagens()
    {
        // Gives a fresh game and backend. The Single() calls below depend on this, since they
        // expect exactly one recorded login.
        Jogo.Novo();
        R("click BtnEntrar");
        // Each click shows only the first rule that fails: an empty email, then the email format,
        // then a missing password.
        Assert.Equal("\"O email é obrigatório.\" cor #FF0000", Msg);
        R("type InputEmail ana@quavitor", "click BtnEntrar");
        Assert.Equal("\"Email inválido.\" cor #FF0000", Msg);
        R("type InputEmail ana@quavitor.test", "click BtnEntrar");
        Assert.Equal("\"Necessita de introduzir a password.\" cor #FF0000", Msg);
        // With a wrong password the scene stays on LoginScene and the error is shown in red.
        Jogo.Entrar("ana@quavitor.test", "errada");
        Assert.Equal("LoginScene", Cena);
        Assert.Equal("\"Email ou password incorretos.\" cor #FF0000", Msg);

        Jogo.Entrar();
        Assert.Equal("MainMenuScene", Cena);
        // The token stored locally must be the very one the backend issued, and Single() also
        // proves that only this one login was recorded.
        lock (S.Lock) Assert.Equal(S.Logins.Single().auth_token, PlayerPrefs.GetString("auth_token"));
        // Compared as one tuple, so a failure prints all four stored values at once.
        Assert.Equal((1, "ana", 20, 1), (PlayerPrefs.GetInt("id_usuario"), PlayerPrefs.GetString("nickname"),
            PlayerPrefs.GetInt("numero_tokens"), PlayerPrefs.GetInt("sessao_ativa")));

        // next start: the remembered email (the password is not kept), and the kick message left for the LoginScene
        Assert.False(PlayerPrefs.HasKey("saved_password"));
        // Set before Game.Start so that the LoginScene finds this message on the next start.
        PlayerPrefs.SetString("login_pending_error_msg", "Foi desligado: sessão aberta noutro dispositivo.");
        Game.Start();
        Assert.Equal("input \"ana@quavitor.test\"", Mostra("InputEmail"));
        // The email is restored on start, but the password field comes back empty.
        Assert.Equal("input \"\"", Mostra("InputPassword"));
        Assert.Equal("\"Foi desligado: sessão aberta noutro dispositivo.\" cor #FF0000", Msg);
        PlayerPrefs.SetString("login_success_msg", "Password alterada.");
        Game.Start();
        // Success messages are shown in green, while every error message in these tests is shown
        // in red.
        Assert.Equal("\"Password alterada.\" cor #00FF00", Msg);
    }

    [Fact]
    public void Job02_Logout_LocalNoMenu_EServidorAposEnvioFalhado()
    {
        Jogo.Novo();
        Jogo.Entrar();
        // The short wait lets the logout finish before the scene is checked.
        R("click BtnLogout", "wait 0.2");
        Assert.Equal("LoginScene", Cena);
        // Both session keys are gone, yet the remembered email is still filled in on the login
        // form.
        Assert.False(PlayerPrefs.HasKey("auth_token") || PlayerPrefs.HasKey("id_usuario"));
        Assert.Equal("input \"ana@quavitor.test\"", Mostra("InputEmail"));
        // The first login is still open on the backend, which proves the menu logout did not reach
        // the server.
        lock (S.Lock) Assert.False(S.Logins[0].terminada);   // local only

        // a training run ends (no points left); the backend refuses the result; "Voltar" logs out on the server
        R("type InputPassword ana123", "click BtnEntrar", "wait 0.5", "click BtnJogar", "wait 1.5", "click BtnAcao#3", "click BtnConfirmar", "wait 190");
        // The long wait lets the training run out, so the Missão Incompleta popup appears without
        // the user answering.
        Assert.Equal("\"Missão Incompleta\"", Mostra("PopupPergunta/TxtTitulo"));
        // Marking the session as cancelled on the backend makes it refuse the result that
        // BtnValidar sends.
        lock (S.Lock) S.Sessoes.Single().estado = "cancelada";
        R("click BtnValidar", "wait 0.5");
        // After the refusal, the popup turns into Resultado Pendente, and the same button now
        // reads Voltar.
        Assert.Equal("\"Resultado Pendente\"", Mostra("PopupPergunta/TxtTitulo"));
        Assert.Equal("\"Voltar\"", Mostra("BtnValidar/Text"));
        R("click BtnValidar", "wait 0.5");
        Assert.Equal("LoginScene", Cena);
        // This is the second login, index 1, and unlike the first one it is ended on the server.
        lock (S.Lock) Assert.True(S.Logins[1].terminada);
        Assert.False(PlayerPrefs.HasKey("auth_token"));
    }

    [Fact]
    public void Job03_Navegacao_SceneLoader_ResultadosManager_Menu()
    {
        Jogo.Novo();
        R("click BtnRegistar");
        Assert.Equal("RegistarScene", Cena);
        // BtnVoltar returns to LoginScene first, so BtnEsqueciPassword is found there.
        R("click BtnVoltar", "click BtnEsqueciPassword");
        Assert.Equal("ForgotPasswordScene", Cena);
        R("click BtnVoltar");
        Assert.Equal("LoginScene", Cena);
        R("click BtnSair");
        // BtnSair ends the game, and Game.Start brings it back so the rest of the test can go on.
        Assert.True(Game.Ended);
        Game.Start();

        Jogo.Entrar();
        // The 1.5 second wait used before every JogarScene check gives the prize cards time to
        // load.
        R("click BtnJogar", "wait 1.5");
        Assert.Equal("JogarScene", Cena);
        R("click BtnVoltar", "click BtnResultados", "wait 0.5");
        Assert.Equal("ResultadosScene", Cena);
        R("click BtnVoltar");
        Assert.Equal("MainMenuScene", Cena);

        // A prize row opens that prize's ranking, and a ranking row then opens
        // DetalheResultadoScene.
        R("click BtnResultados", "wait 0.5", "click LinhaPremio(Clone)", "wait 0.5", "click Content/Linha(Clone)");
        Assert.Equal("DetalheResultadoScene", Cena);
        R("click BtnVoltar");   // ResultadosManager.VoltarAoMenu
        Assert.Equal("MainMenuScene", Cena);
        R("click BtnLogout");
        Assert.Equal("LoginScene", Cena);
    }

    [Fact]
    public void Job04_ListaDeMissoes_CartaoPorPremio_Estados_Tokens()
    {
        Jogo.Novo();
        Jogo.Entrar();
        R("click BtnJogar", "wait 1.5");
        // End dates are taken from the backend before comparing, because cards 1 and 4 show a
        // fixed date rather than a countdown.
        string fim1 = Data(S.Premios[0].Fim), fim4 = Data(S.Premios[3].Fim);

        // Ana starts with 20 tokens, the same value stored in PlayerPrefs in the login job.
        Assert.Equal("\"Tokens: 20\"", Mostra("TxtTokens"));
        Assert.Equal("""
            "1 - Auscultadores Bluetooth" cor #FFD300
            "2 - Smartwatch Desportivo" cor #FFD300
            "3 - Treino Diário" cor #4CD8FF
            "4 - Consola Portátil" cor #FFD300
            "5 - Tablet 11 polegadas" cor #FFD300
            """, Coluna("TxtNomePremio"));
        // StartsWith is used because only the first three costs are checked, and the training card
        // reads Grátis in a different colour.
        Assert.StartsWith("""
            "Custo: <color=#FFD700>5 Tokens</color>"
            "Custo: <color=#FFD700>3 Tokens</color>"
            "Custo: <color=#6EE7FF>Grátis</color>"
            """, Coluna("TxtCusto"));
        // The countdowns go through SemSegundos, so "00:23:59:42" and "00:23:59:17" both become
        // "00:23:59:ss".
        Assert.Equal("""
            "Inicio: <color=#FFD400>00:23:59:ss</color>"
            "Inicio: <color=#00FF00>Missão a decorrer.</color>"
            "Inicio: <color=#00FF00>Missão a decorrer.</color>"
            "Inicio: <color=#FF0000>Missão cancelada.</color>"
            "Inicio: <color=#FF0000>Missão terminada.</color>"
            """, SemSegundos(Coluna("TxtInicio")));
        Assert.Equal($"""
            "Finaliza a: <color=#FFD400>{fim1}</color>"
            "Finaliza a: <color=#FFD400>01:23:59:ss</color>"
            "Finaliza a: <color=#FFD400>29:23:59:ss</color>"
            "Finaliza a: <color=#FF0000>{fim4}</color>"
            "Finaliza a: <color=#FF0000>Missão terminada.</color>"
            """, SemSegundos(Coluna("TxtFim")));
        // The registration count is shown in red while it is below the minimum. A prize with 0
        // registered and a minimum of 0 shows both numbers in green.
        Assert.Equal("""
            "Inscritos: <color=#FF0000>1</color> / <color=#00FF00>3</color> mínimo"
            "Inscritos: <color=#00FF00>2</color> / <color=#00FF00>2</color> mínimo"
            "Inscritos: <color=#00FF00>0</color> / <color=#00FF00>0</color> mínimo"
            "Inscritos: <color=#FF0000>2</color> / <color=#00FF00>5</color> mínimo"
            "Inscritos: <color=#00FF00>3</color> / <color=#00FF00>2</color> mínimo"
            """, Coluna("TxtInscritos"));
        Assert.Equal("""
            "" cor #FF0000
            "*** Inscrito ***" cor #FF0000
            "Tentativas restantes hoje: 3" cor #8CE5FF
            "Não houve inscrições suficientes. Tokens devolvidos." cor #FF0000
            "Já realizou a missão." cor #FF0000
            """, Coluna("Card(Clone)/TxtMensagem"));
        // ended prizes (4, 5): no action, no provisional results
        Assert.Equal("\"Inscrever\"\n\"Jogar\"\n\"Treinar\"", Coluna("BtnAcao/Text"));
        // Three of the five cards, the ones not yet ended, offer provisional results.
        Assert.Equal(3, Todas("BtnResultados/Text").Count(t => t == "\"Resultado Provisório\""));

        R("click BtnResultados#1");
        // The #1 suffix picks the first card, and its message is read at index 0 of Todas.
        Assert.Equal("\"Não há Resultados provisórios!\" cor #FF0000", Todas("Card(Clone)/TxtMensagem")[0]);
        R("click BtnResultados#2", "wait 0.5");
        Assert.Equal("\"Resultados provisórios\"", Mostra("Canvas/TxtTitulo"));

        // back within a minute: the prizes come from PremiosRuntimeStore, not the backend
        lock (S.Lock) S.Premios[0].nome_premio = "Mudado no servidor";
        R("click BtnVoltar", "wait 0.5");
        Assert.Equal("\"1 - Auscultadores Bluetooth\" cor #FFD300", Todas("TxtNomePremio")[0]);

        // the missions' state cannot be read: each card says so and offers no action on a guessed state
        MissaoEstadoApi.Instance.urlGetEstadoMissao = Jogo.RespostaVazia();
        R("click BtnVoltar", "click BtnJogar", "wait 1.5");
        Assert.All(Todas("Card(Clone)/TxtMensagem"), m => Assert.Equal("\"Resposta inválida.\" cor #FF0000", m));
        // Only three cards are listed here: the action buttons of the running prizes, all
        // inactive.
        Assert.Equal(new[] { "[botão inativo]", "[botão inativo]", "[botão inativo]" }, Todas("Card(Clone)/BtnAcao"));
    }

    [Fact]
    public void Job05_Inscricao_PagaTokens_SemTokensVaiComprar()
    {
        Jogo.Novo();
        Jogo.Entrar();
        // The action on card 1 registers for prize 1, which costs 5 tokens, and a confirmation
        // prompt comes first.
        R("click BtnJogar", "wait 1.5", "click BtnAcao#1");
        Assert.Equal("\"Tem a certeza?\"", Mostra("TxtConfirmacao"));
        R("click BtnConfirmar", "wait 0.5");
        // 20 minus 5 gives 15. The same 15 is then checked in PlayerPrefs and in the backend
        // player record.
        Assert.Equal("\"Tokens: 15\"", Mostra("TxtTokens"));
        Assert.Equal("\"*** Inscrito ***\" cor #FF0000", Todas("Card(Clone)/TxtMensagem")[0]);
        Assert.Equal(("[botão inativo]", "\"Inscrito\""), (Mostra("BtnAcao"), Mostra("BtnAcao/Text")));
        // The registration count goes up to 2 but stays below the minimum of 3, so it is still
        // red.
        Assert.Contains("#FF0000>2</color> / <color=#00FF00>3</color>", Mostra("TxtInscritos"));
        Assert.Equal(15, PlayerPrefs.GetInt("numero_tokens"));
        lock (S.Lock) Assert.Equal(15, S.Jogadores[0].tokens);
        lock (S.Lock) Assert.Contains(S.Inscricoes, i => i.id_usuario == 1 && i.id_premio == 1 && i.tokens_pagos == 5);

        // rui has 3 tokens, the prize costs 5
        R("click BtnVoltar", "click BtnLogout", "wait 0.2");
        Jogo.Entrar("rui@quavitor.test", "rui123");
        R("click BtnJogar", "wait 1.5", "click BtnAcao#1", "click BtnConfirmar", "wait 0.5");
        // Not enough tokens leads to ComprarTokensScene, and the backend keeps rui's 3 tokens with
        // no registration added.
        Assert.Equal("ComprarTokensScene", Cena);
        lock (S.Lock) Assert.Equal(3, S.Jogadores[1].tokens);
        lock (S.Lock) Assert.DoesNotContain(S.Inscricoes, i => i.id_usuario == 2 && i.id_premio == 1);
    }

    [Fact]
    public void Job06_IniciarMissao_Recusas_SampleScene_CancelaSessaoAntiga()
    {
        Jogo.Novo();
        // Three finished training sessions today for user 2 use up the three daily attempts
        // checked later.
        lock (S.Lock)   // rui already trained 3 times today
            for (int i = 0; i < 3; i++)
                S.Sessoes.Add(new SessaoMissao { id_usuario = 2, id_premio = 3, estado = "finalizada", inicio = DateTime.Now });
        Jogo.Entrar("rui@quavitor.test", "rui123");
        R("click BtnJogar", "wait 1.5", "click BtnAcao#2", "click BtnAcao#3");
        Assert.Equal(new[] { "\"Já realizou a missão.\" cor #FF0000", "\"Tentativas esgotadas de hoje.\" cor #FF0000" },
            Todas("Card(Clone)/TxtMensagem").Skip(1).Take(2));
        R("click BtnVoltar", "click BtnLogout", "wait 0.2");
        Jogo.Entrar("eva@quavitor.test", "eva123");
        R("click BtnJogar", "wait 1.5", "click BtnAcao#2");
        Assert.Equal("\"Não se inscreveu a tempo.\" cor #FF0000", Todas("Card(Clone)/TxtMensagem")[1]);
        // The refusals add no session: the count is still the three seeded above.
        lock (S.Lock) Assert.Equal(3, S.Sessoes.Count);

        // iniciar_missao.php answers with an empty body: the card says so and can be tried again
        string iniciar = IniciarMissaoApi.Instance.urlIniciarMissao;
        // The real address is saved first, so it can be put back once the empty-answer case has
        // been checked.
        IniciarMissaoApi.Instance.urlIniciarMissao = Jogo.RespostaVazia();
        R("click BtnAcao#3", "click BtnConfirmar", "wait 0.5");
        Assert.Equal("\"Resposta vazia.\" cor #FF0000", Todas("Card(Clone)/TxtMensagem")[2]);
        // Restored, so that the retry below reaches the backend.
        IniciarMissaoApi.Instance.urlIniciarMissao = iniciar;

        R("click BtnAcao#3", "click BtnConfirmar", "wait 0.5");
        Assert.Equal("SampleScene", Cena);
        // Starting the mission stores the chosen prize's id and name for SampleScene.
        Assert.Equal((3, "Treino Diário"), (PlayerPrefs.GetInt("premio_atual_id"), PlayerPrefs.GetString("premio_atual_nome")));

        // the app restarts with that session still open: the next start cancels it first
        Game.Start();
        R("type InputPassword eva123", "click BtnEntrar", "wait 0.5", "click BtnJogar", "wait 1.5", "click BtnAcao#3", "click BtnConfirmar", "wait 0.5");
        Assert.Equal("SampleScene", Cena);
        lock (S.Lock)
        {
            var eva = S.Sessoes.Where(s => s.id_usuario == 3).ToList();
            // Eva's sessions in stored order: the old one is now cancelled, and the new one is
            // open.
            Assert.Equal(new[] { "cancelada", "aberta" }, eva.Select(s => s.estado));
            Assert.Equal("Sessão antiga cancelada automaticamente antes de iniciar nova missão.", eva[0].motivo);
        }
    }

    [Fact]
    public void Job07_ImagensDoPremio_Popup_Cache()
    {
        Jogo.Novo();
        Jogo.Entrar();
        R("click BtnJogar", "wait 1.5", "click ImgPremio#1", "wait 0.5");
        // Opening the viewer for prize 1 caches both of its pictures under their full addresses.
        Assert.True(RemoteImageCache.TryGetSprite(Url + "img/premio1_1.png", out Sprite s1));
        Assert.True(RemoteImageCache.TryGetSprite(Url + "img/premio1_2.png", out Sprite s2));
        // Assert.Same checks that the card and the viewer use the very Sprite object from the
        // cache, not a second load.
        Assert.Same(s1, SpriteDe("ImgPremio#1"));
        Assert.Same(s1, SpriteDe("ImgViewer"));
        R("click BtnSeguinte");
        Assert.Same(s2, SpriteDe("ImgViewer"));
        R("click BtnSeguinte");
        Assert.Same(s1, SpriteDe("ImgViewer"));   // wraps around
        R("click BtnFechar");
        // Closing the viewer removes it from the scene.
        Assert.Null(Game.Find("ImgViewer"));

        // one picture: no previous/next
        R("click ImgPremio#3", "wait 0.5");
        Assert.Equal("imagem 8x8", Mostra("ImgViewer"));
        // With ??, both buttons have to be absent for the result to be null.
        Assert.Null(Game.Find("BtnSeguinte") ?? Game.Find("BtnAnterior"));
    }

    [Fact]
    public void Job08_DetalhesDoPremio_DoCartaoEDoRanking_Miniaturas()
    {
        Jogo.Novo();
        Jogo.Entrar();
        R("click BtnJogar", "wait 1.5", "click BtnDetalhes#1", "wait 0.5");
        Assert.Equal("DetalhesPremioScene", Cena);
        Assert.Equal("\"Auscultadores Bluetooth\"", Mostra("TxtNome"));
        Assert.Equal("\"Auscultadores sem fios com cancelamento de ruído.\"", Mostra("TxtDescricao"));
        // Prize 1 has two thumbnails with different sprites, and the first one is shown as the
        // main picture.
        Assert.Equal(new[] { "imagem 8x8", "imagem 8x8" }, Todas("Thumb(Clone)"));
        Assert.NotSame(SpriteDe("Thumb(Clone)#1"), SpriteDe("Thumb(Clone)#2"));
        Assert.Same(SpriteDe("Thumb(Clone)#1"), SpriteDe("ImgPrincipal"));
        R("click Thumb(Clone)#2");
        // Clicking a thumbnail swaps the main picture to that thumbnail's sprite.
        Assert.Same(SpriteDe("Thumb(Clone)#2"), SpriteDe("ImgPrincipal"));
        R("click BtnVoltar");
        Assert.Equal("JogarScene", Cena);

        // from the ranking's prize picture, and back to the ranking
        R("click BtnVoltar", "click BtnResultados", "wait 0.5", "click LinhaPremio(Clone)#1", "wait 0.5", "click BtnPremioTopo", "wait 0.5");
        // The ranking's top picture opens the details of prize 5, the prize shown first in the
        // results list.
        Assert.Equal("\"Tablet 11 polegadas\"", Mostra("TxtNome"));
        R("click BtnVoltar", "wait 0.5");
        // Voltar returns to the ranking it came from, not to JogarScene.
        Assert.Equal("ResultadosScene2", Cena);
    }

    [Fact]
    public void Job14_SessaoExpirada_VoltaAoLoginComMensagem()
    {
        Jogo.Novo();
        Jogo.Entrar();
        R("click BtnJogar", "wait 1.5");
        // Clearing the logins makes the stored token unknown to the backend, so the next request
        // is treated as an expired session.
        lock (S.Lock) S.Logins.Clear();   // the backend forgets the login
        R("click BtnAcao#3", "click BtnConfirmar", "wait 0.5");
        Assert.Equal("LoginScene", Cena);
        Assert.Equal("\"A sua sessão expirou. Faça login novamente.\" cor #FF0000", Msg);
        // The session keys are cleared, while the remembered email stays.
        Assert.False(PlayerPrefs.HasKey("auth_token") || PlayerPrefs.HasKey("id_usuario"));
        Assert.Equal("input \"ana@quavitor.test\"", Mostra("InputEmail"));   // remember-me kept
        // The refused start created no session.
        lock (S.Lock) Assert.Empty(S.Sessoes);
    }

    [Fact]
    public void Job15_ListaDeResultados_Vencedores_Paginas()
    {
        Jogo.Novo();
        // The extra prizes end 10 days before Arranque, minus i minutes, so 101 is the newest of
        // them and 140 the oldest.
        lock (S.Lock)   // 40 more finished prizes, older than prize 4: 42 = 2 pages of 35
            for (int i = 1; i <= 40; i++)
                S.Premios.Add(new QuavitorServer.Premio { id_premio = 100 + i, nome_premio = "Treino antigo " + i,
                    Inicio = S.Arranque.AddDays(-30), Fim = S.Arranque.AddDays(-10).AddMinutes(-i) });
        string fim5 = Data(S.Premios[4].Fim);
        Jogo.Entrar();
        R("click BtnResultados", "wait 0.5");

        Assert.Equal("\"Selecione uma missão para ver os detalhes.\"", Mostra("TxtInfo"));
        Assert.Equal(35, Todas("LinhaPremio(Clone)").Length);
        // Rows are ordered by end date, most recent first, so prize 5 comes before prize 4, then
        // 101.
        Assert.StartsWith("\"5 - Tablet 11 polegadas\"\n\"4 - Consola Portátil\"\n\"101 - Treino antigo 1\"\n", Coluna("TxtNomePremio"));
        Assert.Equal($"\"Terminou a: {fim5}\"", Todas("TxtDataFim")[0]);
        // Only the first two rows are checked: ana won prize 5, shown in green, and prize 4 had no
        // winners.
        Assert.StartsWith("\"Vencedores: ana (Ganhou!)\" cor #00FF00\n\"Sem vencedores\"\n", Coluna("TxtVencedores"));
        Assert.StartsWith("\"Missão terminada.\"\n\"Não houve inscrições suficientes. Tokens devolvidos.\"\n", Coluna("Premio(Clone)/TxtMensagem"));
        // The dropdown shows its selected index, 0, followed by its page labels.
        Assert.Equal("dropdown 0 {1, 2}", Mostra("DropdownPaginas"));

        R("click BtnPaginaSeguinte");
        // The second page holds 42 minus 35, which is 7 rows, and the next-page button is gone on
        // the last page.
        Assert.Equal(7, Todas("LinhaPremio(Clone)").Length);
        Assert.Equal("dropdown 1 {1, 2}", Mostra("DropdownPaginas"));
        Assert.Null(Game.Find("BtnPaginaSeguinte"));
        // Choosing index 0 in the dropdown goes back to the first page.
        R("select DropdownPaginas 0");
        Assert.Equal("\"5 - Tablet 11 polegadas\"", Todas("LinhaPremio(Clone)/TxtNomePremio")[0]);

        R("click LinhaPremio(Clone)#1", "wait 0.5");
        Assert.Equal("ResultadosScene2", Cena);
        // The prize id is padded to four digits, so prize 5 reads 0005.
        Assert.StartsWith("\"ID Prémio: 0005 |", Mostra("TxtInfoPremio"));
    }

    [Fact]
    public void Job16_Ranking_Empates_Cores_Inscritos_SemResultados()
    {
        Jogo.Novo();
        // Read before logging in, for the header line compared below.
        string fim5 = Data(S.Premios[4].Fim);
        Jogo.Entrar("rui@quavitor.test", "rui123");
        R("click BtnResultados", "wait 0.5", "click LinhaPremio(Clone)#1", "wait 0.5");

        Assert.Equal("\"Resultados da missão\"", Mostra("Canvas/TxtTitulo"));
        Assert.Equal($"\"ID Prémio: 0005 | Prémio: Tablet 11 polegadas | Data final: {fim5}\"", Mostra("TxtInfoPremio"));
        Assert.Equal("imagem 8x8", Mostra("ImgPremioTopo"));   // the prize's picture, not the placeholder
        Assert.Equal("\"Detalhes\"", Mostra("BtnDetalhesTopo/Text"));
        // Equal results, points and time share 2nd place. The winner's line is gold, the logged-in
        // player's line (rui) is green, and eva's line has no colour.
        Assert.Equal("""
            "1º  ana (id:1) | R: 7 | P: 850 | T: 05:12.45" cor #FFD300
            "2º  rui (id:2) | R: 6 | P: 900 | T: 04:58.10" cor #00FF00
            "2º  eva (id:3) | R: 6 | P: 900 | T: 04:58.10"
            """, Coluna("Linha(Clone)/Text"));
        Assert.Equal("dropdown 0 {1}", Mostra("DropdownPaginas"));

        // prize 4 ended below its minimum: who was registered and got the tokens back
        R("click BtnVoltar", "wait 0.5");
        Assert.Equal("ResultadosScene", Cena);
        R("click LinhaPremio(Clone)#2", "wait 0.5");
        // The second row is prize 4. Its ranking lists each registered player with the tokens
        // refunded.
        Assert.Equal("\"ana (id:1) | 4 tokens devolvidos\"\n\"rui (id:2) | 4 tokens devolvidos\"", Coluna("Linha(Clone)/Text"));

        // provisional ranking of the training, nobody played yet; Voltar goes back to JogarScene
        R("click BtnVoltar", "click BtnVoltar", "click BtnJogar", "wait 1.5", "click BtnResultados#3", "wait 0.5");
        // The same results scene, reached from a card, is titled as provisional.
        Assert.Equal("\"Resultados provisórios\"", Mostra("Canvas/TxtTitulo"));
        Assert.Equal("\"Ainda não houve missões realizadas.\"", Coluna("Linha(Clone)/Text"));
        R("click BtnVoltar", "wait 0.5");
        // Voltar returns to JogarScene here, because the ranking was opened from a card.
        Assert.Equal("JogarScene", Cena);
    }

    [Fact]
    public void Job17_Reivindicar_PremioGanho()
    {
        Jogo.Novo();
        Jogo.Entrar();
        R("click BtnResultados", "wait 0.5", "click LinhaPremio(Clone)#1", "wait 0.5");
        // Ana won prize 5, so the top button is active and offers Reivindicar.
        Assert.Equal(("[botão]", "\"Reivindicar\""), (Mostra("BtnDetalhesTopo"), Mostra("BtnDetalhesTopo/Text")));
        R("click BtnDetalhesTopo", "wait 0.5");
        Assert.Equal(("[botão inativo]", "\"Reivindicado\""), (Mostra("BtnDetalhesTopo"), Mostra("BtnDetalhesTopo/Text")));
        // The claim is recorded on the backend result with id 1.
        lock (S.Lock) Assert.NotNull(S.Resultados.Single(r => r.id_resultado == 1).Reivindicacao);

        // later, the backend's claim date keeps it claimed
        R("click BtnVoltar", "wait 0.5", "click LinhaPremio(Clone)#1", "wait 0.5");
        // After reloading, the Reivindicado label comes from the backend's claim data, not from
        // the earlier click.
        Assert.Equal("\"Reivindicado\"", Mostra("BtnDetalhesTopo/Text"));
    }

    [Fact]
    public void Job20_TentativasGratis_DeHoje_Recusas()
    {
        Jogo.Novo();
        Jogo.Entrar();
        // The API component is created on its own, outside any scene, and pointed at the backend
        // directly.
        var api = new GameObject("TentativasGratisApi").AddComponent<TentativasGratisApi>();
        api.apiUrl = Url + "get_tentativas_gratis.php";
        (bool ok, string msg, TentativasGratisApi.TentativasGratisResponse r) = (false, null, null);
        // Each call starts the request, waits 0.2 seconds, and the callback overwrites ok, r and
        // msg. Every assertion therefore reads only the latest answer.
        void Pedir(int idPremio)
        {
            api.StartCoroutine(api.GetTentativas(idPremio, (o, resp, m) => { ok = o; r = resp; msg = m; }));
            UnityHost.Wait(0.2f);
        }

        Pedir(3);
        // Before any run today on training prize 3: 0 used, 3 left, and a limit of 3.
        Assert.Equal((true, 0, 3, 3), (ok, r.tentativas_usadas, r.tentativas_restantes, r.limite_tentativas_diarias));
        R("click BtnJogar", "wait 1.5", "click BtnAcao#3", "click BtnConfirmar", "wait 0.5");   // one training run
        Pedir(3);
        // One training run later: 1 used, so 3 minus 1 leaves 2.
        Assert.Equal((true, 1, 2), (ok, r.tentativas_usadas, r.tentativas_restantes));
        Pedir(2);
        // Prize 2 is not a free training, so it is refused, and the response carries the
        // NAO_GRATIS code.
        Assert.Equal((false, "Esta missão não é um treino gratuito.", "NAO_GRATIS"), (ok, msg, r.erro));
        PlayerPrefs.DeleteKey("auth_token");
        Pedir(3);
        // Without auth_token in PlayerPrefs, the request is refused as an invalid session.
        Assert.Equal((false, "Sessão inválida."), (ok, msg));
    }

    [Fact]
    public void Job21_ImagensRemotas_Url_Imagem_Sprite()
    {
        Jogo.Novo();
        string url = Url + "img/premio1_1.png";
        // Surrounding spaces are trimmed, the backslash becomes a slash, and the relative path
        // gets the base address. A full address, checked next, passes through unchanged.
        Assert.Equal("https://game-backend.example/img/p1.png", ApiImageHelper.BuildFullImageUrl(" img\\p1.png "));
        Assert.Equal(url, ApiImageHelper.BuildFullImageUrl(url));

        var loader = new GameObject("RemoteImageLoader").AddComponent<RemoteImageLoader>();
        var img = new GameObject("Img", typeof(RectTransform)).AddComponent<Image>();
        // Set to black, so that a successful load can be seen resetting the colour to white.
        img.color = new Color(0f, 0f, 0f, 1f);
        // A 2x2 fallback sprite, easy to tell apart from the 8x8 pictures the backend serves.
        var fallback = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
        // Starts the coroutine and gives it 0.2 seconds to finish before the assertions.
        void Correr(System.Collections.IEnumerator rotina) { loader.StartCoroutine(rotina); UnityHost.Wait(0.2f); }
        Correr(loader.LoadIntoImage(img, url, fallback));
        Assert.Equal((8, Color.white), (img.sprite.texture.width, img.color));
        Correr(loader.LoadIntoImage(img, Url + "img/nao-existe.jpg", fallback));
        // A picture that does not exist leaves the fallback sprite on the image.
        Assert.Same(fallback, img.sprite);

        Sprite sprite = fallback;
        Correr(loader.LoadSprite(url, s => sprite = s));
        Assert.Equal(8, sprite.texture.width);
        Correr(loader.LoadSprite(null, s => sprite = s));
        // A null address hands null to the callback, replacing the sprite loaded before.
        Assert.Null(sprite);
    }

    [Fact]
    public void Job22_MocksOffline_Perguntas_Resultados()
    {
        // The mocks need no game or backend, so no Jogo.Novo is called here.
        var perguntas = PerguntasServiceMock.GetPerguntasMock(3);
        Assert.Equal(Enumerable.Range(1, 36), perguntas.Select(p => p.id_pergunta));
        // The 36 questions fall into 12 locations of 3 questions each, in order.
        Assert.Equal(Enumerable.Repeat(3, 12), perguntas.GroupBy(p => p.localizacao).Select(g => g.Count()));
        Assert.Equal("[Europa] Pergunta fácil #2: Quantos dias tem uma semana?", perguntas[1].pergunta);
        // resposta_certa "1" picks hipotese1 and "2" picks hipotese2. Any other value picks
        // hipotese3.
        string Certa(PerguntaDTO p) => p.resposta_certa == "1" ? p.hipotese1 : p.resposta_certa == "2" ? p.hipotese2 : p.hipotese3;
        Assert.Equal(new[] { "Azul", "7", "Terra" }, perguntas.Take(3).Select(Certa));

        // finished prizes, most recent first (88 has not ended)
        Assert.Equal(new[] { 12, 456 }, ResultadosServiceMock.GetPremiosTerminados().Select(p => p.id_premio));
        // Results for prize 456 come back already ordered, and that order is what is compared.
        Assert.Equal(new[] { "jogador123", "ana", "rui" }, ResultadosServiceMock.GetResultadosPorPremioOrdenados(456).Select(r => r.nickname));
        Assert.Equal(new[] { 4, 3, 5 }, ResultadosServiceMock.GetResultadosPorPremioOrdenados(12).Select(r => r.id_usuario));   // tie: less time first
        var resumo = ResultadosServiceMock.GetResumoPremio(12);
        Assert.Equal(("Headphones", 4), (resumo.premio.nome_premio, resumo.vencedor.id_usuario));
        // Prize 88 has not ended, so its summary has no winner. An unknown id such as 999 gives no
        // summary at all.
        Assert.Null(ResultadosServiceMock.GetResumoPremio(88).vencedor);
        Assert.Null(ResultadosServiceMock.GetResumoPremio(999));
    }

    [Fact]
    public void Job23_RedacaoDeLogs()
    {
        // Key matching ignores case (PASSWORD) and spaces around the colon. Each secret becomes
        // "[REDACTED]", and nome is left as it was.
        Assert.Equal("""{"auth_token":"[REDACTED]","token_sessao":"[REDACTED]","password":"[REDACTED]","nova_password":"[REDACTED]","nome":"Ana"}""",
            SecurityLogUtil.Redact("""{"auth_token":"abc123","token_sessao" : "s3ss","PASSWORD":"ana123","nova_password":"x","nome":"Ana"}"""));
        // The same keys are also masked in query strings, while id_premio is kept.
        Assert.Equal("http://h/a.php?auth_token=[REDACTED]&id_premio=2&token_sessao=[REDACTED]",
            SecurityLogUtil.Redact("http://h/a.php?auth_token=abc&id_premio=2&token_sessao=def"));
        // A null input gives an empty string rather than throwing.
        Assert.Equal("", SecurityLogUtil.Redact(null));
        // Blank or whitespace input is shown as "(vazio)" instead of a mask.
        Assert.Equal(("[REDACTED]", "(vazio)"), (SecurityLogUtil.MaskToken("abc123"), SecurityLogUtil.MaskToken(" ")));
    }
}
