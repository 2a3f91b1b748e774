/*
 * At start, if the persisted mission data marks a result as pending, hands that data to the popup
 * controller to show it for sending.
 */
using UnityEngine;

public class MissionPendingResume : MonoBehaviour
{
    public PerguntaPopupController popupController;

    void Start()
    {
        MissionPendingData data = MissionPersistence.Load();

        if (data == null)
            return;

        if (!data.existeResultadoPendente)
            return;

        if (popupController != null)
        {
            popupController.MostrarResultadoPendenteParaEnvio(data);
        }
    }
}
