/*
 * Asks the server to register the current user for a prize and reports the outcome through a
 * callback. Awake keeps one instance alive across scene loads and exposes it through Instance.
 * Inscrever is a coroutine. It posts the stored auth_token with the user and prize ids, waits for
 * the reply and parses the JSON into InscreverMissaoResponse. It then calls onDone, except on a
 * session error, where it clears the session and loads the login scene without calling onDone.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[DisallowMultipleComponent]
public class InscreverMissaoApi : MonoBehaviour
{
    public static InscreverMissaoApi Instance;

    [Header("API")]
    public string urlInscreverMissao = "https://missoes-api.example/api/inscrever_missao.php";

    void Awake()
    {
        // The first instance becomes the shared one and survives scene changes. Any later
        // duplicate GameObject destroys itself, so at most one instance stays active.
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

    public IEnumerator Inscrever(
        int idUsuario,
        int idPremio,
        System.Action<bool, InscreverMissaoResponse, string> onDone)
    {
        WWWForm form = new WWWForm();

        // An absent key gives an empty string, which is still sent as the auth_token field instead
        // of being left out.
        string authToken = PlayerPrefs.GetString("auth_token", "");
        form.AddField("auth_token", authToken);

        form.AddField("id_usuario", idUsuario);
        form.AddField("id_premio", idPremio);

        Debug.Log("[InscreverMissaoApi] URL -> " + urlInscreverMissao);
        // Logs only whether a token is present, never its value.
        Debug.Log(
            "[InscreverMissaoApi] id_premio=" + idPremio +
            " | auth_token=" + (string.IsNullOrWhiteSpace(authToken) ? "(vazio)" : "[enviado]")
        );

        using (UnityWebRequest req = UnityWebRequest.Post(urlInscreverMissao, form))
        {
            yield return req.SendWebRequest();

            // Network and HTTP failures reach the caller as "error | HTTP=code" with a null
            // response. For example, a 500 reply gives "... | HTTP=500".
            if (req.result != UnityWebRequest.Result.Success)
            {
                string erroHttp = req.error + " | HTTP=" + req.responseCode;
                Debug.LogError("[InscreverMissaoApi] Erro HTTP: " + erroHttp);
                onDone?.Invoke(false, null, erroHttp);
                yield break;
            }

            string raw = req.downloadHandler.text;
            Debug.Log("[InscreverMissaoApi] Resposta inscrever_missao.php -> " + SecurityLogUtil.Redact(raw));

            InscreverMissaoResponse resp = null;
            try
            {
                resp = JsonUtility.FromJson<InscreverMissaoResponse>(raw);
            }
            catch (System.Exception e)
            {
                Debug.LogError("[InscreverMissaoApi] Erro JSON: " + e.Message);
                onDone?.Invoke(false, null, "Erro a interpretar JSON: " + e.Message);
                yield break;
            }

            if (resp == null)
            {
                onDone?.Invoke(false, null, "Resposta inválida.");
                yield break;
            }

            if (!resp.ok)
            {
                // Tokens insuficientes -> o MissionCardUI abre a ComprarTokensScene
                if (!string.IsNullOrWhiteSpace(resp.msg) &&
                    resp.msg.ToUpperInvariant().Contains("SEM_TOKENS"))
                {
                    onDone?.Invoke(false, resp, "SEM_TOKENS");
                    yield break;
                }

                // Sessão expirada/inválida -> enviar para "Entrar"
                if (AuthSessionGuard.IsAuthError(resp.msg))
                {
                    AuthSessionGuard.ForceLogoutToLogin("A sua sessão expirou. Faça login novamente.");
                    yield break;
                }

                onDone?.Invoke(false, resp, resp.msg);
                yield break;
            }

            // Only reached when ok is true, so the first argument is always true here.
            onDone?.Invoke(resp.ok, resp, resp.msg);
        }
    }
}

[System.Serializable]
public class InscreverMissaoResponse
{
    public bool ok;
    public string msg;

    /// <summary>
    /// Like the other fields, it stays at its default value, 0, when the JSON omits it.
    /// </summary>
    public int numero_tokens;
}
