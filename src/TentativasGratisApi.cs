/*
 * Fetches a player's daily free attempts for one prize from the backend and hands the parsed reply
 * to a callback. Awake keeps a single persistent instance by destroying duplicates and surviving
 * scene loads. GetOrCreateInstance builds that instance on a new GameObject when none exists.
 * GetTentativas reads the saved auth token, posts the prize id with a Bearer header and reports
 * through the callback.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;

public class TentativasGratisApi : MonoBehaviour
{
    public static TentativasGratisApi Instance;

    /// <summary>
    /// Field names must equal the JSON keys because JsonUtility maps by exact name; keys absent
    /// from the reply keep their defaults of false, 0 or null.
    /// </summary>
    [Serializable]
    public class TentativasGratisResponse
    {
        public bool ok;
        public string msg;
        public int id_premio;
        public int id_usuario;
        public int tentativas_usadas;
        public int tentativas_restantes;
        public int limite_tentativas_diarias;
        public string data_ref;
        public string erro;
    }

    [Header("API")]
    public string apiUrl = "https://game-backend.example/api/get_tentativas_gratis.php";

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public static TentativasGratisApi GetOrCreateInstance()
    {
        if (Instance != null)
            return Instance;

        GameObject go = new GameObject("TentativasGratisApi");
        // AddComponent runs Awake at once, which registers Instance and marks the object to
        // survive scene loads.
        return go.AddComponent<TentativasGratisApi>();
    }

    public IEnumerator GetTentativas(
        int idPremio,
        Action<bool, TentativasGratisResponse, string> callback
    )
    {
        string token = PlayerPrefs.GetString("auth_token", "");
        // A blank token fails at once and sends no request.
        if (string.IsNullOrWhiteSpace(token))
        {
            callback?.Invoke(false, null, "Sessão inválida.");
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("id_premio", idPremio);

        using (var req = UnityWebRequest.Post(apiUrl, form))
        {
            req.SetRequestHeader("Authorization", "Bearer " + token);
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                callback?.Invoke(false, null, req.error);
                yield break;
            }

            string raw = req.downloadHandler.text;
            TentativasGratisResponse r = null;

            try
            {
                r = JsonUtility.FromJson<TentativasGratisResponse>(raw);
            }
            catch (Exception e)
            {
                callback?.Invoke(false, null, "JSON inválido: " + e.Message);
                yield break;
            }

            if (r == null)
            {
                callback?.Invoke(false, null, "Resposta vazia.");
                yield break;
            }

            // Success follows the server's ok field rather than the HTTP status, and the message
            // passed is msg even when erro is filled.
            callback?.Invoke(r.ok, r, r.msg);
        }
    }
}
