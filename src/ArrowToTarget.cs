using UnityEngine;

public class ArrowToTarget : MonoBehaviour
{
    public Transform nave;
    public Transform alvo;

    void Update()
    {
        if (!nave || !alvo) return;

        Vector3 dir = (alvo.position - nave.position).normalized;

        // rotação para olhar a direção
        Quaternion rot = Quaternion.LookRotation(dir);

        // mantém só o eixo Y (yaw) para ficar estável
        transform.rotation = Quaternion.Euler(0f, rot.eulerAngles.y, 0f);
    }
}
