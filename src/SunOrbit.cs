/*
 * Turns the object about its own X axis at velocidade degrees per second.
 */
using UnityEngine;

public class SunOrbit : MonoBehaviour
{
    public float velocidade = 10f;

    void Update()
    {
        transform.Rotate(Vector3.right * velocidade * Time.deltaTime);
    }
}
