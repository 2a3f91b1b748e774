/*
 * Posts a logout request that carries the stored auth_token as a Bearer header, parses the JSON
 * reply and reports the result through a callback. A rejection whose message AuthSessionGuard
 * classifies as an auth error goes to ForceLogoutToLogin instead of the callback.
 * GetOrCreateInstance lets callers reach the service without placing it in a scene beforehand, and
 * Awake keeps a single persistent instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class LogoutApiService : MonoBehaviour
{
    public static LogoutApiService Instance;

    [Header("API")]
    public string logoutUrl = "https://servidor.example/api/logout.php";

    /// <summary>
    /// Looks first at the cached field, then for any existing component, and finally creates one.
    /// AddComponent runs Awake on the new active object, which sets Instance itself, and the
    /// assignment then stores the same component.
    /// </summary>
    public static LogoutApiService GetOrCreateInstance()
    {
        if (Instance != null)
            return Instance;

        Instance = FindFirstObjectByType<LogoutApiService>();
        if (Instance != null)
            return Instance;

        GameObject go = new GameObject("LogoutApiService");
        Instance = go.AddComponent<LogoutApiService>();
        DontDestroyOnLoad(go);

        return Instance;
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    [System.Serializable]
    public class LogoutResponse
    {
        public bool ok;
        public string msg;
        public int id_sessao;
        public int id_usuario;
    }

    public IEnumerator Logout(System.Action<bool, string> onDone)
    {
        // With no stored token the default is empty, so no Authorization header is added and the
        // request is still sent.
        string token = PlayerPrefs.GetString("auth_token", "");

        // The form stays empty, so the token travels only in the header.
        WWWForm form = new WWWForm();

        using (UnityWebRequest req = UnityWebRequest.Post(logoutUrl, form))
        {
            if (!string.IsNullOrWhiteSpace(token))
            {
                req.SetRequestHeader("Authorization", "Bearer " + token);
            }

            Debug.Log("[LogoutApiService] URL logout.php -> " + logoutUrl);
            // Logs only whether the header was sent, not the token itself.
            Debug.Log("[LogoutApiService] auth_token=" + (string.IsNullOrWhiteSpace(token) ? "(vazio)" : "[header enviado]"));

            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                onDone?.Invoke(false, req.error);
                yield break;
            }

            string json = req.downloadHandler.text;
            Debug.Log("[LogoutApiService] Resposta logout.php -> " + SecurityLogUtil.Redact(json));

            LogoutResponse response = null;

            try
            {
                response = JsonUtility.FromJson<LogoutResponse>(json);
            }
            catch (System.Exception e)
            {
                onDone?.Invoke(false, "Erro a interpretar JSON: " + e.Message);
                yield break;
            }

            if (response == null)
            {
                onDone?.Invoke(false, "Resposta inválida.");
                yield break;
            }

            if (!response.ok)
            {
                // On this branch onDone is not invoked, so a caller waiting on the callback
                // receives nothing.
                if (AuthSessionGuard.IsAuthError(response.msg))
                {
                    AuthSessionGuard.ForceLogoutToLogin("A sua sessão expirou. Faça login novamente.");
                    yield break;
                }

                onDone?.Invoke(false, response.msg);
                yield break;
            }

            onDone?.Invoke(true, response.msg);
        }
    }
}
