/*
 * Places the UFO on the surface of a spherical planet, away from the ship, and reports which
 * location it landed in. Child transforms of spawnAnchorsParent serve as named anchors. RespawnUfo
 * drops Arctic-named and far-north anchors, picks one at random, and samples points around it
 * until one is neither too polar nor too close to the ship along the surface. If that fails, it
 * tries random points anywhere, then the ship's antipode. The anchor's name, or "Aleatorio", goes
 * into LocalizacaoAtual and is broadcast through OnLocalizacaoMudou. SceneLoader only switches
 * scenes by fixed name or quits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UfoSpawnManager : MonoBehaviour
{
    /// <summary>
    /// Compared with anchor names exactly and case-sensitively in RespawnUfo, on top of the
    /// built-in substring checks on the lowercased name.
    /// </summary>
    [Header("Bloqueios de Spawn por nome de localização")]
    public List<string> localizacoesBloqueadas = new List<string>
    {
        "Oceano Ártico",
        "Oceano Artico",
        "Oceano_Ártico",
        "Oceano_Artico",
        "Arctic Ocean"
    };

    [Header("Referências")]
    public Transform planetaCentro;
    public SphereCollider planetaCollider;
    public Transform nave;
    public Transform ufo;
    public Transform spawnAnchorsParent;

    [Header("Spawn")]
    public float ufoAltura = 3f;

    /// <summary>
    /// Minimum arc length along the surface between ship and UFO, in world units. RespawnUfo lowers
    /// it on small planets.
    /// </summary>
    public float minDistSuperficie = 350f;
    public float raioZonaGraus = 25f;
    /// <summary>
    /// Rejects any candidate whose normal has an absolute y above this value, which excludes both
    /// poles. The north side is cut further, at 0.65.
    /// </summary>
    public float limitePoloY = 0.92f;
    public int tentativasMax = 80;

    [Header("Opcional: usar altura da nave")]
    public NaveSphereController naveController;
    public bool usarAlturaDaNave = true;

    [Header("Debug")]
    public bool mostrarDebug = false;

    public string LocalizacaoAtual = "";

    // avisa o Unity Manager (ou quem estiver a escutar) que mudou local
    public Action<string> OnLocalizacaoMudou;

    private List<Transform> anchors = new List<Transform>();

    // acesso ao UFO atual para o Manager mover junto
    public Transform CurrentUfo => ufo;

    /// <summary>
    /// Anchors load in Awake so they are ready before Start calls RespawnUfo. RespawnUfo also
    /// reloads them if the list is still empty.
    /// </summary>
    void Awake()
    {
        CarregarAnchors();

    }

    void Start()
    {
        PremioAtualRuntime.CarregarDePlayerPrefs();

        Debug.Log("Premio atual ID: " + PremioAtualRuntime.PremioId);
        Debug.Log("Premio atual Nome: " + PremioAtualRuntime.PremioNome);
        Debug.Log("Premio atual Custo: " + PremioAtualRuntime.PremioCustoTokens);

        // RespawnUfo dereferences all four of these without checks, so no spawn happens at startup
        // unless they are linked.
        if (planetaCentro == null || planetaCollider == null || nave == null || ufo == null)
        {
            Debug.LogError("UfoSpawnManager: falta ligar referências no Inspector.");
            return;
        }

        RespawnUfo();
    }

    private void CarregarAnchors()
    {
        anchors.Clear();

        if (spawnAnchorsParent == null)
            return;

        for (int i = 0; i < spawnAnchorsParent.childCount; i++)
        {
            var t = spawnAnchorsParent.GetChild(i);
            if (t != null)
                anchors.Add(t);
        }
    }

    /// <summary>
    /// Only the x scale is used, so this assumes uniform scale: a collider radius of 0.5 on an
    /// object scaled 1000 gives 500.
    /// </summary>
    private float RaioPlaneta()
    {
        float s = planetaCollider.transform.lossyScale.x;
        return planetaCollider.radius * s;
    }

    private Vector3 NormalDaPosicao(Vector3 pos)
    {
        return (pos - planetaCentro.position).normalized;
    }

    private float DistanciaAoLongoDaSuperficie(Vector3 normalA, Vector3 normalB, float raio)
    {
        // Gives the arc length from the angle between two unit normals. The clamp keeps Acos from
        // returning NaN when rounding pushes the dot product slightly past ±1. For example, a dot
        // of 0 on radius 500 gives π/2·500 ≈ 785.
        return Mathf.Acos(Mathf.Clamp(Vector3.Dot(normalA, normalB), -1f, 1f)) * raio;
    }

    /// <summary>
    /// Rotates normalBase about a random axis perpendicular to it, by an angle drawn uniformly
    /// between zero and maxAngleDeg. Results therefore fall on a cap around normalBase, denser
    /// toward its centre. The fallback axis covers a random vector almost parallel to normalBase,
    /// where the cross product is near zero.
    /// </summary>
    private Vector3 RandomNormalPerto(Vector3 normalBase, float maxAngleDeg)
    {
        float maxAngleRad = maxAngleDeg * Mathf.Deg2Rad;

        Vector3 rnd = UnityEngine.Random.onUnitSphere;
        float t = UnityEngine.Random.Range(0f, 1f);
        float angle = Mathf.Lerp(0f, maxAngleRad, t);

        Vector3 axis = Vector3.Cross(normalBase, rnd);
        if (axis.sqrMagnitude < 0.0001f)
            axis = Vector3.Cross(normalBase, Vector3.right);

        axis.Normalize();

        Quaternion q = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);
        return (q * normalBase).normalized;
    }

    public void RespawnUfo()
    {
        if (anchors.Count == 0)
            CarregarAnchors();

        float raio = RaioPlaneta();

        Vector3 normalNave = NormalDaPosicao(nave.position);
        // No two surface points are more than π·raio apart, so the minimum is capped below that.
        // With raio 100, the cap is π·100·0.95 ≈ 298.5, which replaces a 350 that no point could
        // satisfy; with raio 500, 350 is kept.
        float minDistEfetiva = Mathf.Min(minDistSuperficie, Mathf.PI * raio * 0.95f);

        // separa bloqueados e não bloqueados
        List<Transform> permitidos = new List<Transform>();

        for (int i = 0; i < anchors.Count; i++)
        {
            Transform t = anchors[i];
            if (t == null) continue;

            string lower = t.name.ToLowerInvariant();

            bool bloqueado =
                lower.Contains("ártico") || lower.Contains("artico") || lower.Contains("arctic") ||
                lower.Contains("oceano ártico") || lower.Contains("oceano artico") ||
                localizacoesBloqueadas.Contains(t.name);

            if (bloqueado)
                continue;

            Vector3 n = NormalDaPosicao(t.position);

            // evita o pólo norte / zonas extremas onde o trigger não dispara corretamente
            if (n.y > 0.65f)
                continue;

            permitidos.Add(t);
        }

        // tenta spawn perto de anchor permitida
        Transform chosenAnchor = permitidos.Count > 0
            ? permitidos[UnityEngine.Random.Range(0, permitidos.Count)]
            : null;

        // With no allowed anchor, sampling centres on a random direction and LocalizacaoAtual
        // later becomes "Aleatorio".
        Vector3 normalEscolhida = chosenAnchor != null
            ? NormalDaPosicao(chosenAnchor.position)
            : UnityEngine.Random.onUnitSphere;

        bool okPos = false;
        Vector3 normalFinal = normalEscolhida;

        // primeira tentativa: perto da anchor permitida
        for (int i = 0; i < tentativasMax; i++)
        {
            Vector3 candidato = RandomNormalPerto(normalEscolhida, raioZonaGraus);

            // The sampled point gets its own latitude checks, because a zone around an allowed
            // anchor can still reach above 0.65.
            if (Mathf.Abs(candidato.y) > limitePoloY) continue;
            if (candidato.y > 0.65f) continue;
            if (DistanciaAoLongoDaSuperficie(normalNave, candidato, raio) < minDistEfetiva) continue;

            normalFinal = candidato;
            okPos = true;
            break;
        }

        // fallback: spawn global, ainda garantindo que NÃO está no Ártico/alta latitude proibida
        if (!okPos)
        {
            chosenAnchor = null; // já não fica perto da anchor escolhida
            for (int i = 0; i < tentativasMax; i++)
            {
                Vector3 candidato = UnityEngine.Random.onUnitSphere;

                if (Mathf.Abs(candidato.y) > limitePoloY) continue;
                if (candidato.y > 0.65f) continue;
                if (DistanciaAoLongoDaSuperficie(normalNave, candidato, raio) < minDistEfetiva) continue;

                normalFinal = candidato;
                okPos = true;
                break;
            }
        }

        // fallback final defensivo
        if (!okPos)
        {
            // Uses the ship's antipode, the farthest point along the surface, without the other
            // checks. If its y is above 0.65, y is set to 0.3 and the vector renormalized: (0,
            // 0.8, -0.6) becomes about (0, 0.447, -0.894).
            normalFinal = (-normalNave).normalized;
            // força uma latitude mais baixa se necessário
            if (normalFinal.y > 0.65f)
                normalFinal = new Vector3(normalFinal.x, 0.3f, normalFinal.z).normalized;
        }

        float altura = ufoAltura;
        // When enabled and linked, naveController.altura replaces ufoAltura as the height above
        // the surface.
        if (usarAlturaDaNave && naveController != null)
            altura = naveController.altura;

        // Position is the centre plus the normal times the radius plus the height. Setting up to
        // the normal keeps the UFO oriented radially.
        Vector3 novaPos = planetaCentro.position + normalFinal * (raio + altura);

        ufo.position = novaPos;
        ufo.up = normalFinal;

        LocalizacaoAtual = chosenAnchor != null ? chosenAnchor.name : "Aleatorio";
        // Fires only after the position and name are updated, so listeners read the new state.
        OnLocalizacaoMudou?.Invoke(LocalizacaoAtual);

        if (mostrarDebug)
        {
            float distSurf = DistanciaAoLongoDaSuperficie(normalNave, normalFinal, raio);
            Debug.Log($"UFO Spawn: {LocalizacaoAtual} | minDistEfetiva={minDistEfetiva:0.0} | distSurf={distSurf:0.0} | normalY={normalFinal.y:0.00} | encontrou={okPos}");
        }
    }

}

/// <summary>
/// Scene names are fixed strings, and each must match a scene in the build settings for LoadScene
/// to find it.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    public void GoToLogin()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("LoginScene");
    }

    public void GoToRegister()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("RegistarScene");
    }

    public void GoToForgotPassword()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("ForgotPasswordScene");
    }

    public void GoToMainMenu()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenuScene");
    }

    public void QuitGame()
    {
        // Application.Quit has no effect while running inside the Unity editor.
        Application.Quit();
    }
}
