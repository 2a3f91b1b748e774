/*
 * Spins the object about its own Y axis at velocidadeRotacao degrees per second.
 */
using UnityEngine;

public class PlanetRotation : MonoBehaviour
{
    public float velocidadeRotacao = 2f;

    void Update()
    {
        transform.Rotate(Vector3.up * velocidadeRotacao * Time.deltaTime);
    }
}
