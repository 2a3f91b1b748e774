/*
 * Keeps a Rigidbody ship at a fixed height above the outside of a sphere and moves it along the
 * surface. Update gathers turn input (right joystick, the mobile yaw value or mouse X) into
 * giroAcumulado and refreshes the mobile move values from the left joystick. FixedUpdate then
 * applies that turn around the local up and moves the ship tangentially. It snaps the ship back
 * onto the radius + altura shell and eases its orientation toward the surface. Storm zone counting
 * lowers the speed, and Start places the ship on the shell before the first physics step.
 */
using UnityEngine;

/*
NaveSphereController

Controlador exclusivo para missão espacial com planeta esférico.
A nave:
- orbita o planeta pelo lado de fora (sem toque na superfície)
- mantém a frente tangente à superfície do planeta
- o giro horizontal roda a nave em torno da vertical local; no mobile o giro pode ser invertido
*/

[RequireComponent(typeof(Rigidbody))]
public class NaveSphereController : MonoBehaviour
{
    [Header("Referências")]
    public Transform planetaCentro;
    public SphereCollider planetaCollider;

    [Header("Config")]
    public float altura = 6f;

    public float velocidade = 23f;

    public float rotacaoVelocidade = 111f;

    [Header("Tempestades")]
    [Range(0.05f, 1f)]
    public float multiplicadorVelocidadeTempestade = 0.5f;

    [Header("Suavização")]
    public float alinharSuave = 12f;

    // Se true, inverte o eixo de giro do input mobile
    public bool inverterGiro = true;

    [Header("Controlos Mobile (Joystick Pack)")]
    public VariableJoystick joystickEsquerdo;  // Movimento frente/trás + strafe
    public VariableJoystick joystickDireito;   // Giro horizontal (órbita)

    [Header("Input Mobile Legacy")]
    public bool usarInputMobile = true;
    public float mobileYawMultiplier = 1.4f;

    Rigidbody rb;
    Quaternion orientacaoAtual;

    /// <summary>
    /// Summed every Update and zeroed once FixedUpdate applies it, so turning from several frames
    /// between physics steps is not lost.
    /// </summary>
    float giroAcumulado;

    /// <summary>
    /// Counts overlapping storm zones; being inside any one of them applies the speed multiplier.
    /// </summary>
    int zonasTempestadeAtivas = 0;

    float mobileHorizontal = 0f;
    float mobileVertical = 0f;
    float mobileYaw = 0f;

    /// <summary>
    /// Values are clamped later in FixedUpdate. If joystickEsquerdo is assigned, Update overwrites
    /// these fields every frame.
    /// </summary>
    public void SetMobileMoveInput(Vector2 input)
    {
        mobileHorizontal = input.x;
        mobileVertical = input.y;
    }

    public void SetMobileYawInput(float yaw)
    {
        mobileYaw = Mathf.Clamp(yaw, -1f, 1f);
    }

    public void ResetMobileInput()
    {
        mobileHorizontal = 0f;
        mobileVertical = 0f;
        mobileYaw = 0f;
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();

        rb.useGravity = false;
        rb.linearDamping = 0f;
        rb.angularDamping = 0.5f;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;

        orientacaoAtual = transform.rotation;

        ForcarForaDoPlaneta();
    }

    void Update()
    {
        bool noEditor = Application.isEditor;
        // In the editor this is always false, so mouse X drives turning there even with a mobile
        // build target.
        bool mobileReal = Application.isMobilePlatform && !noEditor;
        float inputGiro = 0f;

        if (mobileReal)
        {
            // Priorizar joystick direito
            if (joystickDireito != null && joystickDireito.Horizontal != 0f)
            {
                inputGiro = joystickDireito.Horizontal * mobileYawMultiplier;
            }
            else if (usarInputMobile)
            {
                inputGiro = mobileYaw * mobileYawMultiplier;
            }

            if (inverterGiro)
                inputGiro = -inputGiro;
        }
        else
        {
            inputGiro = Input.GetAxis("Mouse X");
        }

        // Caps each frame's contribution, since mouse deltas can spike far above the joystick
        // range.
        inputGiro = Mathf.Clamp(inputGiro, -8f, 8f);
        giroAcumulado += inputGiro;

        // Atualização dos inputs mobile pelos joysticks
        if (joystickEsquerdo != null)
        {
            if (joystickEsquerdo.Horizontal == 0 && joystickEsquerdo.Vertical == 0)
            {
                // Joystick esquerdo parado = zerar inputs mobile de movimento
                mobileHorizontal = 0f;
                mobileVertical = 0f;
            }
            else
            {
                mobileHorizontal = joystickEsquerdo.Horizontal;
                mobileVertical = joystickEsquerdo.Vertical;
            }
        }

        
    }

