using UnityEngine;

/// <summary>
/// Fires once per approach. After opening a question it stays inert until ResetTrigger is called.
/// </summary>
public class UfoProximityTrigger : MonoBehaviour
{
    public Transform nave;
    public Transform ufo;

    [Header("Refs")]
    public MonoBehaviour naveController; // arrasta aqui o script de voo (NaveController ou NaveSphereController)
    public MouseCapture mouseCapture;    // arrasta aqui o teu MouseCapture na nave
    public UfoSpawnManager spawnManager;
    public PerguntaPopupController popupController;

    [Header("Parametros")]
    public float distanciaTrigger = 8f;

    private bool ativado = false;

    void Start()
    {
        if (popupController == null)
            popupController = FindFirstObjectByType<PerguntaPopupController>();

        if (spawnManager == null)
            spawnManager = FindFirstObjectByType<UfoSpawnManager>();
    }

    void Update()
    {
        // Each guard returns early, so distance is only measured while the mission is active, no
        // question is open, and the UFO is visible.
        if (MissionState.MissaoTerminada) return;

        //  proteção 1: se uma pergunta já está aberta, NÃO pode abrir outra
        if (MissionState.PerguntaAberta)
            return;

        // SÓ ativa o trigger se a missão estiver ativa
        if (!MissionState.MissaoAtiva)
            return;

        if (ativado)
            return;

        if (nave == null || ufo == null)
            return;

        if (popupController == null)
            return;

        // Evita ativar quando o UFO ainda está escondido/desativado
        if (!ufo.gameObject.activeInHierarchy)
            return;

        // Centre-to-centre world distance. The trigger includes the exact threshold.
        float d = Vector3.Distance(nave.position, ufo.position);

        if (d <= distanciaTrigger)
        {
            // Set before opening the popup, so later frames cannot open a second question even if
            // PerguntaAberta is not set yet.
            ativado = true;

            // 1) BLOQUEIA o voo
            if (naveController != null)
                naveController.enabled = false;

            // 2) BLOQUEIA o rato de ficar preso para mexer a camara 
            if (mouseCapture != null)
                mouseCapture.LibertarMouse();

            // 3) abre pergunta região correta
            string locAtual = spawnManager != null ? spawnManager.LocalizacaoAtual : "";
            popupController.AbrirPergunta(locAtual);
        }
    }

    public void ResetTrigger()
    {
        ativado = false;
    }
}
