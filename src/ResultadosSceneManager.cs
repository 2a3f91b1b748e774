/*
 * Builds a paged list of prize results for the logged-in player. Start wires the buttons, reads
 * the player id from PlayerPrefs and starts the results service coroutine. Its callback caches the
 * reply and computes the page count. Each navigation handler changes paginaAtual, then
 * RenderizarPaginaAtual rebuilds the rows for that slice, and AtualizarControlesPaginacao shows
 * only the buttons that lead somewhere and refills the page dropdown. Clicking a row stores the
 * chosen prize id and loads the detail scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.SceneManagement;

public class ResultadosSceneManager : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text txtTitulo;
    public TMP_Text txtInfo;

    public Transform content;
    public GameObject rowButtonPrefab;
    public Button btnVoltarMenu;

    [Header("Paginação")]
    public int itensPorPagina = 35;

    public Button btnPrimeiraPagina;
    public Button btnPaginaAnterior;
    public TMP_Dropdown dropdownPaginas;
    public Button btnPaginaSeguinte;
    public Button btnUltimaPagina;

    /// <summary>
    /// Holds the last reply that arrived. It is kept even when it has no prizes and set to null on
    /// failure, and in both cases the render step finds nothing to draw.
    /// </summary>
    private ResultadoPremiosListaResponse respostaCache;
    /// <summary>
    /// Zero-based page index, while the dropdown labels start at 1.
    /// </summary>
    private int paginaAtual = 0;
    private int totalPaginas = 0;
    /// <summary>
    /// Set while the dropdown is refilled in code, so OnDropdownPaginaMudou ignores the change
    /// events raised by that refill.
    /// </summary>
    private bool aAtualizarDropdown = false;

    void Start()
    {
        if (txtTitulo != null)
            txtTitulo.text = "Resultados";

        if (txtInfo != null)
            txtInfo.text = "A carregar resultados...";

        if (btnVoltarMenu != null)
        {
            // Clearing first leaves this handler as the only one on the button, dropping any
            // listener set up elsewhere.
            btnVoltarMenu.onClick.RemoveAllListeners();
            btnVoltarMenu.onClick.AddListener(VoltarAoMenu);
        }

        // Listeners are wired before loading starts because the reply callback updates the
        // pagination controls.
        ConfigurarPaginacao();
        CarregarPremiosResultados();
    }

    void ConfigurarPaginacao()
    {
        // A zero or negative page size would break the page count and the slicing, so it falls
        // back to 35.
        if (itensPorPagina <= 0)
            itensPorPagina = 35;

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

    void CarregarPremiosResultados()
    {
        // The default 0 means no stored session and is rejected by the check below.
        int idUsuario = PlayerPrefs.GetInt("id_usuario", 0);

        if (idUsuario <= 0)
        {
            if (txtInfo != null)
                txtInfo.text = "Sessão inválida.";

            // Controls are still refreshed, and with zero pages every navigation button and the
            // dropdown are hidden.
            AtualizarControlesPaginacao();
            return;
        }

        if (ResultadosApiService.Instance == null)
        {
            if (txtInfo != null)
                txtInfo.text = "Erro: ResultadosApiService não encontrado.";

            AtualizarControlesPaginacao();
            return;
        }

        // The coroutine runs on this component, so it stops if this object is destroyed.
        // OnPremiosResultadosRecebidos receives the outcome.
        StartCoroutine(ResultadosApiService.Instance.GetPremiosResultados(
            idUsuario,
            OnPremiosResultadosRecebidos
        ));
    }

    void OnPremiosResultadosRecebidos(bool ok, ResultadoPremiosListaResponse resposta, string msg)
    {
        if (!ok || resposta == null)
        {
            respostaCache = null;
            paginaAtual = 0;
            totalPaginas = 0;

            AtualizarControlesPaginacao();

            if (txtInfo != null)
                txtInfo.text = "Não foi possível carregar os resultados.";

            return;
        }

        // An empty list is cached but given zero pages, so nothing renders and the empty-list
        // message is shown.
        if (resposta.premios == null || resposta.premios.Length == 0)
        {
            respostaCache = resposta;
            paginaAtual = 0;
            totalPaginas = 0;

            AtualizarControlesPaginacao();

            if (txtInfo != null)
                txtInfo.text = "Ainda não existem resultados disponíveis.";

            return;
        }

        respostaCache = resposta;
        paginaAtual = 0;
        // Rounds up: 70 items at 35 per page give 2 pages, and 71 items give 3.
        totalPaginas = Mathf.CeilToInt((float)resposta.premios.Length / itensPorPagina);

        if (txtInfo != null)
            txtInfo.text = "Selecione uma missão para ver os detalhes.";

        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    void RenderizarPaginaAtual()
    {
        LimparContent();

        if (respostaCache == null || respostaCache.premios == null || respostaCache.premios.Length == 0)
            return;

        // The fallback here is -1, unlike the 0 used when loading. The id is read on each render
        // and passed to every card.
        int idUtilizadorLogado = PlayerPrefs.GetInt("id_usuario", -1);

        // Slice bounds: with 80 items and 35 per page, page index 2 gives inicio 70 and fim
        // Min(105, 80) = 80, so the last page shows 10 rows.
        int inicio = paginaAtual * itensPorPagina;
        int fim = Mathf.Min(inicio + itensPorPagina, respostaCache.premios.Length);

        for (int i = inicio; i < fim; i++)
        {
            ResultadoPremioListaItem premio = respostaCache.premios[i];
            if (premio == null)
                continue;

            GameObject go = Instantiate(rowButtonPrefab, content);

            ResultadoPremioCardUI ui = go.GetComponent<ResultadoPremioCardUI>();
            if (ui == null)
            {
                Debug.LogWarning("[ResultadosSceneManager] O prefab não tem ResultadoPremioCardUI no objeto raiz.");
                continue;
            }

            // Each card gets AbrirResultadosScene2PorPremio as its callback, which takes the prize
            // id to open.
            ui.Setup(premio, idUtilizadorLogado, AbrirResultadosScene2PorPremio);
        }
    }

    void AbrirResultadosScene2PorPremio(int idPremio)
    {
        // The selection goes to the static context and is also written to PlayerPrefs, and Save
        // flushes it before the scene switch. The highlight user is cleared to -1 and the
        // provisional flag to false.
        ResultadosContext.SelectedPremioId = idPremio;
        ResultadosContext.HighlightUserId = -1;
        ResultadosContext.IsProvisorio = false;

        PlayerPrefs.SetInt("resultado_selected_premio_id", idPremio);
        PlayerPrefs.SetInt("resultado_highlight_user_id", -1);
        PlayerPrefs.SetInt("resultado_is_provisorio", 0);
        PlayerPrefs.Save();

        SceneManager.LoadScene("ResultadosScene2", LoadSceneMode.Single);
    }

    void AtualizarControlesPaginacao()
    {
        bool temPaginas = totalPaginas > 0;
        bool temPaginaAnterior = paginaAtual > 0;
        // With no pages this compares 0 < -1, which is false, so no forward button shows.
        bool temPaginaSeguinte = paginaAtual < totalPaginas - 1;

        // First/previous share one condition and next/last share another, so each pair appears or
        // hides together.
        if (btnPrimeiraPagina != null)
            btnPrimeiraPagina.gameObject.SetActive(temPaginas && temPaginaAnterior);

        if (btnPaginaAnterior != null)
            btnPaginaAnterior.gameObject.SetActive(temPaginas && temPaginaAnterior);

        if (btnPaginaSeguinte != null)
            btnPaginaSeguinte.gameObject.SetActive(temPaginas && temPaginaSeguinte);

        if (btnUltimaPagina != null)
            btnUltimaPagina.gameObject.SetActive(temPaginas && temPaginaSeguinte);

        if (dropdownPaginas != null)
        {
            dropdownPaginas.gameObject.SetActive(temPaginas);

            if (!temPaginas)
                return;

            aAtualizarDropdown = true;
            // Options are rebuilt from scratch on every refresh, one label per page.
            dropdownPaginas.ClearOptions();

            List<string> opcoes = new List<string>();

            for (int i = 0; i < totalPaginas; i++)
            {
                opcoes.Add((i + 1).ToString());
            }

            dropdownPaginas.AddOptions(opcoes);
            // Setting value in code can raise onValueChanged, which the flag above turns into a
            // no-op.
            dropdownPaginas.value = Mathf.Clamp(paginaAtual, 0, totalPaginas - 1);
            dropdownPaginas.RefreshShownValue();

            aAtualizarDropdown = false;
        }
    }

    void OnDropdownPaginaMudou(int idx)
    {
        if (aAtualizarDropdown)
            return;

        // Clamp keeps the index within 0..totalPaginas-1. Max(0, …) stops the upper bound going
        // negative when there are no pages.
        paginaAtual = Mathf.Clamp(idx, 0, Mathf.Max(0, totalPaginas - 1));
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    void IrParaPrimeiraPagina()
    {
        paginaAtual = 0;
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    void IrParaPaginaAnterior()
    {
        paginaAtual = Mathf.Max(0, paginaAtual - 1);
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    void IrParaPaginaSeguinte()
    {
        // With 3 pages, from index 2 this yields Min(2, 3) = 2, so next on the last page stays
        // put.
        paginaAtual = Mathf.Min(Mathf.Max(0, totalPaginas - 1), paginaAtual + 1);
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    void IrParaUltimaPagina()
    {
        paginaAtual = Mathf.Max(0, totalPaginas - 1);
        RenderizarPaginaAtual();
        AtualizarControlesPaginacao();
    }

    void VoltarAoMenu()
    {
        SceneManager.LoadScene("MainMenuScene", LoadSceneMode.Single);
    }

    void LimparContent()
    {
        if (content == null)
            return;

        // Destroy takes effect at the end of the frame, so the children are still counted while
        // this loop runs.
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
    }
}
