/*
 * Turns a sphere collider into a trigger zone that tells the ship's NaveSphereController when it
 * enters and leaves. Only a collider whose GameObject name exactly matches nomeObjetoNave counts.
 * The controller must be on that same GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
public class StormSlowZone : MonoBehaviour
{
    [Header("Deteção")]
    public string nomeObjetoNave = "Nave_Homem";

    /// <summary>
    /// Reset runs in the editor when the component is added. Awake enforces the trigger setting
    /// again at runtime.
    /// </summary>
    private void Reset()
    {
        GetComponent<SphereCollider>().isTrigger = true;
    }

    private void Awake()
    {
        SphereCollider col = GetComponent<SphereCollider>();
        if (col != null)
            col.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other == null) return;
        if (other.gameObject.name != nomeObjetoNave) return;

        NaveSphereController nave = other.GetComponent<NaveSphereController>();
        if (nave != null)
        {
            nave.EntrarZonaTempestade();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == null) return;
        if (other.gameObject.name != nomeObjetoNave) return;

        NaveSphereController nave = other.GetComponent<NaveSphereController>();
        if (nave != null)
        {
            nave.SairZonaTempestade();
        }
    }
}
