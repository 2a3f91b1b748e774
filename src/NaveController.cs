using UnityEngine;

/*
NaveController

Controla a deslocação da nave no jogo.
Responsável:

* Movimento da nave (eixos X e Z)
* Rotação da nave (eixo Y)

A altura no eixo Y é fixa e não recebe input do jogador.
*/

[RequireComponent(typeof(Rigidbody))]
public class NaveController : MonoBehaviour
{
    public float velocidade = 25f;

    public float rotacaoVelocidade = 110f;

    public float alturaFixa = 3f;

    Rigidbody rb;
    float rotacaoY;

    void Start()
    {
        rb = GetComponent<Rigidbody>();

        rb.useGravity = false;
        rb.linearDamping = 0f;
        rb.angularDamping = 0.5f;
        rb.interpolation = RigidbodyInterpolation.Interpolate; // Suaviza o movimento visual
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        

        rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;

        rotacaoY = transform.eulerAngles.y;

        // Iniciar Y
        Vector3 pos = rb.position;
        pos.y = alturaFixa;
        rb.position = pos;
    }

    void FixedUpdate()
    {
        Mover();
        FixarAltura(); // Mantém Y SEMPRE igual
    }

    void Update()
    {
        Rodar();
    }

    void Mover()
    {
        float vertical = Input.GetAxis("Vertical");

        Vector3 input = new Vector3(
            Input.GetAxis("Horizontal"),
            0,
            vertical
        ).normalized;

        Vector3 vel = transform.TransformDirection(input) * velocidade;
        vel.y = 0;

        rb.linearVelocity = vel;
    }

    void Rodar()
    {
        float mouseX = Input.GetAxis("Mouse X");

        rotacaoY += mouseX * rotacaoVelocidade * Time.deltaTime;

        rb.MoveRotation(
            Quaternion.Euler(
                0,
                rotacaoY,
                0
            )
        );
    }

    void FixarAltura()
    {
        Vector3 pos = rb.position;
        pos.y = alturaFixa;
        rb.MovePosition(pos);
    }
}
