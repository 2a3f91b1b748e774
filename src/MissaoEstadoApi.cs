/*
 * Fetches a user's state for one prize's mission from the server and hands it to a callback. Awake
 * keeps a single instance alive across scene loads, exposed through Instance. GetEstado is a
 * coroutine: it posts the stored auth_token with the user and prize ids and parses the reply into
 * MissaoEstadoResponse. A session error clears the session and loads the login scene instead of
 * calling onDone. There is no special SEM_TOKENS branch here, unlike the registration call.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[DisallowMultipleComponent]
public class MissaoEstadoApi : MonoBehaviour
{
    public static MissaoEstadoApi Instance;

    [Header("API")]
    public string urlGetEstadoMissao = "https://missoes-api.example/api/get_estado_missao.php";

    void Awake()
    {
        // The first instance is kept across scenes. Later duplicates destroy their own GameObject.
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

    public IEnumerator GetEstado(
        int idUsuario,
        int idPremio,
        System.Action<bool, MissaoEstadoResponse, string> onDone)
    {
        WWWForm form = new WWWForm();

        // An absent key is sent as an empty auth_token field.
        string authToken = PlayerPrefs.GetString("auth_token", "");
        form.AddField("auth_token", authToken);

        form.AddField("id_usuario", idUsuario);
        form.AddField("id_premio", idPremio);

        Debug.Log("[MissaoEstadoApi] URL -> " + urlGetEstadoMissao);
        Debug.Log(
            "[MissaoEstadoApi] id_premio=" + idPremio +
            " | auth_token=" + (string.IsNullOrWhiteSpace(authToken) ? "(vazio)" : "[enviado]")
        );

        using (UnityWebRequest req = UnityWebRequest.Post(urlGetEstadoMissao, form))
        {
            yield return req.SendWebRequest();

            // For a transport or HTTP failure, the message combines the request error and the
            // status code, and the response is null.
            if (req.result != UnityWebRequest.Result.Success)
            {
                string erroHttp = req.error + " | HTTP=" + req.responseCode;
                Debug.LogError("[MissaoEstadoApi] Erro HTTP: " + erroHttp);
                onDone?.Invoke(false, null, erroHttp);
                yield break;
            }

            string raw = req.downloadHandler.text;
            Debug.Log("[MissaoEstadoApi] Resposta get_estado_missao.php -> " + SecurityLogUtil.Redact(raw));

            MissaoEstadoResponse resp = null;
            try
            {
                resp = JsonUtility.FromJson<MissaoEstadoResponse>(raw);
            }
            catch (System.Exception e)
            {
                Debug.LogError("[MissaoEstadoApi] Erro JSON: " + e.Message);
                onDone?.Invoke(false, null, "Erro a interpretar JSON: " + e.Message);
                yield break;
            }

            if (resp == null)
            {
                onDone?.Invoke(false, null, "Resposta inválida.");
                yield break;
            }

            // When ok is false, session errors end in a forced logout with no callback. Any other
            // error gives the caller the parsed response with its msg.
            if (!resp.ok)
            {
                // Sessão expirada/inválida -> enviar para "Entrar"
                if (AuthSessionGuard.IsAuthError(resp.msg))
                {
                    AuthSessionGuard.ForceLogoutToLogin("A sua sessão expirou. Faça login novamente.");
                    yield break;
                }

                onDone?.Invoke(false, resp, resp.msg);
                yield break;
            }

            onDone?.Invoke(resp.ok, resp, resp.msg);
        }
    }
}

[System.Serializable]
public class MissaoEstadoResponse
{
    public bool ok;
    public string msg;

    /// <summary>
    /// These flags and counters are copied from the JSON as they are. Any field missing from the
    /// reply stays false or 0, so the caller cannot tell a missing field from a real zero.
    /// </summary>
    public bool inscrito;
    public bool ja_jogou;
    public bool eh_treino_gratis;
    public int tentativas_restantes;
    public int tentativas_usadas;
    public int limite_tentativas_diarias;
    public int numero_tokens;
}
