/*
 * Drives one mission card in a Unity list: it shows a prize's name, cost, images, countdowns and
 * registration count, and lets the player register, play or train, view provisional results, or
 * open the details scene. Setup must run first; it stores the prize, wires every button, starts
 * image preloading and the server state request, and starts a once-per-second Tick that repaints
 * through AtualizarUI. AtualizarUI fans out into AtualizarMensagem, AtualizarBotaoAcao and
 * AtualizarBotaoResultados, which read shared flags (estadoCarregado, inscrito, jaJogou,
 * pedidoEntrarEmCurso, confirmacaoAberta) and mensagemPersistente. Register and play actions go
 * through a confirmation panel before the matching API coroutine runs, and playing writes session
 * data to PlayerPrefs before loading the game scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUAVITOR.Models;

public class MissionCardUI : MonoBehaviour
{
    [Header("Refs UI")]
    public Image imgPremio;
    public TMP_Text txtNomePremio;
    public TMP_Text txtInicio;
    public TMP_Text txtFim;
    public TMP_Text txtInscritos;
    public TMP_Text txtMensagem;
    public TMP_Text txtCusto;
    public Button btnAcao;
    public TMP_Text btnAcaoText;
    public Button btnDetalhes;
    public Button btnResultados;
    public TMP_Text btnResultadosText;
    public GameObject painelConfirmacaoAcao;
    public Button btnConfirmarAcao;
    public Button btnCancelarAcao;

    [Header("Popup Viewer")]
    public ImageViewerPopup imageViewerPopup;
    public Sprite placeholderImagem;

    /// <summary>
    /// Set in Setup and read by almost every method, so Setup must be called before any click
    /// handler or coroutine runs.
    /// </summary>
    private PremioModelDTO premio;
    /// <summary>
    /// Handle of the Tick loop, kept so a repeated Setup stops the old loop instead of running two
    /// repaint loops.
    /// </summary>
    private Coroutine rotina;
    private JogarSceneManager jogarSceneManager;

    [Header("Cores")]
    public Color corAmarela = new(1f, 0.83f, 0f);
    public Color corVerde = Color.green;
    public Color corVermelha = Color.red;

    [Header("Cores especiais")]
    public Color corTreinoTitulo = new Color(0.30f, 0.85f, 1f);
    public Color corTreinoMensagem = new Color(0.55f, 0.9f, 1f);
    public Color corMissaoRealTitulo = new Color(1f, 0.83f, 0f);

    /// <summary>
    /// Cached dates, re-read from premio at the start of AtualizarUI, OnClickAcao and
    /// OnClickResultados; the button updaters rely on AtualizarUI having refreshed them first.
    /// </summary>
    private DateTime dataInicio;
    private DateTime dataTermino;

    /// <summary>
    /// True while an enroll or start request is waiting for the server; it disables the action
    /// button and switches its label to "A entrar...".
    /// </summary>
    private bool pedidoEntrarEmCurso;
    /// <summary>
    /// Becomes true only after CarregarEstadoMissao finishes without error, or exits early for no
    /// user id, no prize or no API; until then the action button stays disabled and clicks are
    /// ignored.
    /// </summary>
    private bool estadoCarregado = false;

    private bool inscrito = false;
    private bool jaJogou = false;

    /// <summary>
    /// A non-blank value overrides every other status message in AtualizarMensagem until it is
    /// reset to empty, which happens after a successful enrollment, before opening the training
    /// confirmation and before opening results.
    /// </summary>
    private string mensagemPersistente = "";

    /// <summary>
    /// Training counters come from the server state and are only filled for free prizes; when a
    /// start succeeds, the remaining count is decremented locally.
    /// </summary>
    private bool tentativasTreinoCarregadas = false;
    private int tentativasTreinoRestantes = 0;
    private int tentativasTreinoUsadas = 0;
    private int limiteTentativasTreino = 8;

    /// <summary>
    /// One slot per prize image field, imagem1 to imagem6; a null slot means no image, or an image
    /// still loading or failed.
    /// </summary>
    private Sprite[] spritesPremio = new Sprite[6];

    /// <summary>
    /// Which action the confirmation panel will run when confirmed; Nenhuma whenever the panel is
    /// closed.
    /// </summary>
    private TipoConfirmacaoAcao confirmacaoPendente = TipoConfirmacaoAcao.Nenhuma;
    private bool confirmacaoAberta = false;

    private enum TipoConfirmacaoAcao
    {
        Nenhuma = 0,
        Inscrever = 1,
        Treinar = 2
    }

    private bool loadingImagens = false;

    private bool EhTreinoDiario()
    {
        if (premio == null)
            return false;

        return premio.EhTreinoGratis();
    }

    /// <summary>
    /// A paid mission counts as cancelled when it has fewer registrations than the minimum and its
    /// start and end are both set and fall on the same calendar day. Example: cost 5, 2 of 3
    /// registrations, 10:00 to 18:00 on one day gives true; the same with 3 of 3 gives false.
    /// </summary>
    private bool MissaoCanceladaSemInscritos()
    {
        if (premio == null)
            return false;

        DateTime inicio = premio.GetDataInicio();
        DateTime fim = premio.GetDataTermino();

        return premio.custo_tokens > 0
               && premio.contador_inscricoes < premio.numero_inscricoes
               && inicio != DateTime.MinValue
               && fim != DateTime.MinValue
               && inicio.Date == fim.Date;
    }

    /// <summary>
    /// Entry point for a card. Each listener is removed before it is added, so calling Setup again
    /// on a reused card does not stack handlers. The image and state coroutines start on every
    /// call.
    /// </summary>
    public void Setup(PremioModelDTO p, JogarSceneManager manager)
    {
        premio = p;
        this.jogarSceneManager = manager;
        dataInicio = premio.GetDataInicio();
        dataTermino = premio.GetDataTermino();

        GarantirPopupViewer();

        if (txtNomePremio != null)
        {
            txtNomePremio.text = $"{premio.id_premio} - {premio.nome_premio}";
            txtNomePremio.color = EhTreinoDiario() ? corTreinoTitulo : corMissaoRealTitulo;
        }

        if (txtCusto != null)
        {
            if (EhTreinoDiario())
                txtCusto.text = "Custo: <color=#6EE7FF>Grátis</color>";
            else
                txtCusto.text = $"Custo: <color=#FFD700>{premio.custo_tokens} Tokens</color>";
        }

        if (btnDetalhes != null)
        {
            btnDetalhes.onClick.RemoveAllListeners();
            // The prize id goes both into a static context and into PlayerPrefs, and the
            // return-to-results flag is cleared so the details scene goes back to the list.
            btnDetalhes.onClick.AddListener(() =>
            {
                PremioDetalheContext.SelectedPremioId = premio.id_premio;

                PlayerPrefs.SetInt("premio_detalhe_id", premio.id_premio);
                PlayerPrefs.SetInt("premio_detalhe_voltar_resultados", 0);
                PlayerPrefs.Save();

                SceneManager.LoadScene("DetalhesPremioScene");
            });
        }

        if (btnResultados != null)
        {
            btnResultados.onClick.RemoveAllListeners();
            btnResultados.onClick.AddListener(OnClickResultados);
        }

        if (btnAcao != null)
        {
            btnAcao.onClick.RemoveAllListeners();
            btnAcao.onClick.AddListener(OnClickAcao);
        }

        if (btnConfirmarAcao != null)
        {
            btnConfirmarAcao.onClick.RemoveAllListeners();
            btnConfirmarAcao.onClick.AddListener(OnClickConfirmarAcao);
        }

        if (btnCancelarAcao != null)
        {
            btnCancelarAcao.onClick.RemoveAllListeners();
            btnCancelarAcao.onClick.AddListener(OnClickCancelarAcao);
        }

        // Starts with the panel hidden and paints the first frame right away, before the first
        // Tick.
        EsconderConfirmacaoAcao();

        ConfigurarCliqueImagem();
        // Shows the first image from cache, or the placeholder, immediately, so the card does not
        // wait for the preload.
        MostrarImagemPrincipalOMaisRapidoPossivel();
        StartCoroutine(PrecarregarImagensEmParalelo());

        StartCoroutine(CarregarEstadoMissao());

        // Stops a Tick left from an earlier Setup so only one loop repaints this card.
        if (rotina != null) StopCoroutine(rotina);
        rotina = StartCoroutine(Tick());
    }

    private void MostrarConfirmacaoAcao(TipoConfirmacaoAcao tipo)
    {
        confirmacaoPendente = tipo;
        confirmacaoAberta = true;

        if (painelConfirmacaoAcao != null)
            painelConfirmacaoAcao.SetActive(true);

        // Repainting while confirmacaoAberta is true makes AtualizarBotaoAcao disable the action
        // button, so it cannot be pressed while the panel is open.
        AtualizarUI();
    }

    private void EsconderConfirmacaoAcao()
    {
        confirmacaoPendente = TipoConfirmacaoAcao.Nenhuma;
        confirmacaoAberta = false;

        if (painelConfirmacaoAcao != null)
            painelConfirmacaoAcao.SetActive(false);

        // No endless loop: the flag is cleared before AtualizarUI runs, so AtualizarBotaoAcao,
        // which can call back here, sees the panel as closed.
        AtualizarUI();
    }

    private void OnClickConfirmarAcao()
    {
        // The pending type is copied first because EsconderConfirmacaoAcao resets it to Nenhuma.
        TipoConfirmacaoAcao tipo = confirmacaoPendente;

        EsconderConfirmacaoAcao();

        if (tipo == TipoConfirmacaoAcao.Inscrever)
        {
            StartCoroutine(InscreverNaMissao());
            return;
        }

        if (tipo == TipoConfirmacaoAcao.Treinar)
        {
            StartCoroutine(IniciarMissaoEREntrar());
            return;
        }
    }

    private void OnClickCancelarAcao()
    {
        EsconderConfirmacaoAcao();
    }

    /// <summary>
    /// Uses the Inspector reference if set, otherwise searches the scene including inactive
    /// objects, so a popup that starts hidden is still found.
    /// </summary>
    private void GarantirPopupViewer()
    {
        if (imageViewerPopup != null)
            return;

        imageViewerPopup = FindFirstObjectByType<ImageViewerPopup>(FindObjectsInactive.Include);
    }

    /// <summary>
    /// Makes the prize image clickable, adding a Button if none is present. Every color state is
    /// white and the transition is None, so clicking never tints the image.
    /// </summary>
    private void ConfigurarCliqueImagem()
    {
        if (imgPremio == null)
            return;

        Button btn = imgPremio.GetComponent<Button>();
        if (btn == null)
            btn = imgPremio.gameObject.AddComponent<Button>();

        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(OnClickImagemPremio);

        ColorBlock colors = btn.colors;
        colors.normalColor = Color.white;
        colors.highlightedColor = Color.white;
        colors.pressedColor = Color.white;
        colors.selectedColor = Color.white;
        colors.disabledColor = Color.white;

        btn.colors = colors;
        btn.transition = Selectable.Transition.None;
    }

    private void MostrarImagemPrincipalOMaisRapidoPossivel()
    {
        if (imgPremio == null)
            return;

        string url1 = ResolverUrlImagem(premio.imagem1);

        Sprite cached;
        // Only a cached, non-null sprite is used here; no download is started. It is also stored
        // in slot 0 so the popup can open with it at once.
        if (!string.IsNullOrWhiteSpace(url1) && RemoteImageCache.TryGetSprite(url1, out cached) && cached != null)
        {
            imgPremio.sprite = cached;
            imgPremio.preserveAspect = true;
            spritesPremio[0] = cached;
        }
        else if (placeholderImagem != null)
        {
            imgPremio.sprite = placeholderImagem;
            imgPremio.preserveAspect = true;
        }
    }

    /// <summary>
    /// Shows the popup's loading state first. It then opens with the sprites already held, or
    /// starts a preload and waits, or, if a preload is already running, waits for it.
    /// </summary>
    private void OnClickImagemPremio()
    {
        GarantirPopupViewer();

        if (imageViewerPopup == null)
        {
            return;
        }

        imageViewerPopup.AbrirLoading();

        Sprite[] spritesLocais = ObterSpritesValidos();
        if (spritesLocais.Length > 0)
        {
            imageViewerPopup.Abrir(spritesLocais, 0);
            return;
        }

        if (!loadingImagens)
        {
            StartCoroutine(AbrirPopupDepoisDePreload());
            return;
        }

        StartCoroutine(EsperarImagensEAbrir());
    }

    /// <summary>
    /// Runs a full preload to completion and then polls for sprites, for the case where no preload
    /// was running when the image was clicked.
    /// </summary>
    private IEnumerator AbrirPopupDepoisDePreload()
    {
        yield return StartCoroutine(PrecarregarImagensEmParalelo());
        yield return StartCoroutine(EsperarImagensEAbrir());
    }

    /// <summary>
    /// Polls every 0.1 s for up to about 5 s, about 50 checks, and opens the popup as soon as one
    /// sprite exists. After the timeout it opens with whatever is present, which may be an empty
    /// array.
    /// </summary>
    private IEnumerator EsperarImagensEAbrir()
    {
        float t = 0f;

        while (t < 5f)
        {
            Sprite[] spritesLocais = ObterSpritesValidos();

            if (spritesLocais.Length > 0)
            {
                imageViewerPopup.Abrir(spritesLocais, 0);
                yield break;
            }

            t += 0.1f;
            yield return new WaitForSeconds(0.1f);
        }

        imageViewerPopup.Abrir(ObterSpritesValidos(), 0);
    }

    /// <summary>
    /// The loadingImagens guard keeps two preloads from running at once. Cached images fill their
    /// slots right away, the rest load concurrently through RemoteImageCache, and the loop below
    /// waits until every slot has reported.
    /// </summary>
    private IEnumerator PrecarregarImagensEmParalelo()
    {
        if (loadingImagens)
            yield break;

        loadingImagens = true;

        string[] urls = new string[6]
        {
            ResolverUrlImagem(premio.imagem1),
            ResolverUrlImagem(premio.imagem2),
            ResolverUrlImagem(premio.imagem3),
            ResolverUrlImagem(premio.imagem4),
            ResolverUrlImagem(premio.imagem5),
            ResolverUrlImagem(premio.imagem6)
        };

        bool[] terminou = new bool[6];

        for (int i = 0; i < urls.Length; i++)
        {
            // Each iteration gets its own copy of the index, so every load callback writes to its
            // own slot and not to the final loop value.
            int idx = i;

            if (string.IsNullOrWhiteSpace(urls[idx]))
            {
                // An empty image field counts as finished at once, or the wait loop would never
                // end.
                terminou[idx] = true;
                continue;
            }

            Sprite cached;
            if (RemoteImageCache.TryGetSprite(urls[idx], out cached) && cached != null)
            {
                spritesPremio[idx] = cached;

                if (idx == 0 && imgPremio != null && imgPremio.sprite != cached)
                {
                    imgPremio.sprite = cached;
                    imgPremio.preserveAspect = true;
                }

                terminou[idx] = true;
                continue;
            }

            // A null sprite is still stored and still marks its slot finished, so a failed
            // download leaves a null slot instead of blocking. Only slot 0 updates the visible
            // image.
            StartCoroutine(RemoteImageCache.LoadSprite(urls[idx], (sp) =>
            {
                spritesPremio[idx] = sp;

                if (idx == 0 && sp != null && imgPremio != null)
                {
                    imgPremio.sprite = sp;
                    imgPremio.preserveAspect = true;
                }

                terminou[idx] = true;
            }, 10));
        }

        // Re-checks the finished flags once per frame until all six are true.
        bool tudo = false;
        while (!tudo)
        {
            tudo = true;
            for (int i = 0; i < terminou.Length; i++)
            {
                if (!terminou[i])
                {
                    tudo = false;
                    break;
                }
            }

            yield return null;
        }

        // Slot 0 can be null after loading, so the main image falls back to the first slot that
        // loaded, or to the placeholder.
        MostrarPrimeiraImagemDisponivel();
        loadingImagens = false;
    }

    /// <summary>
    /// Packs the non-null slots in order, so the popup's index 0 is the first image that actually
    /// loaded, not necessarily imagem1.
    /// </summary>
    private Sprite[] ObterSpritesValidos()
    {
        List<Sprite> lista = new List<Sprite>();

        for (int i = 0; i < spritesPremio.Length; i++)
        {
            if (spritesPremio[i] != null)
                lista.Add(spritesPremio[i]);
        }

        return lista.ToArray();
    }

    private void MostrarPrimeiraImagemDisponivel()
    {
        for (int i = 0; i < spritesPremio.Length; i++)
        {
            if (spritesPremio[i] != null)
            {
                if (imgPremio != null)
                {
                    imgPremio.sprite = spritesPremio[i];
                    imgPremio.preserveAspect = true;
                }
                return;
            }
        }

        if (imgPremio != null && placeholderImagem != null)
        {
            imgPremio.sprite = placeholderImagem;
            imgPremio.preserveAspect = true;
        }
    }

    /// <summary>
    /// Blank paths give null, which callers skip. Absolute http or https URLs are returned trimmed.
    /// Anything else gets a leading slash if needed and is appended to the fixed base URL, so "
    /// img/a.png " becomes base + "/img/a.png".
    /// </summary>
    private string ResolverUrlImagem(string caminho)
    {
        if (string.IsNullOrWhiteSpace(caminho))
            return null;

        caminho = caminho.Trim();

        if (caminho.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            caminho.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return caminho;
        }

        if (!caminho.StartsWith("/"))
            caminho = "/" + caminho;

        string baseUrl = "https://missions.example";

        return baseUrl + caminho;
    }

    /// <summary>
    /// Fetches registration, play and training state for the logged-in user. With no user id, no
    /// prize or no API instance, it marks the state as loaded with default values so the card stays
    /// usable.
    /// </summary>
    private IEnumerator CarregarEstadoMissao()
    {
        int idUsuario = PlayerPrefs.GetInt("id_usuario", 0);

        if (idUsuario <= 0 || premio == null)
        {
            estadoCarregado = true;
            yield break;
        }

        if (MissaoEstadoApi.Instance == null)
        {
            estadoCarregado = true;
            yield break;
        }

        bool terminou = false;
        bool okFinal = false;
        MissaoEstadoResponse respFinal = null;
        string msgFinal = "";

        // The callback only copies its values into locals; they are inspected after the request
        // coroutine ends.
        yield return StartCoroutine(MissaoEstadoApi.Instance.GetEstado(
            idUsuario,
            premio.id_premio,
            (ok, resp, msg) =>
            {
                terminou = true;
                okFinal = ok;
                respFinal = resp;
                msgFinal = msg;
            }
        ));

        // On failure estadoCarregado stays false, so the action button stays disabled, and the
        // error text is kept in mensagemPersistente, which AtualizarMensagem shows instead of the
        // loading text.
        if (!terminou || !okFinal || respFinal == null || !respFinal.ok)
        {
            mensagemPersistente = string.IsNullOrWhiteSpace(msgFinal) ? "Falha ao carregar estado da missão." : msgFinal;
            yield break;
        }

        inscrito = respFinal.inscrito;
        jaJogou = respFinal.ja_jogou;

        // Training counters are taken only when the prize has no cost and the server marks it as
        // free training. Negative counts are clamped to 0 and the daily limit to at least 1.
        if (premio.custo_tokens <= 0 && respFinal.eh_treino_gratis)
        {
            tentativasTreinoCarregadas = true;
            tentativasTreinoRestantes = Mathf.Max(0, respFinal.tentativas_restantes);
            tentativasTreinoUsadas = Mathf.Max(0, respFinal.tentativas_usadas);
            limiteTentativasTreino = Mathf.Max(1, respFinal.limite_tentativas_diarias);
        }

        // The token balance from the server is written under two keys, which other scenes read.
        PlayerPrefs.SetInt("numero_tokens", respFinal.numero_tokens);
        PlayerPrefs.SetInt("tokens", respFinal.numero_tokens);
        PlayerPrefs.Save();

        estadoCarregado = true;
    }

    private IEnumerator Tick()
    {
        while (true)
        {
            AtualizarUI();
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Recomputes the time phase from the local clock each call. Before start, during and after end
    /// are exclusive, with end exclusive for during. Cancellation takes priority in the start and
    /// end texts.
    /// </summary>
    private void AtualizarUI()
    {
        if (premio == null) return;

        dataInicio = premio.GetDataInicio();
        dataTermino = premio.GetDataTermino();

        DateTime agora = DateTime.Now;
        bool antesInicio = agora < dataInicio;
        bool durante = agora >= dataInicio && agora < dataTermino;
        bool aposTermino = agora >= dataTermino;

        bool cancelada = MissaoCanceladaSemInscritos();

        if (txtInicio != null)
        {
            if (cancelada)
            {
                txtInicio.text = "Inicio: <color=#" + ColorToHex(corVermelha) + ">Missão cancelada.</color>";
            }
            else if (antesInicio)
            {
                TimeSpan falta = dataInicio - agora;
                // Before start the countdown to the start is shown, and the end line shows the
                // fixed end timestamp.
                txtInicio.text = "Inicio: <color=#" + ColorToHex(corAmarela) + ">" + FormatTS(falta) + "</color>";
            }
            else if (durante)
            {
                txtInicio.text = "Inicio: <color=#" + ColorToHex(corVerde) + ">Missão a decorrer.</color>";
            }
            else
            {
                txtInicio.text = "Inicio: <color=#" + ColorToHex(corVermelha) + ">Missão terminada.</color>";
            }
        }

        if (txtFim != null)
        {
            if (cancelada)
            {
                txtFim.text = $"Finaliza a: <color=#{ColorToHex(corVermelha)}>{dataTermino:yyyy-MM-dd HH:mm:ss}</color>";
            }
            else if (antesInicio)
            {
                txtFim.text = $"Finaliza a: <color=#{ColorToHex(corAmarela)}>{dataTermino:yyyy-MM-dd HH:mm:ss}</color>";
            }
            else if (durante)
            {
                TimeSpan falta = dataTermino - agora;
                txtFim.text = "Finaliza a: <color=#" + ColorToHex(corAmarela) + ">" + FormatTS(falta) + "</color>";
            }
            else
            {
                txtFim.text = "Finaliza a: <color=#" + ColorToHex(corVermelha) + ">Missão terminada.</color>";
            }
        }

        if (txtInscritos != null)
        {
            // The current count turns green once it reaches the minimum and is red below it, so 4
            // / 5 shows red and 5 / 5 green. The minimum itself is always green.
            string corCondicao = (premio.contador_inscricoes >= premio.numero_inscricoes)
                ? ColorToHex(corVerde)
                : ColorToHex(corVermelha);

            string corMinimo = ColorToHex(corVerde);

            txtInscritos.text =
                $"Inscritos: <color=#{corCondicao}>{premio.contador_inscricoes}</color> / <color=#{corMinimo}>{premio.numero_inscricoes}</color> mínimo";
        }

        AtualizarMensagem(agora);
        AtualizarBotaoAcao(agora);
        AtualizarBotaoResultados(agora);
    }

    /// <summary>
    /// Checked in priority order: persistent message, still loading, cancelled, free training,
    /// registered before the end, after the end. If none apply, the text is cleared.
    /// </summary>
    private void AtualizarMensagem(DateTime agora)
    {
        if (txtMensagem == null) return;

        if (!string.IsNullOrWhiteSpace(mensagemPersistente))
        {
            txtMensagem.text = mensagemPersistente;
            txtMensagem.color = corVermelha;
            return;
        }

        bool aposTermino = agora >= dataTermino;
        bool cancelada = MissaoCanceladaSemInscritos();

        if (!estadoCarregado)
        {
            txtMensagem.text = "A carregar estado da missão...";
            txtMensagem.color = corVermelha;
            return;
        }

        if (cancelada)
        {
            txtMensagem.text = "Não houve inscrições suficientes. Tokens devolvidos.";
            txtMensagem.color = corVermelha;
            return;
        }

        // Treated as training when the cost is zero or less, which is a different test from
        // EhTreinoDiario.
        bool ehTreinoGratis = premio.custo_tokens <= 0;

        if (ehTreinoGratis)
        {
            if (!aposTermino)
            {
                if (tentativasTreinoCarregadas)
                {
                    txtMensagem.text = $"Tentativas restantes hoje: {tentativasTreinoRestantes}";
                    txtMensagem.color = corTreinoMensagem;
                }
                else
                {
                    txtMensagem.text = "A carregar tentativas de hoje...";
                    txtMensagem.color = corTreinoMensagem;
                }
                return;
            }

            txtMensagem.text = "Treino diário terminado.";
            txtMensagem.color = corVermelha;
            return;
        }

        if (inscrito && !aposTermino)
        {
            txtMensagem.text = "*** Inscrito ***";
            txtMensagem.color = corVermelha;
            return;
        }

        if (aposTermino)
        {
            if (inscrito && !jaJogou)
                txtMensagem.text = "Inscrito mas não realizou a missão!";
            else if (inscrito && jaJogou)
                txtMensagem.text = "Já realizou a missão.";
            else
                txtMensagem.text = "Missão terminada.";

            txtMensagem.color = corVermelha;
            return;
        }

        txtMensagem.text = "";
    }

    /// <summary>
    /// Hides the button after the end or on cancellation. Otherwise it sets the interactable state
    /// and label, and closes a confirmation that no longer fits the current phase.
    /// </summary>
    private void AtualizarBotaoAcao(DateTime agora)
    {
        if (btnAcao == null || btnAcaoText == null)
            return;

        bool antesInicio = agora < dataInicio;
        bool durante = agora >= dataInicio && agora < dataTermino;
        bool aposTermino = agora >= dataTermino;
        bool cancelada = MissaoCanceladaSemInscritos();

        if (aposTermino || cancelada)
        {
            // The panel is closed inline here, not through EsconderConfirmacaoAcao, which would
            // run AtualizarUI again from inside it.
            if (confirmacaoAberta)
            {
                confirmacaoPendente = TipoConfirmacaoAcao.Nenhuma;
                confirmacaoAberta = false;

                if (painelConfirmacaoAcao != null)
                    painelConfirmacaoAcao.SetActive(false);
            }

            btnAcao.gameObject.SetActive(false);
            return;
        }

        btnAcao.gameObject.SetActive(true);
        btnAcao.interactable = !pedidoEntrarEmCurso && estadoCarregado && !confirmacaoAberta;

        bool ehTreinoGratis = premio.custo_tokens <= 0;

        // A paid mission the player has already registered for cannot be pressed again before it
        // starts.
        if (!EhTreinoDiario() && antesInicio && inscrito)
            btnAcao.interactable = false;

        if (ehTreinoGratis)
        {
            btnAcaoText.text = pedidoEntrarEmCurso ? "A entrar..." : "Treinar";
        }
        else if (antesInicio)
        {
            btnAcaoText.text = inscrito ? "Inscrito" : "Inscrever";
        }
        else if (durante)
        {
            btnAcaoText.text = pedidoEntrarEmCurso ? "A entrar..." : "Jogar";
        }

        // The enroll confirmation only fits before the start for an unregistered paid mission, and
        // the play or train confirmation only fits while the mission runs; an open panel outside
        // both is closed.
        bool confirmacaoInscricaoVisivel = (!ehTreinoGratis && antesInicio && !inscrito);
        bool confirmacaoTreinoVisivel = durante;

        if (confirmacaoAberta && !confirmacaoInscricaoVisivel && !confirmacaoTreinoVisivel)
        {
            EsconderConfirmacaoAcao();
        }
    }

    /// <summary>
    /// The provisional results button shows before the start and while the mission runs, and is
    /// hidden after the end or on cancellation.
    /// </summary>
    private void AtualizarBotaoResultados(DateTime agora)
    {
        if (btnResultados == null || btnResultadosText == null)
            return;

        bool antesInicio = agora < dataInicio;
        bool durante = agora >= dataInicio && agora < dataTermino;
        bool aposTermino = agora >= dataTermino;

        bool cancelada = MissaoCanceladaSemInscritos();
        if (aposTermino || cancelada)
        {
            btnResultados.gameObject.SetActive(false);
            return;
        }

        if (antesInicio || durante)
        {
            btnResultados.gameObject.SetActive(true);
            btnResultadosText.text = "Resultado Provisório";
            return;
        }

        btnResultados.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignored while a request is in flight, with no prize, or before the state has loaded. Every
    /// refusal is stored in mensagemPersistente so the reason stays visible across Ticks; only
    /// valid cases open the confirmation.
    /// </summary>
    private void OnClickAcao()
    {
        if (pedidoEntrarEmCurso)
            return;

        if (premio == null)
            return;

        if (!estadoCarregado)
            return;

        dataInicio = premio.GetDataInicio();
        dataTermino = premio.GetDataTermino();

        DateTime agora = DateTime.Now;
        bool antesInicio = agora < dataInicio;
        bool durante = agora >= dataInicio && agora < dataTermino;
        bool cancelada = MissaoCanceladaSemInscritos();

        if (cancelada)
        {
            mensagemPersistente = "Não houve inscrições suficientes. Tokens devolvidos.";
            AtualizarMensagem(DateTime.Now);
            return;
        }

        if (antesInicio)
        {
            bool ehTreinoGratis = premio.custo_tokens <= 0;

            if (ehTreinoGratis)
            {
                mensagemPersistente = "O treino diário ainda não começou.";
                AtualizarMensagem(DateTime.Now);
                return;
            }

            if (inscrito)
            {
                mensagemPersistente = "Já está inscrito.";
                AtualizarMensagem(DateTime.Now);
                return;
            }

            MostrarConfirmacaoAcao(TipoConfirmacaoAcao.Inscrever);
            return;
        }

        if (durante)
        {
            // Only a present scene manager that reports no internet blocks play; without a manager
            // the check is skipped.
            if (jogarSceneManager != null && !jogarSceneManager.TemInternet())
            {
                mensagemPersistente = "Necessita de ter a internet ligada!";
                AtualizarMensagem(DateTime.Now);
                return;
            }

            if (premio.custo_tokens > 0 && !inscrito)
            {
                mensagemPersistente = "Não se inscreveu a tempo.";
                AtualizarMensagem(DateTime.Now);
                return;
            }

            if (premio.custo_tokens > 0 && jaJogou)
            {
                mensagemPersistente = "Já realizou a missão.";
                AtualizarMensagem(DateTime.Now);
                return;
            }

            // A free training is only refused for having no attempts left once the counters have
            // loaded; unknown counts let the attempt through.
            if (premio.custo_tokens <= 0 && tentativasTreinoCarregadas && tentativasTreinoRestantes <= 0)
            {
                mensagemPersistente = "Tentativas esgotadas de hoje.";
                AtualizarMensagem(DateTime.Now);
                return;
            }

            mensagemPersistente = "";
            MostrarConfirmacaoAcao(TipoConfirmacaoAcao.Treinar);
            return;
        }
    }

    /// <summary>
    /// The API and session checks run before pedidoEntrarEmCurso is set, so an early exit leaves
    /// the button usable.
    /// </summary>
    private IEnumerator InscreverNaMissao()
    {
        if (InscreverMissaoApi.Instance == null)
        {
            mensagemPersistente = "Erro: InscreverMissaoApi não encontrado.";
            AtualizarMensagem(DateTime.Now);
            yield break;
        }

        int idUsuario = PlayerPrefs.GetInt("id_usuario", 0);
        if (idUsuario <= 0)
        {
            mensagemPersistente = "Sessão inválida. Faça login novamente.";
            AtualizarMensagem(DateTime.Now);
            yield break;
        }

        pedidoEntrarEmCurso = true;
        AtualizarUI();

        bool terminou = false;
        bool okFinal = false;
        InscreverMissaoResponse respFinal = null;
        string msgFinal = "";

        yield return StartCoroutine(InscreverMissaoApi.Instance.Inscrever(
            idUsuario,
            premio.id_premio,
            (ok, resp, msg) =>
            {
                terminou = true;
                okFinal = ok;
                respFinal = resp;
                msgFinal = msg;
            }
        ));

        pedidoEntrarEmCurso = false;

        if (!terminou || !okFinal || respFinal == null || !respFinal.ok)
        {
            // The server message SEM_TOKENS loads the buy-tokens scene instead of showing an
            // error.
            if (msgFinal == "SEM_TOKENS")
            {
                SceneManager.LoadScene("ComprarTokensScene");
            }
            else
            {
                mensagemPersistente = string.IsNullOrWhiteSpace(msgFinal)
                    ? "Falha ao inscrever."
                    : msgFinal;
            }

            AtualizarMensagem(DateTime.Now);
            yield break;
        }

        inscrito = true;

        PlayerPrefs.SetInt("numero_tokens", respFinal.numero_tokens);
        PlayerPrefs.SetInt("tokens", respFinal.numero_tokens);
        PlayerPrefs.Save();

        if (jogarSceneManager != null)
            jogarSceneManager.AtualizarTxtTokens();

        // Counts the new registration locally so the count text and the cancellation check update
        // without reloading; 2 of 3 becomes 3 of 3, which turns the count green and ends the
        // cancelled state.
        premio.contador_inscricoes++;

        mensagemPersistente = "";
        AtualizarUI();
    }

    /// <summary>
    /// Starts a server session for the mission and, on success, stores it in MissionSessionRuntime
    /// and writes the prize fields to PlayerPrefs before loading the game scene.
    /// </summary>
    private IEnumerator IniciarMissaoEREntrar()
    {
        IniciarMissaoApi api = IniciarMissaoApi.GetOrCreateInstance();

        if (api == null)
        {
            mensagemPersistente = "Erro: IniciarMissaoApi não encontrado.";
            AtualizarMensagem(DateTime.Now);
            yield break;
        }

        // Set before the session check, so the invalid-session path below has to clear it again.
        pedidoEntrarEmCurso = true;
        AtualizarUI();

        int idUsuario = PlayerPrefs.GetInt("id_usuario", 0);
        if (idUsuario <= 0)
        {
            pedidoEntrarEmCurso = false;
            mensagemPersistente = "Sessão inválida. Faça login novamente.";
            AtualizarMensagem(DateTime.Now);
            yield break;
        }

        bool terminou = false;
        bool okFinal = false;
        IniciarMissaoApi.IniciarMissaoResponse respFinal = null;
        string msgFinal = "";

        yield return StartCoroutine(api.IniciarMissao(
            idUsuario,
            premio.id_premio,
            (ok, resp, msg) =>
            {
                terminou = true;
                okFinal = ok;
                respFinal = resp;
                msgFinal = msg;
            }
        ));

        pedidoEntrarEmCurso = false;

        if (!terminou || !okFinal || respFinal == null || !respFinal.ok)
        {
            mensagemPersistente = string.IsNullOrWhiteSpace(msgFinal) ? "Falha ao iniciar missão." : msgFinal;
            AtualizarMensagem(DateTime.Now);
            yield break;
        }

        MissionSessionRuntime.Set(
            respFinal.id_usuario,
            respFinal.id_premio,
            respFinal.token_sessao
        );

        // Training uses one local attempt so the card is right if the player comes back: 3
        // remaining becomes 2, and 0 stays 0. Paid missions are marked as played instead.
        if (premio.custo_tokens <= 0)
        {
            tentativasTreinoCarregadas = true;
            tentativasTreinoUsadas++;
            tentativasTreinoRestantes = Mathf.Max(0, tentativasTreinoRestantes - 1);
        }

        if (premio.custo_tokens > 0)
        {
            jaJogou = true;
        }

        PlayerPrefs.SetInt("premio_atual_id", premio.id_premio);
        PlayerPrefs.SetString("premio_atual_nome", premio.nome_premio);
        PlayerPrefs.SetInt("premio_atual_custo_tokens", premio.custo_tokens);
        PlayerPrefs.SetString("premio_atual_data_termino", premio.data_termino);
        PlayerPrefs.Save();

        SceneManager.LoadScene("SampleScene");
    }

    /// <summary>
    /// Only opens results while the mission runs. Cancelled, ended and not-yet-started missions
    /// each get their own persistent message.
    /// </summary>
    private void OnClickResultados()
    {
        dataInicio = premio.GetDataInicio();
        dataTermino = premio.GetDataTermino();

        DateTime agora = DateTime.Now;
        bool antesInicio = agora < dataInicio;
        bool aposTermino = agora >= dataTermino;
        bool cancelada = MissaoCanceladaSemInscritos();

        if (cancelada)
        {
            mensagemPersistente = "Não houve inscrições suficientes. Tokens devolvidos.";
            AtualizarMensagem(DateTime.Now);
            return;
        }

        if (aposTermino)
        {
            mensagemPersistente = "Não há resultados provisórios.";
            AtualizarMensagem(DateTime.Now);
            return;
        }

        if (antesInicio)
        {
            mensagemPersistente = "Não há Resultados provisórios!";
            AtualizarMensagem(DateTime.Now);
            return;
        }

        mensagemPersistente = "";

        // The results scene gets the prize id, no highlighted user (-1) and the provisional flag,
        // both through the static context and through PlayerPrefs.
        ResultadosContext.SelectedPremioId = premio.id_premio;
        ResultadosContext.HighlightUserId = -1;
        ResultadosContext.IsProvisorio = true;

        PlayerPrefs.SetInt("resultado_selected_premio_id", premio.id_premio);
        PlayerPrefs.SetInt("resultado_highlight_user_id", -1);
        PlayerPrefs.SetInt("resultado_is_provisorio", 1);
        PlayerPrefs.Save();

        SceneManager.LoadScene("ResultadosScene2");
    }

    /// <summary>
    /// Formats as days:hours:minutes:seconds with two digits each, clamping negative spans to zero;
    /// 1 day 2 h 3 min 4 s gives "01:02:03:04". Whole days come from truncating TotalDays, so more
    /// than 99 days prints three digits.
    /// </summary>
    private string FormatTS(TimeSpan t)
    {
        if (t.TotalSeconds < 0) t = TimeSpan.Zero;

        int dias = Mathf.Max(0, (int)t.TotalDays);

        return $"{dias:00}:{t.Hours:00}:{t.Minutes:00}:{t.Seconds:00}";
    }

    /// <summary>
    /// Converts to 8-bit channels and returns RRGGBB without alpha for TMP color tags; Color.green
    /// gives "00FF00".
    /// </summary>
    private string ColorToHex(Color c)
    {
        Color32 c32 = c;
        return $"{c32.r:X2}{c32.g:X2}{c32.b:X2}";
    }
}
