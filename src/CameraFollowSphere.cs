/*
 * Each frame after updates, eases the camera toward an offset given in the target's local axes,
 * then aims it at the target using world up.
 */
using UnityEngine;

public class CameraFollowSphere : MonoBehaviour
{
    public Transform alvo;
    public Vector3 offset = new Vector3(0, 8, -18);
    public float suavizacao = 6f;

    void LateUpdate()
    {
        if (alvo == null) return;

        Vector3 targetPos = alvo.position + alvo.TransformDirection(offset);

        transform.position = Vector3.Lerp(
            transform.position,
            targetPos,
            suavizacao * Time.deltaTime
        );

        transform.LookAt(alvo.position, Vector3.up);
    }
}