    void FixedUpdate()
    {
        if (!planetaCentro)
            return;

        Vector3 centro = planetaCentro.position;
        float raio = GetRaioPlaneta();
        // Local up is the direction from the planet centre to the ship.
        Vector3 up = (rb.position - centro).normalized;

        if (Mathf.Abs(giroAcumulado) > 0.0001f)
        {
            // Example: giroAcumulado 1, rotacaoVelocidade 111 and fixedDeltaTime 0.02 give a 2.22
            // degree turn this step.
            Quaternion giro = Quaternion.AngleAxis(
                giroAcumulado * rotacaoVelocidade * Time.fixedDeltaTime,
                up
            );

            orientacaoAtual = giro * orientacaoAtual;
            giroAcumulado = 0f;
        }

        float inputFrente = 0f;
        float inputLado = 0f;

        // Mobile values win only when clearly non-zero, so keyboard axes still work when the
        // joystick is idle.
        if (usarInputMobile && (Mathf.Abs(mobileHorizontal) > 0.001f || Mathf.Abs(mobileVertical) > 0.001f))
        {
            inputFrente = mobileVertical;
            inputLado = mobileHorizontal;
        }
        else
        {
            inputFrente = Input.GetAxis("Vertical");
            inputLado = Input.GetAxis("Horizontal");
        }

        inputFrente = Mathf.Clamp(inputFrente, -1f, 1f);
        inputLado = Mathf.Clamp(inputLado, -1f, 1f);

        // Falls back to the transform's forward when the stored forward lies almost along up and
        // projects to nearly zero.
        Vector3 proximaFrente = Vector3.ProjectOnPlane(orientacaoAtual * Vector3.forward, up).normalized;
        if (proximaFrente.sqrMagnitude < 0.0001f)
            proximaFrente = Vector3.ProjectOnPlane(transform.forward, up).normalized;

        Vector3 proximaDireita = Vector3.Cross(up, proximaFrente).normalized;

        float multiplicadorAtual = zonasTempestadeAtivas > 0
            ? multiplicadorVelocidadeTempestade
            : 1f;

        Vector3 direcaoDesejada = proximaFrente * inputFrente + proximaDireita * inputLado;
        // Only non-zero input is normalized, so a diagonal (1,1) moves at the same speed as a
        // single axis.
        if (direcaoDesejada.sqrMagnitude > 0.001f)
        {
            direcaoDesejada.Normalize();
        }

        // Example: velocidade 23 in a storm (multiplier 0.5) with fixedDeltaTime 0.02 moves 0.23
        // units this step.
        Vector3 deslocamento = direcaoDesejada * velocidade * multiplicadorAtual * Time.fixedDeltaTime;
        // The tangent step drifts off the sphere, so the new point is pushed back out along its
        // own up. With raio 50 and altura 6, the ship ends exactly 56 units from the centre.
        Vector3 proximaUp = (rb.position + deslocamento - centro).normalized;
        Vector3 novaPosicao = centro + proximaUp * (raio + altura);

        rb.MovePosition(novaPosicao);

        Vector3 frenteAlvo = Vector3.ProjectOnPlane(orientacaoAtual * Vector3.forward, proximaUp).normalized;
        if (frenteAlvo.sqrMagnitude < 0.0001f)
            frenteAlvo = Vector3.ProjectOnPlane(transform.forward, proximaUp).normalized;

        Quaternion rotacaoAlvo = Quaternion.LookRotation(frenteAlvo, proximaUp);

        // Zero or less snaps straight to the target rotation.
        if (alinharSuave <= 0f)
        {
            orientacaoAtual = rotacaoAlvo;
        }
        else
        {
            // With alinharSuave 12 and a 0.02 step, each step covers 24% of the remaining angle.
            orientacaoAtual = Quaternion.Slerp(
                orientacaoAtual,
                rotacaoAlvo,
                alinharSuave * Time.fixedDeltaTime
            );
        }

        rb.MoveRotation(orientacaoAtual);
    }

    public void EntrarZonaTempestade()
    {
        zonasTempestadeAtivas++;
    }

    public void SairZonaTempestade()
    {
        // Kept at zero or above so an extra exit cannot leave a negative count.
        zonasTempestadeAtivas = Mathf.Max(0, zonasTempestadeAtivas - 1);
    }

    float GetRaioPlaneta()
    {
        if (planetaCollider != null)
        {
            // lossyScale é global (não só local)
            float escala = planetaCollider.transform.lossyScale.x;
            // Only the x component of the world scale is used.
            return planetaCollider.radius * escala;
        }

        // Fallback caso não exista collider.
        return planetaCentro.lossyScale.x * 0.5f;
    }

    void ForcarForaDoPlaneta()
    {
        if (!planetaCentro)
            return;

        Vector3 centro = planetaCentro.position;
        float raio = GetRaioPlaneta();

        Vector3 up = (transform.position - centro);
        // A ship sitting at the centre has no direction outward, so world up is used.
        if (up.sqrMagnitude < 0.001f)
            up = Vector3.up;

        up.Normalize();

        rb.position = centro + up * (raio + altura);

        // Orientação inicial: tentar alinhar à direcção atual, projetada no plano tangente.
        Vector3 frenteCorrigida = Vector3.ProjectOnPlane(transform.forward, up);
        if (frenteCorrigida.sqrMagnitude < 0.0001f)
            frenteCorrigida = Vector3.ProjectOnPlane(Vector3.forward, up);

        orientacaoAtual = Quaternion.LookRotation(frenteCorrigida.normalized, up);
        rb.MoveRotation(orientacaoAtual);
    }
}
