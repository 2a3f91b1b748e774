/*
 * Keeps one mission's pending state as a JSON string under a single PlayerPrefs key, serialized
 * with JsonUtility. Load never returns null: when the key is missing, blank or unreadable JSON, it
 * returns a fresh default object.
 */
using UnityEngine;

[System.Serializable]
public class MissionPendingData
{
    public bool existeMissaoAtiva;
    public bool existeResultadoPendente;

    public int idUsuario;
    public int idPremio;
    public string tokenSessao;
    public string dataTerminoRaw;
    public string ultimoTimestampUtc;

    public float tempoDecorrido;
    public int pontosAtuais;
    public int respostasCertas;

    /// <summary>
    /// Eight slots, the same as the default question count in MissionRun.
    /// </summary>
    public int[] perguntaIds = new int[8];
    public string[] respostasDadas = new string[8];
}

public static class MissionPersistence
{
    private const string Key = "mission_pending_data";

    public static void Save(MissionPendingData data)
    {
        string json = JsonUtility.ToJson(data);
        PlayerPrefs.SetString(Key, json);
        // Writes to disk at once instead of waiting for PlayerPrefs' usual save on quit.
        PlayerPrefs.Save();
    }

    public static MissionPendingData Load()
    {
        if (!PlayerPrefs.HasKey(Key))
            return new MissionPendingData();

        string json = PlayerPrefs.GetString(Key, "");

        if (string.IsNullOrWhiteSpace(json))
            return new MissionPendingData();

        try
        {
            MissionPendingData data = JsonUtility.FromJson<MissionPendingData>(json);
            return data ?? new MissionPendingData();
        }
        catch
        {
            return new MissionPendingData();
        }
    }

    public static void Clear()
    {
        PlayerPrefs.DeleteKey(Key);
        PlayerPrefs.Save();
    }
}
