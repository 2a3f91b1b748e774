/*
 * Runs the multiple-choice question popup of a mission. It draws a question for a location from
 * PerguntasCache, reads which of three toggles is on, scores it through the HUD, then either
 * resumes flight or shows an end summary. The end screen asks FinalizarMissaoApi to finalize the
 * mission; if that fails, the result is saved through MissionPersistence and the button becomes a
 * logout. A later call can show that pending result and retry sending it. State is shared through
 * the static MissionState, MissionRun, MissionAnswerLog, MissionSessionRuntime and
 * ResultadosContext classes and through PlayerPrefs. Each phase swaps the button's listener, so a
 * click does whatever the last rewiring method set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Collections;

public class PerguntaPopupController : MonoBehaviour
{
    /// <summary>
    /// Its zoom is reset at the start of every AbrirPergunta call, even when the mission has
    /// already ended.
    /// </summary>
    public PinchZoomUI zoomPergunta;
    public HudTimerAndPoints hud;

    [Header("Popup")]
    public GameObject popup;

    [Header("UI")]
    public TMP_Text txtTitulo;
    public TMP_Text txtPergunta;
    public ToggleGroup toggleGroup;
    public Toggle toggleA;
    public Toggle toggleB;
    public Toggle toggleC;
    public TMP_Text txtA;
    public TMP_Text txtB;
    public TMP_Text txtC;

    [Header("Botão Validar")]
    public Button btnValidar;
    public TMP_Text btnValidarText;

    [Header("Refs")]
    public MonoBehaviour naveController;
    public MouseCapture mouseCapture;
    public UfoSpawnManager spawnManager;
    public UfoProximityTrigger proximityTrigger;

    /// <summary>
    /// Option code of the correct answer, compared as a string against the "1", "2" or "3" built in
    /// Validar. AbrirPergunta sets it to an empty string when no question is found, so no choice
    /// can match.
    /// </summary>
    private string respostaCerta = "1";
    private PerguntaDTO perguntaAtual;
    /// <summary>
    /// Frame number of the last accepted Validar call. A second call in the same frame is dropped.
    /// It starts at -1 so the first call always passes, because Time.frameCount is never negative.
    /// </summary>
    private int lastValidateFrame = -1;

    /// <summary>
    /// True once the popup shows an end-of-mission screen; Validar then forwards to
    /// IrParaResultados instead of scoring.
    /// </summary>
    private bool mostrandoFim = false;
    /// <summary>
    /// Re-entry guard for an in-flight finalize request. Every early exit that gives up resets it,
    /// so the player can click again.
    /// </summary>
    private bool enviandoResultado = false;
    /// <summary>
    /// Stops pause, focus loss and quit, which can fire close together, from starting more than one
    /// cancel coroutine.
    /// </summary>
    private bool cancelamentoEmCurso = false;

    /// <summary>
    /// Wires the button to Validar before any question opens, and makes sure a ToggleGroup is found
    /// and cannot be switched off.
    /// </summary>
    private void Awake()
    {
        Debug.Log("PerguntaPopupController AWAKE");

        if (btnValidar != null)
        {
            Debug.Log("btnValidar encontrado no Awake");
            // Runtime listeners are removed before adding, so wiring again does not make one click
            // call Validar twice.
            btnValidar.onClick.RemoveAllListeners();
            btnValidar.onClick.AddListener(Validar);
        }

        // Fallback lookup: first a scene object named TogglesContainer, then any ToggleGroup under
        // the popup. The true argument also searches inactive children.
        if (toggleGroup == null)
        {
            GameObject tg = GameObject.Find("TogglesContainer");
            if (tg != null)
            {
                toggleGroup = tg.GetComponent<ToggleGroup>();
            }

            if (toggleGroup == null && popup != null)
            {
                toggleGroup = popup.GetComponentInChildren<ToggleGroup>(true);
            }
        }

        if (toggleGroup != null)
        {
            // With switch-off disallowed, clicking the toggle that is already on does not turn it
            // off, so a chosen answer stays chosen.
            toggleGroup.allowSwitchOff = false;
        }
    }

    /// <summary>
    /// Runs after Awake. It fills any references left unset in the inspector with the first
    /// matching object in the scene; the prize values read from PlayerPrefs are only logged.
    /// </summary>
    private void Start()
    {
        Debug.Log("PerguntaPopupController -> Premio atual ID: " + PlayerPrefs.GetInt("premio_atual_id", 0));
        Debug.Log("PerguntaPopupController -> Premio atual Nome: " + PlayerPrefs.GetString("premio_atual_nome", ""));
        Debug.Log("PerguntaPopupController -> Premio atual Custo: " + PlayerPrefs.GetInt("premio_atual_custo_tokens", 0));

        if (hud == null)
        {
            hud = Object.FindFirstObjectByType<HudTimerAndPoints>();
        }

        if (spawnManager == null)
        {
            spawnManager = Object.FindFirstObjectByType<UfoSpawnManager>();
        }

        if (proximityTrigger == null)
        {
            proximityTrigger = Object.FindFirstObjectByType<UfoProximityTrigger>();
        }
    }

    void Update()
    {
        if (popup == null || !popup.activeInHierarchy)
        {
            return;
        }

        if (!MissionState.PerguntaAberta)
        {
            return;
        }
    }

    /// <summary>
    /// Gives the button UI focus so a submit input activates it. It does nothing when there is no
    /// EventSystem or no button.
    /// </summary>
    private void FocarBotaoValidar()
    {
        if (EventSystem.current == null)
        {
            return;
        }

        if (btnValidar == null)
        {
            return;
        }

        EventSystem.current.SetSelectedGameObject(btnValidar.gameObject);
    }

    /// <summary>
    /// Turns a toggle on and focuses it only when it exists, is active in the hierarchy and is
    /// interactable; otherwise it returns without changing anything.
    /// </summary>
    private void SelecionarToggle(Toggle t)
    {
        if (t == null)
        {
            return;
        }

        if (!t.gameObject.activeInHierarchy)
        {
            return;
        }

        if (!t.interactable)
        {
            return;
        }

        t.isOn = true;

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(t.gameObject);
        }
    }

    /// <summary>
    /// Clears the answer: the group is emptied while switch-off is briefly allowed, each toggle is
    /// also forced off on its own, and the UI selection is dropped so no option keeps focus.
    /// </summary>
    private void LimparSelecaoToggles()
    {
        if (toggleGroup != null)
        {
            toggleGroup.allowSwitchOff = true;
            toggleGroup.SetAllTogglesOff(true);
            toggleGroup.allowSwitchOff = false;
        }

        if (toggleA != null)
        {
            toggleA.isOn = false;
        }

        if (toggleB != null)
        {
            toggleB.isOn = false;
        }

        if (toggleC != null)
        {
            toggleC.isOn = false;
        }

        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Formats seconds as mm:ss.cc, or hh:mm:ss.cc once hours are above zero. For example, 3725.456
    /// gives 1 h, 125.456/60 → 2 min, 5 s and a fraction of .456 → 45, so "01:02:05.45". 75.5 gives
    /// "01:15.50", and negative input is clamped to "00:00.00".
    /// </summary>
    private string FormatarTempoBonito(float totalSegundos)
    {
        if (totalSegundos < 0f)
        {
            totalSegundos = 0f;
        }

        int horas = Mathf.FloorToInt(totalSegundos / 3600f);
        int minutos = Mathf.FloorToInt((totalSegundos % 3600f) / 60f);
        int segundos = Mathf.FloorToInt(totalSegundos % 60f);

        float frac = totalSegundos - Mathf.Floor(totalSegundos);
        int centesimos = Mathf.FloorToInt(frac * 100f);

        // Keeps the hundredths inside 0..99 even if float error pushes frac*100 past the edges.
        if (centesimos < 0)
        {
            centesimos = 0;
        }

        if (centesimos > 99)
        {
            centesimos = 99;
        }

        if (horas > 0)
        {
            return string.Format("{0:00}:{1:00}:{2:00}.{3:00}", horas, minutos, segundos, centesimos);
        }

        return string.Format("{0:00}:{1:00}.{2:00}", minutos, segundos, centesimos);
    }

    /// <summary>
    /// Prepares the popup for the next question. It resets the per-question fields, re-shows and
    /// re-enables the toggles that end screens hide, and points the button back at Validar, which
    /// undoes any end-screen listener. Nothing is opened once MissionState.MissaoTerminada is set.
    /// </summary>
    public void AbrirPergunta(string localizacao)
    {
        if (zoomPergunta != null)
        {
            zoomPergunta.ResetZoom();
        }

        if (MissionState.MissaoTerminada)
        {
            return;
        }

        mostrandoFim = false;
        perguntaAtual = null;
        lastValidateFrame = -1;

        if (popup != null)
            popup.SetActive(true);

        MissionState.PerguntaAberta = true;

        SetTogglesAtivos(true);
        SetTogglesInteractable(true);

        if (btnValidar != null)
        {
            btnValidar.onClick.RemoveAllListeners();
            btnValidar.onClick.AddListener(Validar);
        }

        if (btnValidarText != null)
        {
            btnValidarText.text = "Validar resposta";
        }

        if (txtTitulo != null)
        {
            // The title uses the MissionRun counters as they stand; Validar advances the counter
            // only after an answer that is not on the last question.
            txtTitulo.text = "Pergunta " + MissionRun.PerguntaAtual + " de " + MissionRun.TotalPerguntas;
        }

        // A null result means the cache had no unused question for this location; the placeholders
        // below are shown and any answer will then score as wrong.
        perguntaAtual = PerguntasCache.SorteiaNaoRepetida(localizacao);

        if (perguntaAtual == null)
        {
            respostaCerta = "";

            if (txtPergunta != null)
                txtPergunta.text = "Sem perguntas para: " + localizacao;

            if (txtA != null)
                txtA.text = "A - ...";
            if (txtB != null)
                txtB.text = "B - ...";
            if (txtC != null)
                txtC.text = "C - ...";
        }
        else
        {
            respostaCerta = perguntaAtual.resposta_certa;

            if (txtPergunta != null)
                txtPergunta.text = perguntaAtual.pergunta;

            if (txtA != null)
                txtA.text = "A - " + perguntaAtual.hipotese1;

            if (txtB != null)
                txtB.text = "B - " + perguntaAtual.hipotese2;

            if (txtC != null)
                txtC.text = "C - " + perguntaAtual.hipotese3;
        }

        // Cleared now and again one frame later through LimparNoProximoFrame, so a toggle turned
        // on later in this same frame is also reset before the player sees it.
        LimparSelecaoToggles();
        StartCoroutine(LimparNoProximoFrame());
    }

    private IEnumerator LimparNoProximoFrame()
    {
        yield return null;
        LimparSelecaoToggles();
    }

    /// <summary>
    /// Retries sending a saved result. The steps are: the guard; a deadline check that turns the
    /// button into a "Voltar" that discards the result; an offline check; restoring the answer log;
    /// the API call; then, on success, setting the results context and clearing every mission
    /// store.
    /// </summary>
    private IEnumerator TentarEnviarResultadoPendente(MissionPendingData data)
    {
        if (data == null)
        {
            yield break;
        }

        if (enviandoResultado)
        {
            yield break;
        }

        enviandoResultado = true;

        System.DateTime dataTermino;
        // If dataTerminoRaw does not parse, terminoOk is false and the expiry branch is skipped,
        // so the send is attempted. The comparison uses local time, DateTime.Now.
        bool terminoOk = System.DateTime.TryParse(data.dataTerminoRaw, out dataTermino);

        if (terminoOk && System.DateTime.Now >= dataTermino)
        {
            if (txtTitulo != null)
            {
                txtTitulo.text = "Missão Terminada";
            }

            if (txtPergunta != null)
            {
                txtPergunta.text = "O prazo de validade desta missão esgotou e não será contabilizado o seu resultado.";
            }

            if (btnValidarText != null)
            {
                btnValidarText.text = "Voltar";
            }

            if (btnValidar != null)
            {
                btnValidar.onClick.RemoveAllListeners();
                // After expiry the saved result is discarded with MissionPersistence.Clear, not
                // sent, before the results scene loads.
                btnValidar.onClick.AddListener(() =>
                {
                    MissionPersistence.Clear();
                    SceneManager.LoadScene("ResultadosScene2");
                });
            }

            enviandoResultado = false;
            yield break;
        }

        // Offline leaves the persisted data and the button's retry listener as they were, so the
        // player can click again later.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (txtPergunta != null)
            {
                txtPergunta.text = "Continua sem ligação à internet. O resultado mantém-se pendente.";
            }

            enviandoResultado = false;
            yield break;
        }

        // Copies the saved answers back into MissionAnswerLog's first eight slots. Both arrays
        // must hold at least eight entries, or this loop throws.
        for (int i = 0; i < 8; i++)
        {
            MissionAnswerLog.PerguntaIds[i] = data.perguntaIds[i];
            MissionAnswerLog.RespostasDadas[i] = data.respostasDadas[i];
        }

        if (FinalizarMissaoApi.Instance == null)
        {
            enviandoResultado = false;
            yield break;
        }

        bool terminou = false;
        bool okFinal = false;
        FinalizarMissaoApi.FinalizarMissaoResponse respFinal = null;
        string msgFinal = "";

        // Waiting on StartCoroutine lets the nested request finish first; the callback fills the
        // locals, and terminou then shows whether it ran at all.
        yield return StartCoroutine(
            FinalizarMissaoApi.Instance.FinalizarMissao(
                data.idUsuario,
                data.idPremio,
                data.tokenSessao,
                data.respostasCertas,
                data.pontosAtuais,
                data.tempoDecorrido,
                (ok, resp, msg) =>
                {
                    terminou = true;
                    okFinal = ok;
                    respFinal = resp;
                    msgFinal = msg;
                }
            )
        );

        // Any failure keeps the pending data, because MissionPersistence.Clear only runs on
        // success, and the current listener still points at this retry.
        if (!terminou || !okFinal || respFinal == null || respFinal.ok == false)
        {
            if (txtPergunta != null)
            {
                txtPergunta.text = "Não foi possível enviar o resultado. Será tentado novamente mais tarde.";
            }

            enviandoResultado = false;
            yield break;
        }

        // Marked as final here, unlike IrParaResultados, which works out whether the result is
        // provisional from the deadline.
        ResultadosContext.SelectedPremioId = data.idPremio;
        ResultadosContext.HighlightUserId = data.idUsuario;
        ResultadosContext.IsProvisorio = false;

        PlayerPrefs.SetInt("resultado_selected_premio_id", data.idPremio);
        PlayerPrefs.SetInt("resultado_highlight_user_id", data.idUsuario);
        PlayerPrefs.SetInt("resultado_is_provisorio", 0);
        PlayerPrefs.Save();

        MissionPersistence.Clear();
        MissionSessionRuntime.Clear();
        MissionAnswerLog.Reset();
        SceneManager.LoadScene("ResultadosScene2");
    }

    /// <summary>
    /// Handles the button during questions. The guards run in this order: in-flight send,
    /// same-frame repeat, end screen, no selection. Then the answer is logged and scored, and the
    /// mission either ends or resumes.
    /// </summary>
    public void Validar()
    {
        Debug.Log("VALIDAR CHAMADO");
        Debug.Log("mostrandoFim = " + mostrandoFim);
        Debug.Log("enviandoResultado = " + enviandoResultado);

        if (enviandoResultado)
        {
            return;
        }

        // For example, two calls during frame 120: the first stores 120 and continues, the second
        // sees 120 and returns.
        int frameAtual = Time.frameCount;
        if (frameAtual == lastValidateFrame)
        {
            return;
        }
        lastValidateFrame = frameAtual;

        if (mostrandoFim)
        {
            Debug.Log("CLIQUE NO BOTÃO FINAL - Encaminhando para resultados.");
            IrParaResultados();
            return;
        }

        string opcao = "0";

        // The options are checked A, then B, then C, so if several were on the first one found
        // wins.
        if (toggleA != null && toggleA.isOn)
        {
            opcao = "1";
        }
        else if (toggleB != null && toggleB.isOn)
        {
            opcao = "2";
        }
        else if (toggleC != null && toggleC.isOn)
        {
            opcao = "3";
        }

        if (opcao == "0")
        {
            Debug.LogWarning("Validação ignorada: O jogador não selecionou nenhuma resposta (A, B ou C).");
            return;
        }

        // The current MissionRun index is used as-is as the answer-log slot, and is written before
        // ProximaPergunta advances it.
        int perguntaIndex = MissionRun.PerguntaAtual;

        if (perguntaAtual != null)
        {
            MissionAnswerLog.SetPergunta(perguntaIndex, perguntaAtual.id_pergunta);
            MissionAnswerLog.SetResposta(perguntaIndex, opcao);
        }
        else
        {
            // With no question loaded, the slot gets -1 as its question id but still records the
            // option chosen.
            MissionAnswerLog.SetPergunta(perguntaIndex, -1);
            MissionAnswerLog.SetResposta(perguntaIndex, opcao);
        }

        // When respostaCerta is empty (no question found), every choice falls into the wrong
        // branch and points are taken away.
        if (opcao == respostaCerta)
        {
            MissionRun.Acertou();

            if (hud != null)
            {
                hud.AdicionarPontosRespostaCerta();
            }

            Debug.Log("Resposta CORRETA! Pontos adicionados.");
        }
        else
        {
            if (hud != null)
            {
                hud.SubtrairPontosRespostaErrada();
            }

            Debug.Log("Resposta ERRADA! Pontos subtraídos.");
        }

        // Checked after scoring, so a mission that the HUD has ended returns here without
        // advancing the question, closing the popup or respawning.
        if (MissionState.MissaoTerminada || (hud != null && hud.MissaoTerminou()))
        {
            Debug.Log("Missão terminada durante Validar(). A interromper continuação normal.");
            return;
        }

        // Checked before ProximaPergunta, so the last answer is scored and then the summary
        // replaces the flow instead of advancing past the end.
        if (MissionRun.EstaNaUltimaPergunta())
        {
            MostrarResumoFinal(
                "Obrigado por esclarecer-me tão atempadamente. \nVemo-nos em breve?!",
                "Missão Concluída"
            );
            return;
        }

        MissionRun.ProximaPergunta();

        if (popup != null)
            popup.SetActive(false);

        MissionState.PerguntaAberta = false;

        if (naveController != null)
            naveController.enabled = true;

        if (mouseCapture != null)
            mouseCapture.CapturarMouse();

        // Respawning the UFO and resetting the proximity trigger lets the next encounter open the
        // popup again.
        if (spawnManager != null)
        {
            spawnManager.RespawnUfo();
        }

        if (proximityTrigger != null)
        {
            proximityTrigger.ResetTrigger();
        }

        // Cleared so nothing from the answered question is carried into the next AbrirPergunta.
        perguntaAtual = null;
    }

    /// <summary>
    /// Ends the mission when its official deadline has passed. It freezes play, stops the HUD
    /// timer, frees the mouse, and shows an expiry message with a "Voltar" button that leaves
    /// without calling the finalize API.
    /// </summary>
    public void InterromperMissaoPorFimDeTempoOficial()
    {
        Debug.Log("[PerguntaPopupController] InterromperMissaoPorFimDeTempoOficial()");

        MissionState.MissaoTerminada = true;
        MissionState.MissaoAtiva = false;
        // Kept true while the popup stays open for the end message, the same way as the other end
        // screens.
        MissionState.PerguntaAberta = true;

        perguntaAtual = null;
        // Validar would forward to IrParaResultados, but the button's only runtime listener below
        // becomes VoltarSemRegistarResultado.
        mostrandoFim = true;
        enviandoResultado = false;

        if (naveController != null)
        {
            naveController.enabled = false;
        }

        if (hud != null)
        {
            hud.PararTempoMissao();
        }

        if (proximityTrigger != null)
        {
            proximityTrigger.enabled = false;
        }

        if (mouseCapture != null)
        {
            mouseCapture.LibertarMouse();
        }

        if (spawnManager != null)
        {
            spawnManager.enabled = false;
        }

        if (popup != null)
        {
            popup.SetActive(true);
        }

        if (txtTitulo != null)
        {
            txtTitulo.text = "Missão Terminada";
        }

        if (txtPergunta != null)
        {
            txtPergunta.text = "O prazo de validade desta missão esgotou e não será contabilizado o seu resultado.";
        }

        SetTogglesAtivos(false);

        if (txtA != null)
            txtA.text = "";
        if (txtB != null)
            txtB.text = "";
        if (txtC != null)
            txtC.text = "";

        if (btnValidar != null)
        {
            btnValidar.onClick.RemoveAllListeners();
            btnValidar.onClick.AddListener(() =>
            {
                VoltarSemRegistarResultado();
            });
        }

        if (btnValidarText != null)
        {
            btnValidarText.text = "Voltar";
        }

        FocarBotaoValidar();
    }

    /// <summary>
    /// Opens the results scene with no result sent. The ids come from PlayerPrefs, falling back to
    /// MissionSessionRuntime. Session and answer log are cleared, but MissionPersistence is left
    /// untouched.
    /// </summary>
    private void VoltarSemRegistarResultado()
    {
        int idUsuario = PlayerPrefs.GetInt("id_usuario", MissionSessionRuntime.IdUsuario);
        int idPremio = PlayerPrefs.GetInt("premio_atual_id", MissionSessionRuntime.IdPremio);

        ResultadosContext.SelectedPremioId = idPremio;
        ResultadosContext.HighlightUserId = idUsuario;
        ResultadosContext.IsProvisorio = false;

        PlayerPrefs.SetInt("resultado_selected_premio_id", idPremio);
        PlayerPrefs.SetInt("resultado_highlight_user_id", idUsuario);
        PlayerPrefs.SetInt("resultado_is_provisorio", 0);
        PlayerPrefs.Save();

        MissionSessionRuntime.Clear();
        MissionAnswerLog.Reset();
        SceneManager.LoadScene("ResultadosScene2");
    }

    /// <summary>
    /// Shared end screen for the last question and for ForcarFimPorPontosZero. It marks the mission
    /// finished, disables play, fills the three option labels with totals, and wires the button to
    /// IrParaResultados.
    /// </summary>
    private void MostrarResumoFinal(string mensagem, string titulo)
    {
        Debug.Log("MOSTRAR RESUMO FINAL");

        MissionState.MissaoTerminada = true;
        MissionState.MissaoAtiva = false;
        MissionState.PerguntaAberta = true;

        if (naveController != null)
            naveController.enabled = false;

        // Runs before the totals are read below, so the summary shows the points and time after
        // the HUD has fixed them.
        if (hud != null)
            hud.TerminarMissaoFixarResultado();

        if (proximityTrigger != null)
            proximityTrigger.enabled = false;

        if (mouseCapture != null)
            mouseCapture.LibertarMouse();

        if (spawnManager != null)
            spawnManager.enabled = false;

        mostrandoFim = true;

        if (txtTitulo != null)
            txtTitulo.text = titulo;

        if (txtPergunta != null)
            txtPergunta.text = mensagem;

        SetTogglesAtivos(false);

        int certas = MissionRun.RespostasCertas;
        // Wrong answers are worked out by MissionAnswerLog from the number of correct ones.
        int erradas = MissionAnswerLog.GetErradas(certas);
        int pontosFinais = (hud != null) ? hud.GetPontosFinais() : 0;
        float tempoTotalSeg = (hud != null) ? hud.GetTempoTotalFloat() : 0f;

        if (txtA != null)
            txtA.text = "Respostas: " + certas + " certas e " + erradas + " erradas";

        if (txtB != null)
            txtB.text = "Nº total de pontos: " + pontosFinais;

        if (txtC != null)
            txtC.text = "Tempo total da missão: " + FormatarTempoBonito(tempoTotalSeg);

        if (btnValidar != null)
        {
            btnValidar.onClick.RemoveAllListeners();
            btnValidar.onClick.AddListener(IrParaResultados);
        }

        if (btnValidarText != null)
            btnValidarText.text = "Voltar à Base";

        if (popup != null)
            popup.SetActive(true);

        FocarBotaoValidar();
    }

    /// <summary>
    /// Shows a result saved earlier that has not been sent yet. Null data is ignored. The listener
    /// captures this data, so each click starts a send attempt; clicks during an attempt are
    /// dropped by enviandoResultado.
    /// </summary>
    public void MostrarResultadoPendenteParaEnvio(MissionPendingData data)
    {
        if (data == null)
        {
            return;
        }

        MissionState.MissaoTerminada = true;
        MissionState.MissaoAtiva = false;
        MissionState.PerguntaAberta = true;

        mostrandoFim = true;
        enviandoResultado = false;

        if (popup != null)
        {
            popup.SetActive(true);
        }

        if (txtTitulo != null)
        {
            txtTitulo.text = "Resultado Pendente";
        }

        if (txtPergunta != null)
        {
            txtPergunta.text = "Existe um resultado pendente de envio. Clique em validar para tentar registá-lo.";
        }

        SetTogglesAtivos(false);

        if (txtA != null)
        {
            txtA.text = "Respostas certas: " + data.respostasCertas;
        }

        if (txtB != null)
        {
            txtB.text = "Pontos: " + data.pontosAtuais;
        }

        if (txtC != null)
        {
            txtC.text = "Tempo total: " + FormatarTempoBonito(data.tempoDecorrido);
        }

        if (btnValidarText != null)
        {
            btnValidarText.text = "Validar";
        }

        if (btnValidar != null)
        {
            btnValidar.onClick.RemoveAllListeners();
            btnValidar.onClick.AddListener(() =>
            {
                StartCoroutine(TentarEnviarResultadoPendente(data));
            });
        }

        FocarBotaoValidar();
    }

    /// <summary>
    /// Does nothing once the mission has ended, so it cannot overwrite a summary or expiry screen
    /// that is already showing.
    /// </summary>
    public void ForcarFimPorPontosZero()
    {
        if (MissionState.MissaoTerminada)
        {
            return;
        }

        MostrarResumoFinal(
            "Obrigado pela sua dedicação, mas tenho de ir, até breve!",
            "Missão Incompleta"
        );
    }

    /// <summary>
    /// Stores the finished mission for a later retry. It loads the existing persisted record, marks
    /// it as having a pending result and no active mission, fills it from the session, HUD and
    /// answer log, and saves it.
    /// </summary>
    private void GuardarResultadoPendente()
    {
        MissionPendingData data = MissionPersistence.Load();

        data.existeMissaoAtiva = false;
        data.existeResultadoPendente = true;

        data.idUsuario = MissionSessionRuntime.IdUsuario;
        data.idPremio = MissionSessionRuntime.IdPremio;
        data.tokenSessao = MissionSessionRuntime.TokenSessao;

        // Empty when the key is missing; TentarEnviarResultadoPendente then fails to parse it and
        // skips the expiry check.
        data.dataTerminoRaw = PlayerPrefs.GetString("premio_atual_data_termino", "");

        data.tempoDecorrido = (hud != null) ? hud.GetTempoTotalFloat() : 0f;
        data.pontosAtuais = (hud != null) ? hud.GetPontosFinais() : 0;
        data.respostasCertas = MissionRun.RespostasCertas;
        // The "o" format writes a round-trip ISO 8601 UTC timestamp.
        data.ultimoTimestampUtc = System.DateTime.UtcNow.ToString("o");

        for (int i = 0; i < 8; i++)
        {
            data.perguntaIds[i] = MissionAnswerLog.PerguntaIds[i];
            data.respostasDadas[i] = MissionAnswerLog.RespostasDadas[i];
        }

        MissionPersistence.Save(data);
    }

    /// <summary>
    /// Sends the final result. The ids are read from PlayerPrefs with session fallbacks, checked,
    /// then passed to FinalizarMissaoApi. The callback either saves the result as pending and turns
    /// the button into a logout, or records the results context and loads the results scene.
    /// </summary>
    private void IrParaResultados()
    {
        Debug.Log("IrParaResultados FOI CHAMADO");

        if (enviandoResultado)
        {
            return;
        }

        enviandoResultado = true;

        int idUsuario = PlayerPrefs.GetInt("id_usuario", MissionSessionRuntime.IdUsuario);
        int idPremio = PlayerPrefs.GetInt("premio_atual_id", MissionSessionRuntime.IdPremio);
        string tokenSessao = MissionSessionRuntime.TokenSessao;

        int respostasCertas = MissionRun.RespostasCertas;
        int pontosFinais = (hud != null) ? hud.GetPontosFinais() : 0;
        float tempoTotal = (hud != null) ? hud.GetTempoTotalFloat() : 0f;

        Debug.Log("IrParaResultados -> idUsuario: " + idUsuario);
        Debug.Log("IrParaResultados -> idPremio: " + idPremio);
        Debug.Log("IrParaResultados -> certas: " + respostasCertas);
        Debug.Log("IrParaResultados -> pontos: " + pontosFinais);
        Debug.Log("IrParaResultados -> tempo: " + tempoTotal);
        Debug.Log("IrParaResultados -> tokenSessao: [REDACTED]");

        for (int i = 0; i < 8; i++)
        {
            Debug.Log(
                "Log Pergunta " + (i + 1) +
                " -> id_pergunta=" + MissionAnswerLog.PerguntaIds[i] +
                " | resposta_dada=" + MissionAnswerLog.RespostasDadas[i]
            );
        }

        // An invalid session resets the guard and returns; the button still points here, so the
        // player can try again.
        if (idUsuario <= 0 || idPremio <= 0 || string.IsNullOrWhiteSpace(tokenSessao))
        {
            Debug.LogError("Sessão de missão inválida. Não foi possível finalizar com segurança.");
            enviandoResultado = false;
            return;
        }

        if (FinalizarMissaoApi.Instance == null)
        {
            Debug.LogError("FinalizarMissaoApi.Instance não encontrado.");
            enviandoResultado = false;
            return;
        }

        // Not awaited: enviandoResultado stays true until the callback resets it on failure, or
        // the scene changes on success.
        StartCoroutine(
            FinalizarMissaoApi.Instance.FinalizarMissao(
                idUsuario,
                idPremio,
                tokenSessao,
                respostasCertas,
                pontosFinais,
                tempoTotal,
                (ok, resp, msg) =>
                {
                    Debug.Log("FINALIZAR MISSAO -> " + ok + " | " + msg);

                    if (!ok || resp == null || resp.ok == false)
                    {
                        Debug.LogError("Falha ao finalizar missão: " + msg);

                        // The result is saved before the UI changes, so it survives even if the
                        // player closes the app from this screen.
                        GuardarResultadoPendente();

                        if (txtTitulo != null)
                        {
                            txtTitulo.text = "Resultado Pendente";
                        }

                        if (txtPergunta != null)
                        {
                            txtPergunta.text = "Sem ligação à internet. O resultado ficou pendente de envio.";
                        }

                        if (btnValidarText != null)
                        {
                            btnValidarText.text = "Voltar";
                        }

                        if (btnValidar != null)
                        {
                            btnValidar.onClick.RemoveAllListeners();
                            btnValidar.onClick.AddListener(() =>
                            {
                                StartCoroutine(FazerLogoutParaLogin());
                            });
                        }

                        enviandoResultado = false;
                        return;
                    }

                    bool isProvisorio = false;
                    string dataTermino = PlayerPrefs.GetString("premio_atual_data_termino", "");

                    System.DateTime dtTermino;
                    // The result is provisional while the deadline is still ahead. For example, a
                    // deadline tomorrow gives 1 and one yesterday gives 0; an empty or unparsable
                    // value leaves it false.
                    if (!string.IsNullOrWhiteSpace(dataTermino) && System.DateTime.TryParse(dataTermino, out dtTermino))
                    {
                        isProvisorio = System.DateTime.Now < dtTermino;
                    }

                    ResultadosContext.SelectedPremioId = idPremio;
                    ResultadosContext.IsProvisorio = isProvisorio;
                    ResultadosContext.HighlightUserId = idUsuario;

                    PlayerPrefs.SetInt("resultado_selected_premio_id", idPremio);
                    PlayerPrefs.SetInt("resultado_highlight_user_id", idUsuario);
                    PlayerPrefs.SetInt("resultado_is_provisorio", isProvisorio ? 1 : 0);
                    PlayerPrefs.Save();

                    MissionSessionRuntime.Clear();
                    MissionAnswerLog.Reset();

                    IrParaSceneResultados();
                }
            )
        );
    }

    private void IrParaSceneResultados()
    {
        Debug.Log("IrParaSceneResultados FOI CHAMADO");
        SceneManager.LoadScene("ResultadosScene2");
    }

    /// <summary>
    /// Logs out and returns to the login scene. The server is called only when the device is
    /// reachable and an auth_token exists; its outcome is only logged. Local cleanup and the scene
    /// change always run after it.
    /// </summary>
    private IEnumerator FazerLogoutParaLogin()
    {
        bool isOnline = Application.internetReachability != NetworkReachability.NotReachable;
        string authToken = PlayerPrefs.GetString("auth_token", "");

        if (isOnline && string.IsNullOrWhiteSpace(authToken) == false)
        {
            LogoutApiService logoutService = LogoutApiService.GetOrCreateInstance();

            bool terminou = false;
            bool okFinal = false;
            string msgFinal = "";

            yield return StartCoroutine(
                logoutService.Logout((ok, msg) =>
                {
                    terminou = true;
                    okFinal = ok;
                    msgFinal = msg;
                })
            );

            if (!terminou)
            {
                Debug.LogWarning("[PerguntaPopupController] Logout não terminou corretamente.");
            }
            else if (!okFinal)
            {
                Debug.LogWarning("[PerguntaPopupController] Logout servidor falhou: " + msgFinal);
            }
            else
            {
                Debug.Log("[PerguntaPopupController] Logout servidor OK: " + msgFinal);
            }
        }
        else
        {
            Debug.LogWarning("[PerguntaPopupController] Sem internet ou sem auth_token. Logout servidor não foi possível; será feito logout local.");
        }

        MissionSessionRuntime.Clear();
        MissionAnswerLog.Reset();

        LimparSessaoLocalParaLogin();

        SceneManager.LoadScene("LoginScene");
    }

    /// <summary>
    /// Keeps the saved email and password only when rememberMe is exactly 1; any other value is
    /// normalized to 0 and the saved credentials are deleted. Both spellings of the profile keys
    /// are removed.
    /// </summary>
    private void LimparSessaoLocalParaLogin()
    {
        if (PlayerPrefs.GetInt("rememberMe", 0) == 1)
        {
            PlayerPrefs.SetInt("rememberMe", 1);
        }
        else
        {
            PlayerPrefs.SetInt("rememberMe", 0);
            PlayerPrefs.DeleteKey("saved_email");
            PlayerPrefs.DeleteKey("saved_password");
        }

        PlayerPrefs.DeleteKey("id_usuario");

        PlayerPrefs.DeleteKey("Nome");
        PlayerPrefs.DeleteKey("Nickname");
        PlayerPrefs.DeleteKey("nickname");
        PlayerPrefs.DeleteKey("Email");
        PlayerPrefs.DeleteKey("email");
        PlayerPrefs.DeleteKey("numero_tokens");
        PlayerPrefs.DeleteKey("tokens");

        PlayerPrefs.DeleteKey("sessao_ativa");
        PlayerPrefs.DeleteKey("auth_token");
        PlayerPrefs.DeleteKey("sessao_expira_em");

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Shows or hides the three options; end screens hide them and AbrirPergunta shows them again.
    /// </summary>
    private void SetTogglesAtivos(bool ativo)
    {
        if (toggleA != null)
        {
            toggleA.gameObject.SetActive(ativo);
        }

        if (toggleB != null)
        {
            toggleB.gameObject.SetActive(ativo);
        }

        if (toggleC != null)
        {
            toggleC.gameObject.SetActive(ativo);
        }
    }

    private void SetTogglesInteractable(bool interativo)
    {
        if (toggleA != null)
        {
            toggleA.interactable = interativo;
        }

        if (toggleB != null)
        {
            toggleB.interactable = interativo;
        }

        if (toggleC != null)
        {
            toggleC.interactable = interativo;
        }
    }

    /// <summary>
    /// Pause, loss of focus and quit all pass through TentarCancelarSessaoAbandonada, whose guards
    /// keep this to at most one cancel at a time.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            TentarCancelarSessaoAbandonada("Missão abandonada ao colocar a app em background.");
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            TentarCancelarSessaoAbandonada("Missão abandonada ao perder foco da app.");
        }
    }

    private void OnApplicationQuit()
    {
        TentarCancelarSessaoAbandonada("Missão abandonada ao fechar a app.");
    }

    /// <summary>
    /// Starts a server cancel only when none is running, MissionState.MissaoAtiva is true, and the
    /// session runtime reports an active session after loading.
    /// </summary>
    private void TentarCancelarSessaoAbandonada(string motivo)
    {
        if (cancelamentoEmCurso)
        {
            return;
        }

        if (MissionState.MissaoAtiva == false)
        {
            return;
        }

        MissionSessionRuntime.EnsureLoaded();

        if (!MissionSessionRuntime.HasActiveSession())
        {
            return;
        }

        StartCoroutine(CancelarSessaoCoroutine(motivo));
    }

    /// <summary>
    /// Sets the flag at once so overlapping triggers are ignored. On success it clears the session
    /// and log and marks the mission ended. On failure it only logs, leaving the session as it was;
    /// the flag is reset on every path.
    /// </summary>
    private IEnumerator CancelarSessaoCoroutine(string motivo)
    {
        cancelamentoEmCurso = true;

        string token = MissionSessionRuntime.TokenSessao;
        if (string.IsNullOrWhiteSpace(token))
        {
            cancelamentoEmCurso = false;
            yield break;
        }

        bool terminou = false;
        bool okFinal = false;
        string msgFinal = "";

        yield return StartCoroutine(
            CancelarMissaoApi.GetOrCreateInstance().CancelarMissao(
                token,
                motivo,
                (ok, resp, msg) =>
                {
                    terminou = true;
                    okFinal = ok;
                    msgFinal = msg;
                }
            )
        );

        if (terminou && okFinal)
        {
            Debug.Log("[PerguntaPopupController] Sessão cancelada com sucesso: " + msgFinal);
            MissionSessionRuntime.Clear();
            MissionAnswerLog.Reset();
            MissionState.MissaoAtiva = false;
            MissionState.MissaoTerminada = true;
        }
        else
        {
            Debug.LogWarning("[PerguntaPopupController] Falha ao cancelar sessão abandonada: " + msgFinal);
        }

        cancelamentoEmCurso = false;
    }
}
