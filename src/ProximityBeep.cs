/*
 * Plays a beep that gets faster and louder as nave gets closer to ufo. It is silent while no
 * mission is active or a question is open. The distance between distanciaPerto and distanciaLonge
 * is mapped to a value from 0 to 1, which sets both the beep interval and the volume.
 */
using UnityEngine;

public class ProximityBeep : MonoBehaviour
{
    [Header("Referências")]
    public Transform nave;
    public Transform ufo;
    public Transform planetaCentro;
    public SphereCollider planetaCollider;

    [Header("Áudio")]
    public AudioSource audioSource;

    [Header("Distâncias (metros/unidades)")]
    public float distanciaLonge = 800f;
    public float distanciaPerto = 60f;

    [Header("Intervalos de bip (segundos)")]
    public float intervaloLento = 1.2f;
    public float intervaloRapido = 0.15f;

    [Header("Volume (opcional)")]
    public float volumeLonge = 0.2f;
    public float volumePerto = 0.7f;

    float timer = 0f;

    void Update()
    {
        // Returning here also stops the timer, so it resumes where it left off when the mission
        // continues.
        if (!MissionState.MissaoAtiva || MissionState.PerguntaAberta)
            return;
        if (!nave || !ufo || !audioSource) return;

        float d = Vector3.Distance(nave.position, ufo.position);

        // Normaliza distância: 0 (perto) ... 1 (longe)
        float t = Mathf.InverseLerp(distanciaPerto, distanciaLonge, d);
        t = Mathf.Clamp01(t);

        // Intervalo e volume dependem da distância
        float intervalo = Mathf.Lerp(intervaloRapido, intervaloLento, t);
        audioSource.volume = Mathf.Lerp(volumePerto, volumeLonge, t);

        timer -= Time.deltaTime;
        // The timer starts at 0, so the first active frame beeps at once. After that, a new
        // distance takes effect only when the current interval has run out.
        if (timer <= 0f)
        {
            audioSource.Play();
            timer = intervalo;
        }
    }

}
