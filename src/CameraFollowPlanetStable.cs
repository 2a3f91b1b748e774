using UnityEngine;

public class CameraFollowPlanetStable : MonoBehaviour
{
    [Header("Referências")]
    public Transform alvo;
    public Transform planetaCentro;

    [Header("Config")]
    public float distancia = 16f;
    public float altura = 7f;

    [Header("Suavização")]
    public float suavPos = 0.12f;
    public float suavRot = 10f;
    public float suavUp = 6f;

    Vector3 upSuavizado = Vector3.up;
    Vector3 velPos;

    void LateUpdate()
    {
        if (alvo == null || planetaCentro == null) return;

        Vector3 centro = planetaCentro.position;

        // UP base radial (mais estável)
        Vector3 upTarget = (alvo.position - centro).normalized;

        // suaviza o UP para não "dar cambalhotas" em impactos
        upSuavizado = Vector3.Slerp(upSuavizado, upTarget, suavUp * Time.deltaTime);

        // vetor "para trás" da câmara, respeitando o plano tangente
        Vector3 forwardProj = Vector3.ProjectOnPlane(alvo.forward, upSuavizado).normalized;
        if (forwardProj.sqrMagnitude < 0.0001f)
            forwardProj = Vector3.ProjectOnPlane(alvo.up, upSuavizado).normalized;

        Vector3 posDesejada =
            alvo.position
            - forwardProj * distancia
            + upSuavizado * altura;

        // movimento suave (menos vibração)
        transform.position = Vector3.SmoothDamp(transform.position, posDesejada, ref velPos, suavPos);

        // rotação suave olhando pra nave, mas com o UP suavizado (menos "flip")
        Quaternion rotDesejada = Quaternion.LookRotation(alvo.position - transform.position, upSuavizado);
        transform.rotation = Quaternion.Slerp(transform.rotation, rotDesejada, suavRot * Time.deltaTime);
    }
}
