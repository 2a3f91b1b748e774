using UnityEngine;

public class ArrowToUfo3D : MonoBehaviour
{
    [Header("Refs")]
    public Transform planetaCentro;
    public Transform nave;
    public Transform ufo;

    [Header("Renderers a esconder/mostrar")]
    public Renderer[] renderers; // arrasta os renderers da seta (corpo/ponta/trilho)

    void Reset()
    {
        // tenta preencher automaticamente se estiverem como filhos
        renderers = GetComponentsInChildren<Renderer>(true);
    }

    public void SetVisible(bool visible)
    {
        if (renderers == null || renderers.Length == 0)
            renderers = GetComponentsInChildren<Renderer>(true);

        foreach (var r in renderers)
            if (r != null) r.enabled = visible;
    }

    void LateUpdate()
    {
        if (!planetaCentro || !nave || !ufo) return;

        // UP = normal à esfera na posição da nave
        Vector3 up = (nave.position - planetaCentro.position).normalized;

        // Direção para o UFO, projetada no plano tangente à esfera
        Vector3 paraUfo = (ufo.position - nave.position).normalized;
        Vector3 forward = Vector3.ProjectOnPlane(paraUfo, up);

        if (forward.sqrMagnitude < 0.0001f) return;
        forward.Normalize();

        transform.rotation = Quaternion.LookRotation(forward, up);
    }
}
