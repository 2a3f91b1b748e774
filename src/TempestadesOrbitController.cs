/*
 * Keeps the object centred on planeta and turns it about the planet's up axis, so its children
 * orbit the planet.
 */
using UnityEngine;

public class TempestadesOrbitController : MonoBehaviour
{
    [Header("Referência")]
    public Transform planeta;

    [Header("Orbitação")]
    [Tooltip("Graus por segundo à volta do eixo Y do planeta.")]
    public float velocidadeOrbitacaoY = 2f;

    /// <summary>
    /// LateUpdate runs after the frame's Update calls, so it uses the planet's latest position for
    /// that frame.
    /// </summary>
    void LateUpdate()
    {
        if (planeta == null) return;

        transform.position = planeta.position;
        transform.Rotate(planeta.up, velocidadeOrbitacaoY * Time.deltaTime, Space.World);
    }
}
