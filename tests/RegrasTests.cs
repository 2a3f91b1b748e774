/*
 * Checks the rules behind the game's screens and components, one small case at a time. Some tests
 * start a full game with Jogo.Novo, change the backend's data under its lock, then log in and open
 * a scene. Others reset UnityHost, register a minimal scene built from SceneKit parts and load it
 * directly. The order matters: backend changes are made before the screen that reads them is
 * opened. Statics that a test changes are put back by Dispose, which xUnit calls after each test
 * because it creates one instance of the class per test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using QuavitorServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // The rules the jobs rest on: mission card states, HUD points/time, answer log, question cache,
    // UFO placement, ranking places and pages, pending result persistence, expired session guard.
    public class RegrasTests : IDisposable
    {
        // statics these tests change, back to how a fresh start has them
        public void Dispose()
        {
            // Chained assignment: both ids go back to -1, meaning no prize selected and no player
            // highlighted.
            ResultadosContext.SelectedPremioId = ResultadosContext.HighlightUserId = -1;
            ResultadosContext.IsProvisorio = false;
            MissionState.MissaoAtiva = true;
            MissionState.PerguntaAberta = MissionState.MissaoTerminada = false;
            MissionRun.ResetRun();
            MissionAnswerLog.Reset();
        }

        /// <summary>
        /// Runs a change on the shared backend state while holding the same Lock the other helpers
        /// take when they read it.
        /// </summary>
        static void Estado(Action<BackendState> mudar)
        {
            BackendState s = Jogo.Servidor.State;
            lock (s.Lock) mudar(s);
        }

        // Presses a button as the host's "click" does.
        static void Carregar(Button b)
        {
            // Fails with the button's name if it is hidden or not interactable, so a test cannot
            // press a button a player could not reach.
            Assert.True(b.gameObject.activeInHierarchy && b.interactable, "botão inativo: " + b.name);
            b.onClick.Invoke();
            // Lets 0.3 s of simulated time pass so the click's effects can show before the caller
            // asserts.
            UnityHost.Wait(0.3f);
        }

        // ---- MissionCardUI (JogarScene) ----

        static void AbrirMissoes(string email = "ana@quavitor.test", string password = "ana123")
        {
            Jogo.Entrar(email, password);
            // BtnJogar opens the mission list; 1.5 s gives it time to load before the scene is
            // checked.
            Jogo.Run("click BtnJogar", "wait 1.5");
            Assert.Equal("JogarScene", UnityHost.CurrentScene);
        }

        /// <summary>
        /// Finds the card whose prize name starts with "id - ". The separator stops id 1 from also
        /// matching "10 - …". Single throws if no card matches or more than one does.
        /// </summary>
        static MissionCardUI Cartao(int idPremio)
        {
            Transform content = Game.Find("Scroll View/Content").transform;
            return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<MissionCardUI>())
                .Single(c => c.txtNomePremio.text.StartsWith(idPremio + " - "));
        }

        /// <summary>
        /// Prize 1 has not started. ana can still register, so Inscrever is active. eva is already
        /// registered, so her button reads Inscrito and is disabled.
        /// </summary>
        [Theory]
        [InlineData("ana@quavitor.test", "ana123", "", "Inscrever", true)]
        [InlineData("eva@quavitor.test", "eva123", "*** Inscrito ***", "Inscrito", false)]
        public void Cartao_AntesDoInicio(string email, string password, string mensagem, string acao, bool acaoAtiva)
        {
            Jogo.Novo();
            AbrirMissoes(email, password);
            MissionCardUI c = Cartao(1);

            Assert.Equal(mensagem, c.txtMensagem.text);
            Assert.Equal(acao, c.btnAcaoText.text);
            Assert.Equal(acaoAtiva, c.btnAcao.interactable);
            Assert.Equal("Resultado Provisório", c.btnResultadosText.text);
        }

        [Theory]
        [InlineData("ana@quavitor.test", "ana123", "*** Inscrito ***", "*** Inscrito ***", true)]
        public void Cartao_ADecorrer_Jogar(string email, string password, string antes, string depois, bool confirma)
        {
            Jogo.Novo();
            AbrirMissoes(email, password);
            MissionCardUI c = Cartao(2);
            Assert.Equal(antes, c.txtMensagem.text);
            Assert.Equal("Jogar", c.btnAcaoText.text);

            // Pressing Jogar on a running prize keeps JogarScene and opens the confirmation panel
            // instead of loading the mission.
            Carregar(c.btnAcao);

            Assert.Equal("JogarScene", UnityHost.CurrentScene);
            Assert.Equal(depois, c.txtMensagem.text);
            Assert.Equal(confirma, c.painelConfirmacaoAcao.activeSelf);
        }

        // Ended prizes (5; 4 has start and end on the same day and 2 registrations: cancelled below its minimum).
        [Theory]
        [InlineData(5, 2, true, true, "Já realizou a missão.", "Missão terminada.")]
        [InlineData(5, 2, true, false, "Inscrito mas não realizou a missão!", "Missão terminada.")]
        [InlineData(5, 2, false, false, "Missão terminada.", "Missão terminada.")]
        [InlineData(4, 5, true, false, "Não houve inscrições suficientes. Tokens devolvidos.", "Missão cancelada.")]
        [InlineData(4, 2, true, false, "Inscrito mas não realizou a missão!", "Missão terminada.")]
        public void Cartao_DepoisDoFim(int premio, int minimo, bool inscrito, bool jogou, string mensagem, string inicio)
        {
            Jogo.Novo();
            // The prize's numero_inscricoes is set to minimo. With 5 on prize 4 the card shows the
            // cancelled text; with 2 it shows the ended one. User 1 is ana, and her result or
            // registration is removed when the case needs it.
            Estado(s =>
            {
                s.Premios.Find(p => p.id_premio == premio).numero_inscricoes = minimo;
                if (!jogou) s.Resultados.RemoveAll(r => r.id_usuario == 1 && r.id_premio == premio);
                if (!inscrito) s.Inscricoes.RemoveAll(i => i.id_usuario == 1 && i.id_premio == premio);
            });
            AbrirMissoes();
            MissionCardUI c = Cartao(premio);

            Assert.Equal(mensagem, c.txtMensagem.text);
            // Both ended and cancelled prizes show the start line in red with the state text.
            Assert.Equal("Inicio: <color=#FF0000>" + inicio + "</color>", c.txtInicio.text);
            // Ended prizes hide both the action button and the results button.
            Assert.False(c.btnAcao.gameObject.activeSelf);
            Assert.False(c.btnResultados.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(0, "Tentativas restantes hoje: 3", "Tentativas restantes hoje: 3", true)]
        [InlineData(3, "Tentativas restantes hoje: 0", "Tentativas esgotadas de hoje.", false)]
        public void Cartao_TreinoGratis(int usadasHoje, string antes, string depois, bool confirma)
        {
            Jogo.Novo();
            Estado(s =>
            {
                // Each added session is a finished training run for ana on prize 3 dated now.
                // Three of them leave 0 attempts, and pressing Treinar then shows the exhausted
                // text with no confirmation panel.
                for (int k = 0; k < usadasHoje; k++)
                    s.Sessoes.Add(new SessaoMissao
                    { id_sessao = k + 1, token_sessao = "t" + k, id_usuario = 1, id_premio = 3, estado = "finalizada", inicio = DateTime.Now });
            });
            AbrirMissoes();
            MissionCardUI c = Cartao(3);
            Assert.Equal(antes, c.txtMensagem.text);
            Assert.Equal("Treinar", c.btnAcaoText.text);

            Carregar(c.btnAcao);

            Assert.Equal(depois, c.txtMensagem.text);
            Assert.Equal(confirma, c.painelConfirmacaoAcao.activeSelf);
        }

        // ---- HudTimerAndPoints ----

        static HudTimerAndPoints hud;
        /// <summary>
        /// Both fields are static because the scene builder below fills them in from inside
        /// LoadFirstScene, and the tests read them afterwards.
        /// </summary>
        static PerguntaPopupController popup;

        // A HUD (points, time, slider) and the question popup it ends the mission through.
        static void CenaHud()
        {
            // Clears the host and the mission statics so that earlier tests leave no points,
            // answers or ended state behind.
            UnityHost.Reset();
            MissionAnswerLog.Reset();
            MissionState.MissaoTerminada = false;
            MissionRun.ResetRun();
            UnityHost.RegisterScene("TesteHud", () =>
            {
                Transform canvas = SceneKit.Ui("Canvas").transform;
                hud = SceneKit.Ui("HUD", canvas).AddComponent<HudTimerAndPoints>();
                hud.sliderPontos = SceneKit.Ui("SliderPontos", hud.transform).AddComponent<Slider>();
                hud.txtPontos = SceneKit.Text("TxtPontos", hud.transform);
                hud.txtTempoTotal = SceneKit.Text("TxtTempoTotal", hud.transform);
                popup = SceneKit.Ui("PopupController", canvas).AddComponent<PerguntaPopupController>();
                // The popup is created with false, and Hud_PontosDescemMilPorSegundo expects it
                // still inactive after 10 s of play.
                popup.popup = SceneKit.Ui("PopupPergunta", canvas, false);
                Transform p = popup.popup.transform;
                popup.txtTitulo = SceneKit.Text("TxtTitulo", p);
                popup.txtB = SceneKit.Text("TxtOpcao2", p);
                popup.btnValidar = SceneKit.Button("BtnValidar", p, "Validar resposta");
                popup.btnValidarText = popup.btnValidar.GetComponentInChildren<TMP_Text>(true);
                // The links go both ways: the HUD ends the mission through the popup, and the
                // popup holds the HUD.
                hud.popupController = popup;
                popup.hud = hud;
            });
            UnityHost.LoadFirstScene("TesteHud");
            UnityHost.Wait(0.1f);
            // IniciarMissao is called only after the scene has run for 0.1 s, so the tests' waits
            // are measured from the start of the mission.
            hud.IniciarMissao();
        }

        [Fact]
        public void Hud_PontosDescemMilPorSegundo()
        {
            CenaHud();
            UnityHost.Wait(10f);

            // Worked: 180000 at the start minus 10 s × 1000 gives 170000. The slider shows 170000
            // / 180000 ≈ 0.944.
            Assert.Equal("Pontos: 170000", hud.txtPontos.text);
            Assert.Equal("Tempo Total: 00:10.00", hud.txtTempoTotal.text);
            Assert.Equal(170000f / 180000f, hud.sliderPontos.value, 3);
            Assert.False(hud.MissaoTerminou());
            Assert.False(popup.popup.activeSelf);
        }

        // Each right answer: +30000 points and +30 s of mission; each wrong one: -30000 points. At zero points the
        // HUD freezes at 0 and the popup shows the "Missão Incompleta" summary.
        [Theory]
        [InlineData(0, 0, 180f)]
        [InlineData(1, 0, 210f)]
        [InlineData(1, 1, 180f)]
        [InlineData(0, 1, 150f)]
        [InlineData(0, 6, 0f)]
        public void Hud_RespostasMudamPontosETempoAteZero(int certas, int erradas, float fim)
        {
            // Worked: one right answer takes the points to 210000, so they reach zero at 210 s.
            // One right and one wrong cancel out to 180000, ending at 180 s. Six wrong answers
            // take off 180000 and end the mission at once, which is the 0 case.
            CenaHud();
            for (int i = 0; i < certas; i++) hud.AdicionarPontosRespostaCerta();
            for (int i = 0; i < erradas; i++) hud.SubtrairPontosRespostaErrada();

            if (fim > 0)
            {
                // With fim − 1 s gone, 1000 points are left; the next 1.1 s crosses zero.
                UnityHost.Wait(fim - 1f);
                Assert.False(hud.MissaoTerminou());
                Assert.Equal("Pontos: 1000", hud.txtPontos.text);
                UnityHost.Wait(1.1f);
            }

            Assert.True(hud.MissaoTerminou());
            // The ±0.06 s tolerance covers the frame step at which zero is crossed.
            Assert.InRange(hud.GetTempoTotalFloat(), fim - 0.06f, fim + 0.06f);
            Assert.Equal(0, hud.GetPontosFinais());
            Assert.Equal("Pontos: 0", hud.txtPontos.text);
            Assert.True(popup.popup.activeSelf);
            Assert.Equal("Missão Incompleta", popup.txtTitulo.text);
            Assert.Equal("Nº total de pontos: 0", popup.txtB.text);
            Assert.Equal("Voltar à Base", popup.btnValidarText.text);
        }

        // ---- MissionAnswerLog ----

        [Theory]
        [InlineData("1,2,3", 1, 2)]
        [InlineData("1,2,3", 3, 0)]
        [InlineData("1,2", 5, 0)]
        [InlineData("1, ,2,,3", 0, 3)]
        public void AnswerLog_ErradasSaoRespondidasMenosCertas(string respostas, int certas, int erradas)
        {
            MissionAnswerLog.Reset();
            string[] r = respostas.Split(',');
            // Answers go into positions 1.. in order. A blank entry is stored as given, " " or "".
            for (int i = 0; i < r.Length; i++) MissionAnswerLog.SetResposta(i + 1, r[i]);

            // Worked: "1,2,3" with 1 right gives 2 wrong. "1,2" with 5 right gives 0, never a
            // negative number. "1, ,2,,3" counts only the 3 non-blank answers as answered.
            Assert.Equal(erradas, MissionAnswerLog.GetErradas(certas));
        }

        [Fact]
        public void AnswerLog_ResetApagaPerguntasERespostas()
        {
            // Fills all 8 positions with ids 101–108 and the answer "2", so the Reset below has
            // something to clear.
            for (int i = 1; i <= 8; i++) { MissionAnswerLog.SetPergunta(i, 100 + i); MissionAnswerLog.SetResposta(i, "2"); }
            MissionAnswerLog.Reset();

            // After Reset, every id is -1 and every answer is empty, and no counted answer
            // remains.
            Assert.All(MissionAnswerLog.PerguntaIds, id => Assert.Equal(-1, id));
            Assert.All(MissionAnswerLog.RespostasDadas, r => Assert.Equal("", r));
            Assert.Equal(0, MissionAnswerLog.GetTotalRespondidas());
            Assert.Equal(0, MissionAnswerLog.GetErradas(0));
        }

        // ---- PerguntasCache ----

        static List<PerguntaDTO> Perguntas(string local, int n, int primeiroId) =>
            Enumerable.Range(primeiroId, n).Select(id => new PerguntaDTO { id_pergunta = id, localizacao = local, resposta_certa = "1" }).ToList();

        [Fact]
        public void Cache_NaoRepeteAteEsgotarALocalizacao()
        {
            // Three Europa questions (ids 1–3) and three Asia questions (ids 10–12).
            PerguntasCache.CarregarPorLocalizacao(Perguntas("Europa", 3, 1).Concat(Perguntas("Asia", 3, 10)).ToList());

            for (int volta = 0; volta < 5; volta++)
            {
                // Each round of three draws must return ids 1, 2 and 3 once each. The cache does
                // not repeat a question until the location has run out, then starts over.
                var ids = Enumerable.Range(0, 3).Select(_ => PerguntasCache.SorteiaNaoRepetida("Europa").id_pergunta).ToList();
                Assert.Equal(new[] { 1, 2, 3 }, ids.OrderBy(x => x));
            }
        }

        [Theory]
        [InlineData("Marte")]
        [InlineData("")]
        public void Cache_LocalizacaoDesconhecidaUsaQualquerPergunta(string local)
        {
            // Two questions per location, so an unknown location must draw from all four.
            PerguntasCache.CarregarPorLocalizacao(Perguntas("Europa", 2, 1).Concat(Perguntas("Asia", 2, 10)).ToList());

            // Sixty random draws are expected to hit ids 1, 2, 10 and 11; a missing id means some
            // questions were never offered.
            var ids = Enumerable.Range(0, 60).Select(_ => PerguntasCache.SorteiaNaoRepetida(local).id_pergunta).ToHashSet();
            Assert.Equal(new[] { 1, 2, 10, 11 }, ids.OrderBy(x => x));
        }

        // ---- UfoSpawnManager ----

        const float Raio = 40f;

        /// <summary>
        /// Converts degrees of latitude and longitude to a point at distance r. Lat 0, lon 0 lies
        /// on +z; lat 90 on +y; lon 90 on +x.
        /// </summary>
        static Vector3 Ponto(float lat, float lon, float r)
        {
            float la = lat * Mathf.Deg2Rad, lo = lon * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(la) * Mathf.Sin(lo), Mathf.Sin(la), Mathf.Cos(la) * Mathf.Cos(lo)) * r;
        }

        // Planet of radius 40 with these anchors, the ship above (0, naveLon), a UFO; no ship controller (UFO at +3).
        static UfoSpawnManager CenaUfo(float naveLon, params (string nome, float lat, float lon)[] ancoras)
        {
            // Builds a planet of radius 40 with a collider, puts the anchors on its surface and
            // places the ship 6 above it. One frame runs before the manager is returned.
            UnityHost.Reset();
            UfoSpawnManager m = null;
            UnityHost.RegisterScene("TesteUfo", () =>
            {
                var planeta = SceneKit.Obj("Planeta");
                var col = planeta.AddComponent<SphereCollider>();
                col.radius = Raio;
                var pai = SceneKit.Obj("SpawnAnchors", planeta.transform);
                foreach (var a in ancoras)
                    SceneKit.Obj(a.nome, pai.transform).transform.position = Ponto(a.lat, a.lon, Raio);
                var nave = SceneKit.Obj("Nave");
                nave.transform.position = Ponto(0, naveLon, Raio + 6);
                m = SceneKit.Obj("GameManager").AddComponent<UfoSpawnManager>();
                m.planetaCentro = planeta.transform; m.planetaCollider = col; m.nave = nave.transform;
                m.ufo = SceneKit.Obj("UFO").transform; m.spawnAnchorsParent = pai.transform;
            });
            UnityHost.LoadFirstScene("TesteUfo");
            UnityHost.Frame();
            return m;
        }

        [Theory]
        [InlineData("Oceano Ártico")]
        [InlineData("OceanoArtico")]
        [InlineData("Arctic Ocean")]
        public void Ufo_NuncaNumaAncoraDoArtico(string nomeArtico)
        {
            // the Arctic anchor sits at the ship's antipode (the best place), away from the pole filter; with the
            // scene's minimum distance a place by the Pacific anchor is always far enough
            UfoSpawnManager m = CenaUfo(0, (nomeArtico, 0, 180), ("OceanoPacifico", 0, -150));
            // Worked: the Pacific anchor is 150° from the ship, an arc of 150 × π/180 × 40 ≈
            // 104.7, well over the 40 required. The Arctic anchor, at 180°, is ≈ 125.7 away.
            m.minDistSuperficie = 40f;

            for (int i = 0; i < 100; i++)
            {
                // Each of the 100 respawns must name the Pacific anchor, whatever spelling the
                // Arctic anchor uses.
                m.RespawnUfo();
                Assert.Equal("OceanoPacifico", m.LocalizacaoAtual);
            }
        }

        [Theory]
        [InlineData(0f)]
        public void Ufo_LongeDaNave(float naveLon)
        {
            var ancoras = new (string nome, float lat, float lon)[]
                { ("Africa", 5, 20), ("Europa", 40, 10), ("AmericaSul", -15, -60), ("OceanoPacifico", 0, -150), ("Oceania", -25, 135) };
            UfoSpawnManager m = CenaUfo(naveLon, ancoras);
            Vector3 normalNave = m.nave.position.normalized;
            // The required distance is capped at 95% of half the circumference, π × 40 × 0.95 ≈
            // 119.4, since no point on the sphere is farther than ≈ 125.7 from the ship.
            float minimo = Mathf.Min(m.minDistSuperficie, Mathf.PI * Raio * 0.95f);

            for (int i = 0; i < 100; i++)
            {
                m.RespawnUfo();
                Vector3 u = m.ufo.position;
                // Arc length along the surface is the angle in radians times the radius. Clamp
                // keeps rounding from pushing the dot product past ±1, where Acos returns NaN.
                float aoLongo = Mathf.Acos(Mathf.Clamp(Vector3.Dot(normalNave, u.normalized), -1f, 1f)) * Raio;
                Assert.True(aoLongo >= minimo - 0.01f, "UFO a " + aoLongo + " < " + minimo);
                // The UFO must sit exactly ufoAltura above the surface.
                Assert.Equal(Raio + m.ufoAltura, u.magnitude, 2);
                // the location told is the anchor the UFO is by, or "Aleatorio" when no place near it was far enough
                Assert.True(m.LocalizacaoAtual == "Aleatorio" || ancoras.Any(a => a.nome == m.LocalizacaoAtual
                    && Vector3.Angle(u, Ponto(a.lat, a.lon, Raio)) <= m.raioZonaGraus + 0.01f), m.LocalizacaoAtual);
            }
        }

        // ---- ResultadosScene2Manager ----

        static void NovoJogador(BackendState s, int id) =>
            s.Jogadores.Add(new Jogador { id_usuario = id, email = "j" + id + "@quavitor.test", password = "j" + id, nome = "J" + id, nickname = "j" + id });

        /// <summary>
        /// Each new result takes an id one above the current maximum, so ids stay unique.
        /// tempo_total uses integer division: 29811 becomes 298. Every result is dated 1470 minutes
        /// before the backend's Arranque.
        /// </summary>
        static void NovoResultado(BackendState s, int idUsuario, int certas, int pontos, int centisegundos)
        {
            s.Resultados.Add(new Resultado
            {
                id_resultado = s.Resultados.Max(r => r.id_resultado) + 1, id_usuario = idUsuario, id_premio = 5,
                numero_respostas_certas = certas, numero_pontos_total = pontos, tempo_total_centisegundos = centisegundos,
                tempo_total = centisegundos / 100, Data = s.Arranque.AddMinutes(-1470)
            });
        }

        static void AbrirRanking(int idPremio, string email = "ana@quavitor.test", string password = "ana123")
        {
            Jogo.Entrar(email, password);
            // Sets the ResultadosContext statics the results scene reads before loading it, as a
            // non-provisional ranking with no highlight.
            ResultadosContext.SelectedPremioId = idPremio;
            ResultadosContext.HighlightUserId = -1;
            ResultadosContext.IsProvisorio = false;
            SceneManager.LoadScene("ResultadosScene2");
            UnityHost.Wait(0.5f);
            Assert.Equal("ResultadosScene2", UnityHost.CurrentScene);
        }

        static List<string> LinhasRanking()
        {
            Transform content = Game.Find("Viewport/Content").transform;
            // One text per row, in the order the rows appear.
            return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponentInChildren<TMP_Text>(true).text).ToList();
        }

        // Prize 5: ana 7/850/312.45 s, rui and eva 6/900/298.10 s; then rows differing from the one before in time,
        // points or correct answers only, and a last one equal to the one before.
        [Fact]
        public void Ranking_EmpatesPartilhamOLugar()
        {
            Jogo.Novo();
            Estado(s =>
            {
                foreach (int id in new[] { 101, 102, 103, 104 }) NovoJogador(s, id);
                NovoResultado(s, 101, 6, 900, 29811);
                NovoResultado(s, 102, 6, 899, 29811);
                NovoResultado(s, 103, 5, 899, 29811);
                NovoResultado(s, 104, 5, 899, 29811);
            });
            AbrirRanking(5);

            // Order is by more right answers, then more points, then less time. ana is first with
            // 7 right despite fewer points. Rows equal on all three share a place, and the next
            // distinct row takes the next number: j101 differs from rui only by 0.01 s and is 3º.
            Assert.Equal(new[]
            {
                "1º  ana (id:1) | R: 7 | P: 850 | T: 05:12.45",
                "2º  rui (id:2) | R: 6 | P: 900 | T: 04:58.10",
                "2º  eva (id:3) | R: 6 | P: 900 | T: 04:58.10",
                "3º  j101 (id:101) | R: 6 | P: 900 | T: 04:58.11",
                "4º  j102 (id:102) | R: 6 | P: 899 | T: 04:58.11",
                "5º  j103 (id:103) | R: 5 | P: 899 | T: 04:58.11",
                "5º  j104 (id:104) | R: 5 | P: 899 | T: 04:58.11",
            }, LinhasRanking());
        }

        // 40 more rows on prize 5 (43 in all): pairs of equal results, the pair j132/j133 split by the page break.
        static void RankingLongo()
        {
            Jogo.Novo();
            Estado(s =>
            {
                for (int k = 0; k < 40; k++)
                {
                    NovoJogador(s, 101 + k);
                    // Worked: points = 800 − 10 × ((k + 1) / 2), with integer division. k = 0
                    // gives 800 alone; k = 1, 2 give 790; j132 (k = 31) and j133 (k = 32) both
                    // give 640. They are rows 35 and 36, so the page break splits them.
                    NovoResultado(s, 101 + k, 5, 800 - 10 * ((k + 1) / 2), 30000);
                }
            });
        }

        static void PaginaEsperada(int pagina)
        {
            List<string> linhas = LinhasRanking();
            var d = Game.Find("DropdownPaginas").GetComponent<TMP_Dropdown>();
            // Dropdown values are 0-based page indexes, and their texts are "1" and "2".
            Assert.Equal(new[] { "1", "2" }, d.options.Select(o => o.text));
            Assert.Equal(pagina, d.value);
            // shown: << and < past the first page, > and >> before the last
            Assert.Equal(new[] { pagina == 1, pagina == 1, pagina == 0, pagina == 0 },
                new[] { "BtnPrimeiraPagina", "BtnPaginaAnterior", "BtnPaginaSeguinte", "BtnUltimaPagina" }.Select(b => Game.Find(b) != null));
            // Page 1 holds 35 rows. Page 2 holds the other 8, from j133, which keeps the shared
            // 19º, to j140, whose 600 points place it 3 + 20 = 23º.
            Assert.Equal(pagina == 0
                ? (35, "1º  ana (id:1) | R: 7 | P: 850 | T: 05:12.45", "19º  j132 (id:132) | R: 5 | P: 640 | T: 05:00.00")
                : (8, "19º  j133 (id:133) | R: 5 | P: 640 | T: 05:00.00", "23º  j140 (id:140) | R: 5 | P: 600 | T: 05:00.00"),
                (linhas.Count, linhas[0], linhas[^1]));
        }

        [Fact]
        public void Ranking_PaginasDe35()
        {
            RankingLongo();
            AbrirRanking(5);
            PaginaEsperada(0);

            // Reaches each page by every control: next, first, dropdown, previous and last.
            Jogo.Run("click BtnPaginaSeguinte");
            PaginaEsperada(1);
            Jogo.Run("click BtnPrimeiraPagina");
            PaginaEsperada(0);
            Jogo.Run("select DropdownPaginas 1");
            PaginaEsperada(1);
            Jogo.Run("click BtnPaginaAnterior");
            PaginaEsperada(0);
            Jogo.Run("click BtnUltimaPagina");
            PaginaEsperada(1);
        }

        [Fact]
        public void Ranking_AbreNaPaginaDoJogador()
        {
            RankingLongo();
            // Logged in as j140, the ranking opens on page 2, where j140 is the 8th and last row
            // (index 7).
            AbrirRanking(5, "j140@quavitor.test", "j140");
            PaginaEsperada(1);
            // The logged-in player's row is expected in green.
            Assert.Equal(Color.green, Game.Find("Viewport/Content").transform.GetChild(7).GetComponentInChildren<TMP_Text>().color);
        }

        // ---- MissionPersistence ----

        [Theory]
        [InlineData("")]
        [InlineData("{estragado")]
        public void Persistencia_DadosIlegiveisDaoResultadoVazio(string guardado)
        {
            Jogo.Novo();
            // An empty or broken stored value must not make the load fail.
            PlayerPrefs.SetString("mission_pending_data", guardado);

            MissionPendingData l = MissionPersistence.Load();
            // Expected result: no pending result, user 0, and a question array that still has all
            // 8 slots.
            Assert.Equal((false, 0, 8), (l.existeResultadoPendente, l.idUsuario, l.perguntaIds.Length));
        }

        // ---- AuthSessionGuard ----

        [Theory]
        [InlineData("Sessão inválida ou expirada. Faça login novamente.", true)]
        [InlineData("SEM_TOKENS", false)]
        public void Guard_ReconheceErrosDeSessao(string msg, bool esperado)
        {
            // Only the expired-session message counts as a session error; "SEM_TOKENS" does not.
            Assert.Equal(esperado, AuthSessionGuard.IsAuthError(msg));
        }
    }
}
