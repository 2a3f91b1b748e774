/*
 * Charges the player for time spent outside the app during a mission that is active and not
 * finished. When the app pauses or loses focus, it stamps the current UTC time into the persisted
 * mission data. When the app comes back, it measures the gap and passes it to the HUD as a
 * penalty, then ends the mission through the popup controller if the points have fallen to zero or
 * below.
 */
using UnityEngine;

public class MissionPauseGuard : MonoBehaviour
{
    public HudTimerAndPoints hud;
    public PerguntaPopupController popupController;

    /// <summary>
    /// Set on leaving and cleared on the first return, so when both the pause and the focus events
    /// fire for one absence the penalty is charged once.
    /// </summary>
    private bool appEmPause = false;

    void OnApplicationPause(bool pauseStatus)
    {
        if (MissionState.MissaoTerminada)
            return;

        if (!MissionState.MissaoAtiva)
            return;

        if (pauseStatus)
        {
            appEmPause = true;
            GuardarSaida();
        }
        else
        {
            if (appEmPause)
            {
                appEmPause = false;
                AplicarTempoFora();
            }
        }
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (MissionState.MissaoTerminada)
            return;

        if (!MissionState.MissaoAtiva)
            return;

        if (!hasFocus)
        {
            appEmPause = true;
            GuardarSaida();
        }
        else
        {
            if (appEmPause)
            {
                appEmPause = false;
                AplicarTempoFora();
            }
        }
    }

    private void GuardarSaida()
    {
        MissionPendingData data = MissionPersistence.Load();
        data.ultimoTimestampUtc = System.DateTime.UtcNow.ToString("o");
        MissionPersistence.Save(data);
    }

    private void AplicarTempoFora()
    {
        MissionPendingData data = MissionPersistence.Load();

        if (string.IsNullOrWhiteSpace(data.ultimoTimestampUtc))
            return;

        // The "o" format with RoundtripKind keeps the value as UTC, so the subtraction below
        // compares UTC with UTC.
        if (!System.DateTime.TryParse(data.ultimoTimestampUtc, null, System.Globalization.DateTimeStyles.RoundtripKind, out System.DateTime saidaUtc))
            return;

        double segundosFora = (System.DateTime.UtcNow - saidaUtc).TotalSeconds;

        if (segundosFora <= 0.01)
            return;

        Debug.Log("[MissionPauseGuard] Segundos fora da app = " + segundosFora);

        if (hud != null)
        {
            hud.AplicarPenalizacaoTempoFora((float)segundosFora);
        }

        // The stamp is renewed after charging, so the stored time no longer points at the start of
        // the absence that was just charged.
        data.ultimoTimestampUtc = System.DateTime.UtcNow.ToString("o");
        MissionPersistence.Save(data);

        if (hud != null && hud.GetPontosFinais() <= 0 && popupController != null && !MissionState.MissaoTerminada)
        {
            popupController.ForcarFimPorPontosZero();
        }
    }
}
