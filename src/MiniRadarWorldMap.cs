using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Radar/minimapa com textura fixa (sem camera).
/// Projeta direção Planeta -> alvo em um mapa equirretangular (latitude/longitude).
///
/// Funciona para Nave e UFO. Cada um vai projetar numa posição (lat/lon) no quadro PlanetaRadar.
/// </summary>
public class MiniRadarWorldMap : MonoBehaviour
{
    [Header("Referências Mundo")]
    public Transform planetaCentro;
    public Transform nave;
    public Transform ufo;

    [Header("Procura automática")]
    public bool procurarAutomaticamente = true;
    public string nomePlaneta = "Planeta";
    public string nomeNave = "Nave";
    public string nomeUfo = "UFO";
    public string tagNave = "Player";
    public string tagUfo = "UFO";

    [Header("UI")]
    public RectTransform mapaRect;      // RectTransform do PlanetaRadar
    public RectTransform blipNave;
    public RectTransform blipUfo;

    [Header("Correções")]
    public bool inverterY = true;
    public bool inverterX = false;

    [Header("Offset Global")]
    public float offsetGlobalX = -100f; // positivo = mais para a direita | negativo = mais para a esquerda
    public float offsetGlobalY = 0f;    // positivo = mais para cima     | negativo = mais para baixo

    [Header("Margem vertical")]
    public float margemExtra = 0f;      // margem visual extra nos topo/base

    [Header("Debug")]
    public bool mostrarLogs = false;

    /// <summary>
    /// This holds the next Time.time at which missing references may be searched for, which
    /// throttles scene searches to once per intervaloProcura.
    /// </summary>
    private float proximaTentativaProcura = 0f;
    private const float intervaloProcura = 1f;

    void Start()
    {
        TentarEncontrarReferencias(true);
        AtualizarVisibilidadeBlips();
    }

    void Update()
    {
        // Se não temos referências, tenta achar de vez em quando
        if (procurarAutomaticamente && Time.time >= proximaTentativaProcura)
        {
            // The search runs only while something is missing. References already found or set in
            // the Inspector are never replaced.
            if (planetaCentro == null || nave == null || ufo == null)
                TentarEncontrarReferencias(false);

            proximaTentativaProcura = Time.time + intervaloProcura;
        }

        // Without the map or the planet nothing is positioned. Visibility is still updated, which
        // hides both blips while the planet is missing.
        if (mapaRect == null || planetaCentro == null)
        {
            AtualizarVisibilidadeBlips();
            return;
        }

        if (nave != null && blipNave != null)
            AtualizarBlip(nave, blipNave);

        if (ufo != null && blipUfo != null)
            AtualizarBlip(ufo, blipUfo);

        AtualizarVisibilidadeBlips();
    }

    private void TentarEncontrarReferencias(bool logInicial)
    {
        // 1) Planeta por nome
        if (planetaCentro == null)
        {
            GameObject g = GameObject.Find(nomePlaneta);
            if (g != null)
                planetaCentro = g.transform;
        }

        // 2) Nave por tag
        if (nave == null)
        {
            GameObject g = null;
            if (!string.IsNullOrWhiteSpace(tagNave))
            {
                // FindGameObjectWithTag throws when the tag is not defined in the project. That
                // case falls through to the name search.
                try { g = GameObject.FindGameObjectWithTag(tagNave); }
                catch { }
            }

            // Fallback: por nome
            if (g == null && !string.IsNullOrWhiteSpace(nomeNave))
                g = GameObject.Find(nomeNave);

            if (g != null)
                nave = g.transform;
        }

        // 3) UFO por tag
        if (ufo == null)
        {
            GameObject g = null;
            if (!string.IsNullOrWhiteSpace(tagUfo))
            {
                try { g = GameObject.FindGameObjectWithTag(tagUfo); }
                catch { }
            }

            // Fallback: por nome
            if (g == null && !string.IsNullOrWhiteSpace(nomeUfo))
                g = GameObject.Find(nomeUfo);

            if (g != null)
                ufo = g.transform;
        }

        if (mostrarLogs || logInicial)
        {
            Debug.Log($"[MiniRadarWorldMap] planetaCentro={(planetaCentro != null ? planetaCentro.name : "NULL")} | nave={(nave != null ? nave.name : "NULL")} | ufo={(ufo != null ? ufo.name : "NULL")}");
        }
    }

