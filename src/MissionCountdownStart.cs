using System.Collections;
using TMPro;
using UnityEngine;

public class MissionCountdownStart : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text txtCountdown;     // texto grande no centro

    public GameObject countdownRoot;  // opcional: root do countdown

    [Header("Visual do Countdown")]
    [Range(0f, 1f)]
    public float alphaNumeros = 0.75f;

    [Range(0f, 1f)]
    public float alphaGo = 1f;

    [Header("Audio")]
    public AudioSource audioSource;
    public AudioClip beepNormal;
    public AudioClip beepFinal;


    [Header("Refs Nave")]
    public Rigidbody naveRb;
    public MonoBehaviour naveController;
    public MouseCapture mouseCapture;

    [Header("Refs Missão (opcional)")]
    public HudTimerAndPoints hud;
    public UfoSpawnManager spawnManager;
    public UfoProximityTrigger proximityTrigger;
    public MonoBehaviour bipProximidade;

    [Header("Seta (CylinderArrow3D)")]
    public ArrowFadeGate arrowGate;

    [Header("Config")]
    public int startFrom = 5;
    public float tempoEntreNumeros = 1f;

    // stop durante countdown
    Vector3 posInicial;
    Quaternion rotInicial;
    bool rbEraKinematic;
    bool rbTinhaGravidade;
    RigidbodyConstraints rbConstraintsAntes;

    void Start()
    {
     MissionState.MissaoAtiva = false;
     MissionState.PerguntaAberta = false;
     MissionState.MissaoTerminada = false;
     
        // 0) bloqueia movimento logo no arranque
        if (naveController != null)
            naveController.enabled = false;

        // 1) garante que não arranca troço durante countdown
        if (proximityTrigger != null) proximityTrigger.enabled = false;
        if (bipProximidade != null) bipProximidade.enabled = false;

        // 2) garante que a seta está escondida antes da missão começar
        if (arrowGate != null)
        arrowGate.Esconder();

        // 3) garante que o UFO começa desligado
        if (spawnManager != null && spawnManager.ufo != null)
        spawnManager.ufo.gameObject.SetActive(false);

        // 4) congela nave
        if (naveRb != null)
        {
            posInicial = naveRb.transform.position;
            rotInicial = naveRb.transform.rotation;

            rbEraKinematic = naveRb.isKinematic;
            rbTinhaGravidade = naveRb.useGravity;
            rbConstraintsAntes = naveRb.constraints;

            CongelarNave();
        }

        // 5) garante que o countdown está visível
        if (countdownRoot != null) countdownRoot.SetActive(true);
        if (txtCountdown != null) txtCountdown.gameObject.SetActive(true);

        // 6) desbloqueia cursor para countdown
        if (mouseCapture != null)
        mouseCapture.LibertarMouse();

        StartCoroutine(CountdownRoutine());
    }

    void CongelarNave()
    {
        if (naveRb == null) return;

        // velocidade a zero
        naveRb.linearVelocity = Vector3.zero;
        naveRb.angularVelocity = Vector3.zero;

        naveRb.isKinematic = true;
        naveRb.useGravity = false;

        // extra seguro: congela a rotação
        naveRb.constraints = RigidbodyConstraints.FreezeRotation;
    }

    void LibertarNave()
    {
        if (naveRb == null) return;

        // volta ao sítio exato
        naveRb.transform.position = posInicial;
        naveRb.transform.rotation = rotInicial;

        naveRb.isKinematic = rbEraKinematic;
        naveRb.useGravity = rbTinhaGravidade;
        naveRb.constraints = rbConstraintsAntes;

        naveRb.linearVelocity = Vector3.zero;
        naveRb.angularVelocity = Vector3.zero;
    }

    IEnumerator CountdownRoutine()
{
    for (int i = startFrom; i > 0; i--)
    {
        if (txtCountdown != null)
        {
            txtCountdown.text = i.ToString();
            txtCountdown.alpha = alphaNumeros;
        }

        if (audioSource != null && beepNormal != null)
            audioSource.PlayOneShot(beepNormal);

        // Preparar o UFO durante o countdown, mantendo-o desligado
        if (i == 1 && spawnManager != null)
        {
            spawnManager.RespawnUfo();

            if (spawnManager.ufo != null)
                spawnManager.ufo.gameObject.SetActive(false);
        }

        yield return new WaitForSeconds(tempoEntreNumeros);
    }

    // GO
    if (txtCountdown != null)
    {
        txtCountdown.text = "GO";
        txtCountdown.alpha = alphaGo;
    }

    if (audioSource != null && beepFinal != null)
        audioSource.PlayOneShot(beepFinal);

        MissionState.MissaoAtiva = true;
    
        // 1) mostra a seta
    if (arrowGate != null)
        arrowGate.Mostrar();

    // 2) só agora mostra o UFO
    if (spawnManager != null && spawnManager.ufo != null)
        spawnManager.ufo.gameObject.SetActive(true);

    // 3) desfaz o freeze da nave ANTES de reativar o controller
    LibertarNave();

    // 4) reativa controlo da nave + captura de mouse
    if (naveController != null)
        naveController.enabled = true;

    if (mouseCapture != null)
        mouseCapture.CapturarMouse();

    // 5) só agora começa o tempo visível
    if (hud != null)
        hud.IniciarMissao();

    if (proximityTrigger != null) proximityTrigger.enabled = true;
    if (bipProximidade != null) bipProximidade.enabled = true;

    yield return new WaitForSeconds(tempoEntreNumeros);

    // 6) esconder countdown no fim
    if (countdownRoot != null) countdownRoot.SetActive(false);
    if (txtCountdown != null) txtCountdown.gameObject.SetActive(false);
    if (proximityTrigger != null) proximityTrigger.enabled = true;
    if (bipProximidade != null) bipProximidade.enabled = true;
}
}
