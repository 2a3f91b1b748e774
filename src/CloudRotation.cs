/*
 * Spins this object around its local up axis at velocidade degrees per second.
 */
using UnityEngine;

public class CloudRotation : MonoBehaviour
{
    public float velocidade = 4f;

    void Update()
    {
        transform.Rotate(Vector3.up * velocidade * Time.deltaTime);
    }
}
