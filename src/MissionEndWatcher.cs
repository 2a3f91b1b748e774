/*
 * Loads the prize end date once at start, then checks it every frame and, the first time that
 * moment has passed, asks the question popup controller to stop the mission.
 */
using UnityEngine;

public class MissionEndWatcher : MonoBehaviour
{
    [Header("Referências")]
    public PerguntaPopupController perguntaPopupController;

    private bool missaoJaInterrompida;

    void Start()
    {
        MissionTimeRuntime.CarregarDePlayerPrefs();
    }

    void Update()
    {
        if (missaoJaInterrompida)
            return;

        if (MissionTimeRuntime.MissaoTerminouAgora())
        {
            // Set before the call so that the interruption fires only once for this component.
            missaoJaInterrompida = true;

            Debug.Log("[MissionEndWatcher] Missão terminou durante o jogo.");

            if (perguntaPopupController != null)
            {
                perguntaPopupController.InterromperMissaoPorFimDeTempoOficial();
            }
        }
    }
}