    private void AtualizarVisibilidadeBlips()
    {
        // NAVE: visível se nave existir e planeta existir
        if (blipNave != null)
        {
            blipNave.gameObject.SetActive(planetaCentro != null && nave != null);
        }

        // UFO: visível se ufo existir e missão ativa e o UFO não estiver escondido
        bool ufoVisivel =
            planetaCentro != null &&
            ufo != null &&
            MissionState.MissaoAtiva &&
            ufo.gameObject.activeInHierarchy;

        // The UFO blip also hides while the mission is inactive or the UFO object is disabled in
        // the hierarchy, even though the reference is kept.
        if (blipUfo != null)
        {
            blipUfo.gameObject.SetActive(ufoVisivel);
        }
    }

    private void AtualizarBlip(Transform alvo, RectTransform blip)
    {
        if (alvo == null || blip == null || planetaCentro == null || mapaRect == null)
            return;

        // Direção do planeta para o alvo
        Vector3 dir = (alvo.position - planetaCentro.position).normalized;

        // Longitude e latitude
        float lon = Mathf.Atan2(dir.x, dir.z);
        // dir is unit length, so dir.y stays within Asin's -1..1 domain.
        float lat = Mathf.Asin(dir.y);

        // Normaliza para 0..1
        float u = lon / (2f * Mathf.PI) + 0.5f; // eixo X (longitude)
        // lon spans -π..π and lat spans -π/2..π/2, so u and v both land in 0..1. Example: a target
        // along +X gives lon = π/2, u = 0.75, v = 0.5.
        float v = lat / Mathf.PI + 0.5f;        // eixo Y (latitude)

        if (inverterY)
            v = 1f - v;

        if (inverterX)
            u = 1f - u;

        // Converte em posição anchored do quadro
        float width = mapaRect.rect.width;
        float height = mapaRect.rect.height;

        // This maps 0..1 to -size/2..size/2 around the map centre. Example: u = 0.75 on a 400-wide
        // map gives x = 100, and offsetGlobalX -100 then moves it to 0.
        float x = (u - 0.5f) * width;
        float y = (v - 0.5f) * height;

        // AJUSTES GLOBAIS
        x += offsetGlobalX;
        y += offsetGlobalY;

        // faz o X "dar a volta" no eixo horizontal do mapa
        x = WrapHorizontal(x, width);

        // impede ir para dentro/acima da caixa preta no eixo vertical
        Vector2 pos = ClampVertical(new Vector2(x, y), blip);

        blip.anchoredPosition = pos;

        if (mostrarLogs && blip == blipNave)
        {
            Debug.Log($"[MiniRadarWorldMap] blip nave pos={pos} | alvo={alvo.name}");
        }
    }

    /// <summary>
    /// Faz o X repetir continuamente no eixo horizontal do mapa.
    /// Exemplo: se passar do lado direito, volta pelo lado esquerdo.
    /// </summary>
    private float WrapHorizontal(float x, float width)
    {
        float half = width * 0.5f;
        // The result lies in [-half, half). With width 400, x = 250 wraps to -150 and x = 200
        // wraps to -200.
        return Mathf.Repeat(x + half, width) - half;
    }

    /// <summary>
    /// Mantém o blip dentro do mapa no eixo vertical.
    /// NÃO faz vertical infinito.
    /// </summary>
    private Vector2 ClampVertical(Vector2 pos, RectTransform blip)
    {
        float height = mapaRect.rect.height;

        float halfMapaH = height * 0.5f;
        float halfBlipH = (blip != null) ? (blip.rect.height * 0.5f) : 0f;
        // Half the blip height is included so the whole blip stays inside the map, not just its
        // centre.
        float margin = halfBlipH + margemExtra;

        float minY = -halfMapaH + margin;
        float maxY = halfMapaH - margin;

        pos.y = Mathf.Clamp(pos.y, minY, maxY);

        return pos;
    }
}
