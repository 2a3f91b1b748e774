/*
 * Shows the results screen for one prize. Start works out which prize to show and whether the
 * results are provisional, using ResultadosContext first and PlayerPrefs as the fallback. It then
 * asks ResultadosApiService for the results and keeps the response in respostaCache. The
 * response's tipo_resultado decides what fills the scroll content: a paged ranking, a paged list
 * of enrolled users with returned tokens, or a single message row. Page navigation always
 * re-renders from the cached response and never requests again. A header block shows the prize
 * text, the prize image through RemoteImageCache, and a top button that offers a claim, shows it
 * as claimed, or opens the prize details, depending on whether the current user is among the
 * winners of a paid prize. The claim coroutine writes the returned claim date into the cached
 * winner entry and the matching ranking entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class ResultadosScene2Manager : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text txtTitulo;
    public TMP_Text txtInfoPremio;

    [Header("Cabeçalho do prémio")]
    public Button btnPremioTopo;
    public Image imgPremioTopo;
    public TMP_Text txtInfoPremioTopo;
    public Sprite placeholderPremioTopo;
    public Button btnDetalhesTopo;
    public TMP_Text txtBtnDetalhesTopo;

    public ScrollRect scrollRect;
    public Transform content;

    /// <summary>
    /// Each row is made from this prefab. The code sizes it through its RectTransform, writes its
    /// label into the first TMP_Text found in its children (inactive ones included), and wires
    /// clicks through a Button on the root object. It tolerates the label or the button being
    /// missing.
    /// </summary>
    [Header("Prefab de linha (DEVE SER UM BOTÃO)")]
    public GameObject rowPrefab;

    [Header("Botões")]
    public Button btnVoltar;
    public Button btnPrimeiraPagina;
    public Button btnPaginaAnterior;
    public TMP_Dropdown dropdownPaginas;
    public Button btnPaginaSeguinte;
    public Button btnUltimaPagina;

    [Header("Paginação")]
    public int itensPorPagina = 35;

    [Header("Cores")]
    public Color corNormal = Color.white;
    public Color corVencedor = new Color(1f, 0.83f, 0f);
    public Color corMeuUser = Color.green;
    public Color corInformativa = Color.white;

    [Header("Tamanho da linha")]
    public float rowWidth = 690f;
    public float rowHeight = 35f;

    /// <summary>
    /// Holds the current user's row on the visible page, so AncorarNoMeuUser can scroll to it. Each
    /// render clears it, and only the first matching row sets it.
    /// </summary>
    private RectTransform minhaLinhaRect;
    /// <summary>
    /// Zero-based position of that row within the current page, or -1 when the page has none.
    /// AncorarNoMeuUser keeps the list at the top for positions 0 to 2.
    /// </summary>
    private int minhaLinhaIndexNaPagina = -1;
    /// <summary>
    /// Read from PlayerPrefs in Start. Any value of zero or less turns off own-row highlighting,
    /// page selection and the claim checks.
    /// </summary>
    private int meuUserId = -1;

    /// <summary>
    /// Holds the last successful response. Paging re-renders from it, and the claim flow changes
    /// its winner and ranking entries in place.
    /// </summary>
    private ResultadoPremioResumoApi respostaCache;
    private int paginaAtual = 0;
    private int totalPaginas = 0;
    /// <summary>
    /// Stays true while AtualizarControlesPaginacao rebuilds the dropdown. This lets
    /// OnDropdownPaginaMudou ignore the value-change events that the rebuild itself fires.
    /// </summary>
    private bool aAtualizarDropdown = false;
    /// <summary>
    /// Stays true while a claim request is pending. It disables the top button, changes its label,
    /// and stops a second claim from starting.
    /// </summary>
    private bool reivindicacaoTopoEmCurso = false;

    private void Start()
    {
        meuUserId = PlayerPrefs.GetInt("id_usuario", -1);

        // A valid context value wins over PlayerPrefs. The PlayerPrefs keys are only read when the
        // context holds zero or less, for example when this scene is opened without the context
        // being filled.
        int premioId = ResultadosContext.SelectedPremioId;
        int highlightUserId = ResultadosContext.HighlightUserId;
        bool provisorio = ResultadosContext.IsProvisorio;

        if (premioId <= 0)
        {
            premioId = PlayerPrefs.GetInt("resultado_selected_premio_id", -1);
        }

        if (highlightUserId <= 0)
        {
            highlightUserId = PlayerPrefs.GetInt("resultado_highlight_user_id", -1);
        }

        // The provisional flag is only taken from PlayerPrefs when the context had no prize id.
        // When the context did have an id, its flag is kept, even if it is false.
        if (ResultadosContext.SelectedPremioId <= 0)
        {
            provisorio = PlayerPrefs.GetInt("resultado_is_provisorio", 0) == 1;
        }

        // The resolved values are written back so that CarregarRanking, Voltar and the header code
        // all read the same prize and flag from the context.
        ResultadosContext.SelectedPremioId = premioId;
        ResultadosContext.HighlightUserId = highlightUserId;
        ResultadosContext.IsProvisorio = provisorio;

        if (btnDetalhesTopo != null)
        {
            // Only cleared here. AtualizarBotaoTopoAcao gives this button its listener once the
            // response decides between claim and details.
            btnDetalhesTopo.onClick.RemoveAllListeners();
        }

        if (btnVoltar != null)
        {
            btnVoltar.onClick.RemoveAllListeners();
            btnVoltar.onClick.AddListener(Voltar);
        }

        if (btnPremioTopo != null)
        {
            btnPremioTopo.onClick.RemoveAllListeners();
            btnPremioTopo.onClick.AddListener(AbrirDetalhesPremio);
        }

        // The placeholder stays visible until AtualizarBlocoPremioTopo resolves the real image.
        if (imgPremioTopo != null && placeholderPremioTopo != null)
        {
            imgPremioTopo.sprite = placeholderPremioTopo;
            imgPremioTopo.preserveAspect = true;
        }

        if (txtInfoPremioTopo != null)
        {
            txtInfoPremioTopo.text = "";
        }

        // The paging listeners are wired before the asynchronous load starts, so the controls work
        // as soon as the first page is drawn.
        ConfigurarPaginacao();
        CarregarRanking();
    }

    private void ConfigurarPaginacao()
    {
        if (itensPorPagina <= 0)
        {
            itensPorPagina = 35;
        }

        if (btnPrimeiraPagina != null)
        {
            btnPrimeiraPagina.onClick.RemoveAllListeners();
            btnPrimeiraPagina.onClick.AddListener(IrParaPrimeiraPagina);
        }

        if (btnPaginaAnterior != null)
        {
            btnPaginaAnterior.onClick.RemoveAllListeners();
            btnPaginaAnterior.onClick.AddListener(IrParaPaginaAnterior);
        }

        if (btnPaginaSeguinte != null)
        {
            btnPaginaSeguinte.onClick.RemoveAllListeners();
            btnPaginaSeguinte.onClick.AddListener(IrParaPaginaSeguinte);
        }

        if (btnUltimaPagina != null)
        {
            btnUltimaPagina.onClick.RemoveAllListeners();
            btnUltimaPagina.onClick.AddListener(IrParaUltimaPagina);
        }

        if (dropdownPaginas != null)
        {
            dropdownPaginas.onValueChanged.RemoveAllListeners();
            dropdownPaginas.onValueChanged.AddListener(OnDropdownPaginaMudou);
        }
    }

    private void Voltar()
    {
        // Provisional results lead back to JogarScene, and final results lead back to
        // ResultadosScene.
        if (ResultadosContext.IsProvisorio)
        {
            SceneManager.LoadScene("JogarScene");
            return;
        }

        SceneManager.LoadScene("ResultadosScene");
    }

    /// <summary>
    /// Does nothing until a response with a prize has been cached. The prize id goes into both the
    /// context and PlayerPrefs, along with a flag that tells the details scene to return here.
    /// </summary>
    private void AbrirDetalhesPremio()
    {
        if (respostaCache == null || respostaCache.premio == null)
        {
            return;
        }

        PremioDetalheContext.SelectedPremioId = respostaCache.premio.id_premio;
        PlayerPrefs.SetInt("premio_detalhe_id", respostaCache.premio.id_premio);
        PlayerPrefs.SetInt("premio_detalhe_voltar_resultados", 1);
        PlayerPrefs.Save();

        SceneManager.LoadScene("DetalhesPremioScene");
    }

    private void CarregarRanking()
    {
        if (txtTitulo != null)
        {
            txtTitulo.text = ResultadosContext.IsProvisorio
                ? "Resultados provisórios"
                : "Resultados da missão";
        }

        int premioId = ResultadosContext.SelectedPremioId;

        // With no valid prize id, the cache and page counters are cleared.
        // AtualizarControlesPaginacao, given zero pages, then hides all the paging controls.
        if (premioId <= 0)
        {
            if (txtInfoPremio != null)
            {
                txtInfoPremio.text = "ID Prémio inválido.";
            }

            respostaCache = null;
            paginaAtual = 0;
            totalPaginas = 0;
            AtualizarControlesPaginacao();
            return;
        }

        if (txtInfoPremio != null)
        {
            // "D4" pads the id to four digits, so 7 is shown as "0007".
            txtInfoPremio.text = "A carregar dados do prémio " + premioId.ToString("D4") + "...";
        }

        if (ResultadosApiService.Instance == null)
        {
            if (txtInfoPremio != null)
            {
                txtInfoPremio.text = "Erro: ResultadosApiService não encontrado.";
            }

            respostaCache = null;
            paginaAtual = 0;
            totalPaginas = 0;
            AtualizarControlesPaginacao();
            return;
        }

        // The service coroutine runs on this MonoBehaviour, so it stops if this object is
        // destroyed. It reports its outcome through OnResultadosRecebidos.
        StartCoroutine(ResultadosApiService.Instance.GetResultadosPorPremio(
            premioId,
            OnResultadosRecebidos
        ));
    }

    private void OnResultadosRecebidos(bool ok, ResultadoPremioResumoApi resposta, string msg)
    {
        // A failed call, or a null body, resets paging so that no stale page controls stay
        // visible.
        if (!ok || resposta == null)
        {
            respostaCache = null;
            paginaAtual = 0;
            totalPaginas = 0;
            AtualizarControlesPaginacao();

            if (txtInfoPremio != null)
            {
                txtInfoPremio.text = "Não foi possível carregar o ranking.";
            }

            return;
        }

        respostaCache = resposta;
        paginaAtual = 0;

        // The sync must run before AtualizarBotaoTopoAcao, because the button state depends on the
        // claim dates held in the winners entries.
        SincronizarDataReivindicacaoEntreRankingEVencedores();
        AtualizarCabecalhoPremio(resposta);
        AtualizarBlocoPremioTopo(resposta);
        AtualizarBotaoTopoAcao();

        // Types without a ranking take their page count from the enrolled list, or use a single
        // page that shows a message.
        if (EhTipoSemRanking(resposta))
        {
            totalPaginas = CalcularTotalPaginasSemRanking(resposta);
            RenderizarPaginaAtual();
            AtualizarControlesPaginacao();
            return;
        }

        if (resposta.ranking == null || resposta.ranking.Length == 0)
        {
            totalPaginas = 0;
            RenderizarSemResultados();
            AtualizarControlesPaginacao();
            return;
        }

        // For example, 80 ranking rows at 35 per page give CeilToInt(2.29) = 3 pages.
        totalPaginas = Mathf.CeilToInt((float)resposta.ranking.Length / itensPorPagina);
        // If the current user is at index 72, the starting page is 72 / 35 = 2, the third page.
        // The clamp keeps the result inside 0 to totalPaginas - 1.
        paginaAtual = Mathf.Clamp(CalcularPaginaDaMelhorPontuacaoDoMeuUser(), 0, Mathf.Max(0, totalPaginas - 1));

        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    /// <summary>
    /// Returns the page of the first ranking entry that has the current user's id, scanning in
    /// array order. Array order is the same order that RenderizarRankingNormal numbers positions
    /// in, so this is the user's highest placed row. It falls back to page 0 when there is no
    /// ranking, no user id, or no match.
    /// </summary>
    private int CalcularPaginaDaMelhorPontuacaoDoMeuUser()
    {
        if (respostaCache == null || respostaCache.ranking == null || respostaCache.ranking.Length == 0)
        {
            return 0;
        }

        if (meuUserId <= 0 || itensPorPagina <= 0)
        {
            return 0;
        }

        for (int i = 0; i < respostaCache.ranking.Length; i++)
        {
            ResultadoLinhaApi linha = respostaCache.ranking[i];
            if (linha == null)
            {
                continue;
            }

            if (linha.id_usuario == meuUserId)
            {
                return i / itensPorPagina;
            }
        }

        return 0;
    }

    /// <summary>
    /// The per-winner value is only appended when there is more than one winner. "0.00" formats
    /// 12.5 as "12.50".
    /// </summary>
    private void AtualizarCabecalhoPremio(ResultadoPremioResumoApi resposta)
    {
        if (txtInfoPremio == null)
        {
            return;
        }

        if (resposta == null || resposta.premio == null)
        {
            txtInfoPremio.text = "ID Prémio: " + ResultadosContext.SelectedPremioId.ToString("D4");
            return;
        }

        string valorPorVencedor = "";
        if (resposta.vencedores != null && resposta.vencedores.Length > 1)
        {
            valorPorVencedor = " | Prémio por vencedor: " + resposta.valor_por_vencedor.ToString("0.00") + "€";
        }

        txtInfoPremio.text =
            "ID Prémio: " + resposta.premio.id_premio.ToString("D4") +
            " | Prémio: " + resposta.premio.nome_premio +
            " | Data final: " + resposta.premio.data_termino +
            valorPorVencedor;
    }

    /// <summary>
    /// The top button and the details button are shown only when the response carries a prize. The
    /// image falls back in three steps: with no URL the placeholder is kept; a cached sprite is
    /// used right away; otherwise the placeholder is shown while RemoteImageCache loads the sprite.
    /// </summary>
    private void AtualizarBlocoPremioTopo(ResultadoPremioResumoApi resposta)
    {
        if (btnPremioTopo != null)
        {
            btnPremioTopo.gameObject.SetActive(resposta != null && resposta.premio != null);
        }

        if (btnDetalhesTopo != null)
        {
            btnDetalhesTopo.gameObject.SetActive(resposta != null && resposta.premio != null);
        }

        if (resposta == null || resposta.premio == null)
        {
            return;
        }

        if (txtInfoPremioTopo != null)
        {
            txtInfoPremioTopo.text =
                "ID Prémio: " + resposta.premio.id_premio + "\n" +
                "Prémio: " + resposta.premio.nome_premio + "\n" +
                "Data final: " + resposta.premio.data_termino;
        }

        string urlImagem = ResolverUrlImagem(resposta.premio.imagem1);

        if (imgPremioTopo != null)
        {
            if (string.IsNullOrWhiteSpace(urlImagem))
            {
                if (placeholderPremioTopo != null)
                {
                    imgPremioTopo.sprite = placeholderPremioTopo;
                    imgPremioTopo.preserveAspect = true;
                }

                return;
            }

            Sprite cacheSprite;
            if (RemoteImageCache.TryGetSprite(urlImagem, out cacheSprite) && cacheSprite != null)
            {
                imgPremioTopo.sprite = cacheSprite;
                imgPremioTopo.preserveAspect = true;
                return;
            }

            if (placeholderPremioTopo != null)
            {
                imgPremioTopo.sprite = placeholderPremioTopo;
                imgPremioTopo.preserveAspect = true;
            }

            StartCoroutine(RemoteImageCache.LoadSprite(
                urlImagem,
                delegate (Sprite sprite)
                {
                    // The callback may run after the scene has changed. A destroyed Image compares
                    // equal to null in Unity, so this check skips it.
                    if (sprite != null && imgPremioTopo != null)
                    {
                        imgPremioTopo.sprite = sprite;
                        imgPremioTopo.preserveAspect = true;
                    }
                },
                10
            ));
        }
    }

    /// <summary>
    /// These three tipo_resultado values have no ranking to list. Any other value, including null,
    /// goes down the ranking path.
    /// </summary>
    private bool EhTipoSemRanking(ResultadoPremioResumoApi resposta)
    {
        if (resposta == null)
        {
            return false;
        }

        return
            resposta.tipo_resultado == "inscricoes_insuficientes" ||
            resposta.tipo_resultado == "sem_resultados" ||
            resposta.tipo_resultado == "sem_resultados_treino";
    }

    /// <summary>
    /// For "inscricoes_insuficientes" with 40 enrolled users at 35 per page, this gives 2 pages.
    /// The other types, or an empty enrolled list, give 1 page that holds a single message row.
    /// </summary>
    private int CalcularTotalPaginasSemRanking(ResultadoPremioResumoApi resposta)
    {
        if (resposta == null)
        {
            return 0;
        }

        if (resposta.tipo_resultado == "inscricoes_insuficientes" &&
            resposta.inscritos != null &&
            resposta.inscritos.Length > 0)
        {
            return Mathf.CeilToInt((float)resposta.inscritos.Length / itensPorPagina);
        }

        return 1;
    }

    /// <summary>
    /// Used when the type normally has a ranking but the ranking arrived empty. It draws one
    /// non-interactive row at double height.
    /// </summary>
    private void RenderizarSemResultados()
    {
        LimparContent();
        minhaLinhaRect = null;

        if (rowPrefab == null || content == null)
        {
            return;
        }

        GameObject rowObj = Instantiate(rowPrefab, content);

        RectTransform rt = rowObj.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.sizeDelta = new Vector2(rowWidth, rowHeight * 2f);
        }

        TMP_Text txt = rowObj.GetComponentInChildren<TMP_Text>(true);
        Button btn = rowObj.GetComponent<Button>();

        if (btn != null)
        {
            btn.interactable = false;
        }

        if (txt != null)
        {
            txt.text = "Ainda não houve missões realizadas.";
            txt.color = corInformativa;
        }
    }

    private void RenderizarPaginaAtual()
    {
        LimparContent();
        minhaLinhaRect = null;

        if (respostaCache == null)
        {
            return;
        }

        if (respostaCache.tipo_resultado == "inscricoes_insuficientes")
        {
            RenderizarInscricoesInsuficientes();
            return;
        }

        if (respostaCache.tipo_resultado == "sem_resultados" ||
            respostaCache.tipo_resultado == "sem_resultados_treino")
        {
            string mensagem;

            // Provisional results always show a fixed text. Final results prefer the server's
            // mensagem and only fall back to a default when it is blank.
            if (ResultadosContext.IsProvisorio)
            {
                mensagem = "Ainda não houve missões realizadas.";
            }
            else
            {
                mensagem = string.IsNullOrWhiteSpace(respostaCache.mensagem)
                    ? "Não houve resultados nesta missão."
                    : respostaCache.mensagem;
            }

            RenderizarMensagemSimples(mensagem);
            return;
        }

        RenderizarRankingNormal();
    }

    /// <summary>
    /// Draws one double-height, non-interactive row in the informative colour. It draws nothing
    /// when the prefab or the content is missing.
    /// </summary>
    private void RenderizarMensagemSimples(string mensagem)
    {
        if (rowPrefab == null || content == null)
        {
            return;
        }

        GameObject rowObj = Instantiate(rowPrefab, content);

        RectTransform rt = rowObj.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.sizeDelta = new Vector2(rowWidth, rowHeight * 2f);
        }

        TMP_Text txt = rowObj.GetComponentInChildren<TMP_Text>(true);
        Button btn = rowObj.GetComponent<Button>();

        if (btn != null)
        {
            btn.interactable = false;
        }

        if (txt != null)
        {
            txt.text = mensagem;
            txt.color = corInformativa;
        }
    }

    private void RenderizarInscricoesInsuficientes()
    {
        if (respostaCache == null)
        {
            return;
        }

        // With no enrolled users, the server's message is shown, or a default when it is blank.
        if (respostaCache.inscritos == null || respostaCache.inscritos.Length == 0)
        {
            string mensagem = string.IsNullOrWhiteSpace(respostaCache.mensagem)
                ? "Não houve resultados nesta missão, por inscrições insuficientes."
                : respostaCache.mensagem;

            RenderizarMensagemSimples(mensagem);
            return;
        }

        // For page 1 at 35 per page, this covers indices 35 up to min(70, length). Null entries
        // are skipped, so a page can show fewer rows than the page size.
        int inicio = paginaAtual * itensPorPagina;
        int fim = Mathf.Min(inicio + itensPorPagina, respostaCache.inscritos.Length);

        for (int i = inicio; i < fim; i++)
        {
            ResultadoInscritoApi item = respostaCache.inscritos[i];
            if (item == null)
            {
                continue;
            }

            GameObject rowObj = Instantiate(rowPrefab, content);

            RectTransform rt = rowObj.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.sizeDelta = new Vector2(rowWidth, rowHeight);
            }

            TMP_Text txt = rowObj.GetComponentInChildren<TMP_Text>(true);
            Button btn = rowObj.GetComponent<Button>();

            string nickname = string.IsNullOrWhiteSpace(item.nickname) ? "Sem nickname" : item.nickname;
            string texto =
                nickname +
                " (id:" + item.id_usuario + ")" +
                " | " + item.tokens_devolvidos + " tokens devolvidos";

            if (txt != null)
            {
                txt.text = texto;
                txt.color = corNormal;
            }

            // Enrolled rows are display only, so any listeners left on the prefab are cleared and
            // the button is disabled.
            if (btn != null)
            {
                btn.onClick.RemoveAllListeners();
                btn.interactable = false;
            }
        }
    }

    /// <summary>
    /// Loops over the whole ranking, not just the current page, because a row's position depends on
    /// every row before it. Rows with equal correct answers, points and time share a position, and
    /// the next distinct row moves up by one. For example, A and B tied followed by C give 1, 1 and
    /// 2.
    /// </summary>
    private void RenderizarRankingNormal()
    {
        if (respostaCache == null || respostaCache.ranking == null || respostaCache.ranking.Length == 0)
        {
            return;
        }

        minhaLinhaRect = null;
        minhaLinhaIndexNaPagina = -1;

        int inicio = paginaAtual * itensPorPagina;
        int fim = Mathf.Min(inicio + itensPorPagina, respostaCache.ranking.Length);

        int posicaoRanking = 0;
        ResultadoLinhaApi linhaAnterior = null;

        for (int i = 0; i < respostaCache.ranking.Length; i++)
        {
            ResultadoLinhaApi linha = respostaCache.ranking[i];
            if (linha == null)
            {
                continue;
            }

            bool empatadoComAnterior = false;

            if (linhaAnterior != null)
            {
                empatadoComAnterior =
                    linha.numero_respostas_certas == linhaAnterior.numero_respostas_certas &&
                    linha.numero_pontos_total == linhaAnterior.numero_pontos_total &&
                    linha.tempo_total_centisegundos == linhaAnterior.tempo_total_centisegundos;
            }

            if (!empatadoComAnterior)
            {
                posicaoRanking++;
            }

            // Rows outside the page still update linhaAnterior. This lets a tie that spans a page
            // boundary give the first row of the next page the right position.
            if (i < inicio || i >= fim)
            {
                linhaAnterior = linha;
                continue;
            }

            GameObject rowObj = Instantiate(rowPrefab, content);

            RectTransform rt = rowObj.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.sizeDelta = new Vector2(rowWidth, rowHeight);
            }

            TMP_Text txt = rowObj.GetComponentInChildren<TMP_Text>(true);
            Button btn = rowObj.GetComponent<Button>();

            bool isMeuUser = (meuUserId > 0 && linha.id_usuario == meuUserId);
            // Every row tied at position 1 gets the winner colour. The current user's colour takes
            // priority over it.
            bool isVencedor = (posicaoRanking == 1);

            string tempoFormatado = FormatarTempoRanking(linha.tempo_total_centisegundos);

            if (txt != null)
            {
                txt.text =
                    posicaoRanking + "º" +
                    "  " + linha.nickname +
                    " (id:" + linha.id_usuario + ")" +
                    " | R: " + linha.numero_respostas_certas +
                    " | P: " + linha.numero_pontos_total +
                    " | T: " + tempoFormatado;

                if (isMeuUser)
                {
                    txt.color = corMeuUser;

                    // Only the first row belonging to the current user is recorded for anchoring.
                    if (minhaLinhaRect == null)
                    {
                        minhaLinhaRect = rt;
                        minhaLinhaIndexNaPagina = i - inicio;
                    }
                }
                else if (isVencedor)
                {
                    txt.color = corVencedor;
                }
                else
                {
                    txt.color = corNormal;
                }
            }

            if (btn != null)
            {
                btn.onClick.RemoveAllListeners();

                // Whether rows can open the result detail is set by one flag for the whole
                // response, and only the value 1 enables it.
                bool podeAbrirDetalhe = respostaCache.pode_abrir_detalhe_resultado == 1;
                btn.interactable = podeAbrirDetalhe;

                if (podeAbrirDetalhe)
                {
                    // Copying the id into a local gives each row's lambda its own id rather than a
                    // shared loop variable.
                    int capturedResultadoId = linha.id_resultado;
                    btn.onClick.AddListener(() =>
                    {
                        DetalheResultadoContext.SelectedResultadoId = capturedResultadoId;
                        PlayerPrefs.SetInt("detalhe_selected_resultado_id", capturedResultadoId);
                        PlayerPrefs.Save();
                        SceneManager.LoadScene("DetalheResultadoScene");
                    });
                }
            }

            linhaAnterior = linha;
        }

        // Runs as a coroutine because row positions are only read after the coming frames.
        StartCoroutine(AncorarNoMeuUser());
    }

    /// <summary>
    /// With 3 pages on page 0, the first and previous buttons are hidden and the next and last
    /// buttons are shown. With 0 pages, estaNaUltima is true (0 &gt;= -1) and every button and the
    /// dropdown are hidden. The options are still rebuilt, as an empty list.
    /// </summary>
    private void AtualizarControlesPaginacao()
    {
        bool existePaginacao = totalPaginas > 0;
        bool estaNaPrimeira = paginaAtual <= 0;
        bool estaNaUltima = paginaAtual >= totalPaginas - 1;

        if (btnPrimeiraPagina != null)
        {
            btnPrimeiraPagina.gameObject.SetActive(existePaginacao && !estaNaPrimeira);
        }

        if (btnPaginaAnterior != null)
        {
            btnPaginaAnterior.gameObject.SetActive(existePaginacao && !estaNaPrimeira);
        }

        if (btnPaginaSeguinte != null)
        {
            btnPaginaSeguinte.gameObject.SetActive(existePaginacao && !estaNaUltima);
        }

        if (btnUltimaPagina != null)
        {
            btnUltimaPagina.gameObject.SetActive(existePaginacao && !estaNaUltima);
        }

        if (dropdownPaginas != null)
        {
            dropdownPaginas.gameObject.SetActive(existePaginacao);
            // Setting the dropdown's value from code raises onValueChanged. The flag keeps that
            // event from triggering a second render.
            aAtualizarDropdown = true;
            dropdownPaginas.ClearOptions();

            List<string> opcoes = new List<string>();
            for (int i = 0; i < totalPaginas; i++)
            {
                opcoes.Add((i + 1).ToString());
            }

            dropdownPaginas.AddOptions(opcoes);

            if (existePaginacao)
            {
                dropdownPaginas.value = Mathf.Clamp(paginaAtual, 0, totalPaginas - 1);
            }

            dropdownPaginas.RefreshShownValue();
            aAtualizarDropdown = false;
        }
    }

    /// <summary>
    /// This method and the three that follow exit when there are no pages, clamp the new page
    /// index, re-render from the cache, and then refresh the controls.
    /// </summary>
    private void IrParaPrimeiraPagina()
    {
        if (totalPaginas <= 0)
        {
            return;
        }

        paginaAtual = 0;
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    private void IrParaPaginaAnterior()
    {
        if (totalPaginas <= 0)
        {
            return;
        }

        paginaAtual = Mathf.Max(0, paginaAtual - 1);
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    private void IrParaPaginaSeguinte()
    {
        if (totalPaginas <= 0)
        {
            return;
        }

        paginaAtual = Mathf.Min(totalPaginas - 1, paginaAtual + 1);
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    private void IrParaUltimaPagina()
    {
        if (totalPaginas <= 0)
        {
            return;
        }

        paginaAtual = totalPaginas - 1;
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    /// <summary>
    /// The options are "1" to "n", so the dropdown index maps directly to the zero-based page
    /// index.
    /// </summary>
    private void OnDropdownPaginaMudou(int index)
    {
        if (aAtualizarDropdown)
        {
            return;
        }

        if (totalPaginas <= 0)
        {
            return;
        }

        paginaAtual = Mathf.Clamp(index, 0, totalPaginas - 1);
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    private void LimparContent()
    {
        if (content == null)
        {
            return;
        }

        // Walks the children backwards so the index stays valid while they are removed. Destroy
        // takes effect after the current frame, so the old children are still counted until then.
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Absolute http or https addresses are returned trimmed. Relative paths get a leading slash if
    /// needed and the fixed host in front, so "img/a.png" becomes host + "/img/a.png". A null or
    /// blank path returns null, which leaves the placeholder in place.
    /// </summary>
    private string ResolverUrlImagem(string caminho)
    {
        if (string.IsNullOrWhiteSpace(caminho))
        {
            return null;
        }

        string caminhoLimpo = caminho.Trim();

        if (caminhoLimpo.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) ||
            caminhoLimpo.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
        {
            return caminhoLimpo;
        }

        if (!caminhoLimpo.StartsWith("/"))
        {
            caminhoLimpo = "/" + caminhoLimpo;
        }

        return "https://rewards-host.example" + caminhoLimpo;
    }

    /// <summary>
    /// Splits centiseconds using 360000 per hour, 6000 per minute and 100 per second. For example,
    /// 373456 gives 1 h, 13456 left, 2 min, 1456 left, 14 s and 56, shown as "01:02:14.56". 6543
    /// gives "01:05.43". A negative input is shown as "00:00.00".
    /// </summary>
    private string FormatarTempoRanking(int totalCentisegundos)
    {
        if (totalCentisegundos < 0)
        {
            totalCentisegundos = 0;
        }

        int horas = totalCentisegundos / 360000;
        int resto = totalCentisegundos % 360000;

        int minutos = resto / 6000;
        int restoMin = resto % 6000;

        int segundos = restoMin / 100;
        int centesimos = restoMin % 100;

        if (horas > 0)
        {
            return horas.ToString("00") + ":" + minutos.ToString("00") + ":" + segundos.ToString("00") + "." + centesimos.ToString("00");
        }

        return minutos.ToString("00") + ":" + segundos.ToString("00") + "." + centesimos.ToString("00");
    }

    /// <summary>
    /// Waits two frames, so the previous rows' deferred destruction is done before sizes and
    /// positions are read. ForceUpdateCanvases then refreshes the layout data.
    /// </summary>
    private IEnumerator AncorarNoMeuUser()
    {
        yield return null;
        yield return null;

        if (scrollRect == null || content == null)
        {
            yield break;
        }

        if (minhaLinhaRect == null)
        {
            yield break;
        }

        Canvas.ForceUpdateCanvases();

        RectTransform contentRT = content as RectTransform;
        if (contentRT == null)
        {
            yield break;
        }

        if (scrollRect.viewport == null)
        {
            yield break;
        }

        float alturaConteudo = contentRT.rect.height;
        float alturaViewport = scrollRect.viewport.rect.height;

        // When the content fits in the viewport, there is nothing to scroll, and 1 means the top.
        if (alturaConteudo <= alturaViewport)
        {
            scrollRect.verticalNormalizedPosition = 1f;
            yield break;
        }

        // A row in the first three positions of the page is already visible at the top.
        if (minhaLinhaIndexNaPagina >= 0 && minhaLinhaIndexNaPagina <= 2)
        {
            scrollRect.verticalNormalizedPosition = 1f;
            yield break;
        }

        // Treats the absolute anchored y as the row's distance from the top of the content and
        // leaves 1.5 rows of space above it. For example, with content 1225, viewport 500, y -700
        // and rowHeight 35: 647.5 / 725 = 0.893, which gives a position of 0.107.
        float posY = Mathf.Abs(minhaLinhaRect.anchoredPosition.y);
        float margemVisual = rowHeight * 1.5f;

        float yDesejado = Mathf.Max(0f, posY - margemVisual);
        float normalized = 1f - Mathf.Clamp01(yDesejado / (alturaConteudo - alturaViewport));

        scrollRect.verticalNormalizedPosition = normalized;
    }

    /// <summary>
    /// Returns the first winner entry that has the current user's id, or null. If that entry has no
    /// claim date and the matching ranking entry (same id_resultado) has one, the date is copied
    /// over first. It returns the cached object itself, so writing to it changes respostaCache.
    /// </summary>
    private ResultadoLinhaApi ObterMeuResultadoVencedorTopo()
    {
        if (respostaCache == null || meuUserId <= 0)
        {
            return null;
        }

        ResultadoLinhaApi vencedorBase = null;

        if (respostaCache.vencedores != null)
        {
            for (int i = 0; i < respostaCache.vencedores.Length; i++)
            {
                ResultadoLinhaApi item = respostaCache.vencedores[i];
                if (item == null)
                {
                    continue;
                }

                if (item.id_usuario == meuUserId)
                {
                    vencedorBase = item;
                    break;
                }
            }
        }

        if (vencedorBase == null)
        {
            return null;
        }

        if (respostaCache.ranking != null)
        {
            for (int i = 0; i < respostaCache.ranking.Length; i++)
            {
                ResultadoLinhaApi item = respostaCache.ranking[i];
                if (item == null)
                {
                    continue;
                }

                if (item.id_resultado == vencedorBase.id_resultado)
                {
                    if (!string.IsNullOrWhiteSpace(vencedorBase.data_reivindicacao) ||
                        string.IsNullOrWhiteSpace(item.data_reivindicacao))
                    {
                        break;
                    }

                    vencedorBase.data_reivindicacao = item.data_reivindicacao;
                    break;
                }
            }
        }

        return vencedorBase;
    }

    /// <summary>
    /// Applies the same rule to each winner. A ranking date only fills a blank winner date and
    /// never replaces one that is already there.
    /// </summary>
    private void SincronizarDataReivindicacaoEntreRankingEVencedores()
    {
        if (respostaCache == null || respostaCache.vencedores == null || respostaCache.ranking == null)
        {
            return;
        }

        for (int i = 0; i < respostaCache.vencedores.Length; i++)
        {
            ResultadoLinhaApi vencedor = respostaCache.vencedores[i];
            if (vencedor == null)
            {
                continue;
            }

            for (int j = 0; j < respostaCache.ranking.Length; j++)
            {
                ResultadoLinhaApi item = respostaCache.ranking[j];
                if (item == null)
                {
                    continue;
                }

                if (item.id_resultado == vencedor.id_resultado)
                {
                    if (!string.IsNullOrWhiteSpace(vencedor.data_reivindicacao) ||
                        string.IsNullOrWhiteSpace(item.data_reivindicacao))
                    {
                        break;
                    }

                    vencedor.data_reivindicacao = item.data_reivindicacao;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The claim flow only applies to prizes with a positive token cost.
    /// </summary>
    private bool PremioTopoPago()
    {
        return respostaCache != null &&
               respostaCache.premio != null &&
               respostaCache.premio.custo_tokens > 0;
    }

    /// <summary>
    /// True when the prize is paid, the user is a winner, and that winner entry has no claim date
    /// yet.
    /// </summary>
    private bool MeuResultadoTopoPodeReivindicar()
    {
        ResultadoLinhaApi meuVencedor = ObterMeuResultadoVencedorTopo();

        return PremioTopoPago() &&
               meuVencedor != null &&
               string.IsNullOrWhiteSpace(meuVencedor.data_reivindicacao);
    }

    private bool MeuResultadoTopoJaReivindicado()
    {
        ResultadoLinhaApi meuVencedor = ObterMeuResultadoVencedorTopo();

        return PremioTopoPago() &&
               meuVencedor != null &&
               !string.IsNullOrWhiteSpace(meuVencedor.data_reivindicacao);
    }

    /// <summary>
    /// Chooses the top button state in this order: claimed (disabled), claim (disabled while a
    /// claim is pending), then details. Listeners are cleared on each call, so the repeated calls
    /// made during a claim do not stack handlers.
    /// </summary>
    private void AtualizarBotaoTopoAcao()
    {
        if (btnDetalhesTopo == null)
        {
            return;
        }

        btnDetalhesTopo.onClick.RemoveAllListeners();

        if (respostaCache == null || respostaCache.premio == null)
        {
            btnDetalhesTopo.gameObject.SetActive(false);
            return;
        }

        btnDetalhesTopo.gameObject.SetActive(true);

        if (txtBtnDetalhesTopo == null)
        {
            // If no label was assigned, the first TMP_Text under the button is used.
            txtBtnDetalhesTopo = btnDetalhesTopo.GetComponentInChildren<TMP_Text>(true);
        }

        if (MeuResultadoTopoJaReivindicado())
        {
            if (txtBtnDetalhesTopo != null)
            {
                txtBtnDetalhesTopo.text = "Reivindicado";
            }

            btnDetalhesTopo.interactable = false;
            return;
        }

        if (MeuResultadoTopoPodeReivindicar())
        {
            if (txtBtnDetalhesTopo != null)
            {
                txtBtnDetalhesTopo.text = reivindicacaoTopoEmCurso ? "A Reivindicar..." : "Reivindicar";
            }

            btnDetalhesTopo.interactable = !reivindicacaoTopoEmCurso;
            btnDetalhesTopo.onClick.AddListener(() =>
            {
                // ReivindicarPremioTopo checks the in-progress flag again, so a click that gets
                // through during a pending claim is ignored.
                StartCoroutine(ReivindicarPremioTopo());
            });
            return;
        }

        if (txtBtnDetalhesTopo != null)
        {
            txtBtnDetalhesTopo.text = "Detalhes";
        }

        btnDetalhesTopo.interactable = true;
        btnDetalhesTopo.onClick.AddListener(AbrirDetalhesPremio);
    }

    private IEnumerator ReivindicarPremioTopo()
    {
        if (reivindicacaoTopoEmCurso)
        {
            yield break;
        }

        ResultadoLinhaApi meuResultado = ObterMeuResultadoVencedorTopo();
        if (meuResultado == null)
        {
            yield break;
        }

        if (ResultadosApiService.Instance == null)
        {
            Debug.LogWarning("[ResultadosScene2Manager] ResultadosApiService.Instance não encontrado.");
            yield break;
        }

        // Sets the flag and refreshes the button before the request, so the button shows "A
        // Reivindicar..." and is disabled while waiting.
        reivindicacaoTopoEmCurso = true;
        AtualizarBotaoTopoAcao();

        bool terminou = false;
        bool okFinal = false;
        ReivindicarPremioResponse respFinal = null;
        string msgFinal = "";

        // Waits for the service coroutine to finish. The callback copies its results into locals
        // for the checks below.
        yield return StartCoroutine(
            ResultadosApiService.Instance.ReivindicarPremio(
                meuResultado.id_resultado,
                (bool ok, ReivindicarPremioResponse resp, string msg) =>
                {
                    terminou = true;
                    okFinal = ok;
                    respFinal = resp;
                    msgFinal = msg;
                }
            )
        );

        // Cleared before any outcome branch, so the claim button becomes usable again after a
        // failure.
        reivindicacaoTopoEmCurso = false;

        // Stays false if the service coroutine ended without calling the callback.
        if (!terminou)
        {
            Debug.LogWarning("[ResultadosScene2Manager] A reivindicação não terminou corretamente.");
            AtualizarBotaoTopoAcao();
            yield break;
        }

        // Success needs both the call's ok flag and the response body's own ok flag.
        if (!okFinal || respFinal == null || !respFinal.ok)
        {
            Debug.LogWarning("[ResultadosScene2Manager] Falha ao reivindicar prémio: " + msgFinal);
            AtualizarBotaoTopoAcao();
            yield break;
        }

        // Uses the local clock when the server returns no date. Any non-blank value is enough to
        // make MeuResultadoTopoJaReivindicado true.
        string dataFinal = string.IsNullOrWhiteSpace(respFinal.data_reivindicacao)
            ? System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            : respFinal.data_reivindicacao;

        meuResultado.data_reivindicacao = dataFinal;

        // Writing the same date into the matching ranking entry keeps both cached copies in step.
        // A later sync or lookup therefore does not bring back a blank date.
        if (respostaCache != null && respostaCache.ranking != null)
        {
            for (int i = 0; i < respostaCache.ranking.Length; i++)
            {
                ResultadoLinhaApi item = respostaCache.ranking[i];
                if (item != null && item.id_resultado == meuResultado.id_resultado)
                {
                    item.data_reivindicacao = dataFinal;
                    break;
                }
            }
        }

        AtualizarBotaoTopoAcao();
    }
}
