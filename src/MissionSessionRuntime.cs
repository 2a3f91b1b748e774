/*
 * Holds the user id, prize id and session token in static fields, mirrored in three PlayerPrefs
 * keys. EnsureLoaded reads the keys once per process. Set and Clear write both memory and storage
 * and mark the cache loaded, so a later EnsureLoaded keeps their values instead of rereading.
 */
using UnityEngine;

public static class MissionSessionRuntime
{
    public static string TokenSessao = "";
    public static int IdPremio = 0;
    public static int IdUsuario = 0;

    private const string KEY_TOKEN = "mission_runtime_token_sessao";
    private const string KEY_ID_PREMIO = "mission_runtime_id_premio";
    private const string KEY_ID_USUARIO = "mission_runtime_id_usuario";

    private static bool loaded = false;

    public static void EnsureLoaded()
    {
        if (loaded)
            return;

        loaded = true;

        TokenSessao = PlayerPrefs.GetString(KEY_TOKEN, "");
        IdPremio = PlayerPrefs.GetInt(KEY_ID_PREMIO, 0);
        IdUsuario = PlayerPrefs.GetInt(KEY_ID_USUARIO, 0);
    }

    public static void Set(int idUsuario, int idPremio, string tokenSessao)
    {
        IdUsuario = idUsuario;
        IdPremio = idPremio;
        // A null token is stored as empty, so HasActiveSession's whitespace check treats it as no
        // session.
        TokenSessao = tokenSessao ?? "";
        loaded = true;

        PlayerPrefs.SetInt(KEY_ID_USUARIO, IdUsuario);
        PlayerPrefs.SetInt(KEY_ID_PREMIO, IdPremio);
        PlayerPrefs.SetString(KEY_TOKEN, TokenSessao);
        PlayerPrefs.Save();
    }

    public static bool HasActiveSession()
    {
        EnsureLoaded();
        // All three parts are needed: an id of 0 or less, or a blank token, means no session.
        return IdUsuario > 0 && IdPremio > 0 && !string.IsNullOrWhiteSpace(TokenSessao);
    }

    public static void Clear()
    {
        TokenSessao = "";
        IdPremio = 0;
        IdUsuario = 0;
        loaded = true;

        PlayerPrefs.DeleteKey(KEY_TOKEN);
        PlayerPrefs.DeleteKey(KEY_ID_PREMIO);
        PlayerPrefs.DeleteKey(KEY_ID_USUARIO);
        PlayerPrefs.Save();
    }
}
