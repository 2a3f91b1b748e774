/*
 * Asks a web endpoint to cancel a mission session and reports the outcome through a callback. One
 * persistent instance is kept: GetOrCreateInstance finds or creates it, and Awake removes later
 * duplicates. CancelarMissao is a coroutine that callers run with StartCoroutine; it posts the
 * stored auth token, the session token and a reason as a form, then parses the JSON reply.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class CancelarMissaoApi : MonoBehaviour
{
    public static CancelarMissaoApi Instance;

    [Header("API")]
    public string urlCancelarMissao = "https://missoes.example/api/cancelar_missao.php";

    /// <summary>
    /// Checks the cached static first, then searches the scene, and only then builds a new
    /// GameObject that survives scene loads.
    /// </summary>
    public static CancelarMissaoApi GetOrCreateInstance()
    {
        if (Instance != null)
            return Instance;

        Instance = FindFirstObjectByType<CancelarMissaoApi>();

        if (Instance != null)
            return Instance;

        GameObject go = new GameObject("CancelarMissaoApi");
        Instance = go.AddComponent<CancelarMissaoApi>();
        DontDestroyOnLoad(go);

        return Instance;
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            // A second copy destroys its whole GameObject, so the first registered instance keeps
            // serving.
            Destroy(gameObject);
        }
    }

    public IEnumerator CancelarMissao(
        string tokenSessao,
        string motivo,
        Action<bool, CancelarMissaoResponse, string> onDone)
    {
        string authToken = PlayerPrefs.GetString("auth_token", "");

        // Both tokens must be non-blank; otherwise the callback gets false and no request is sent.
        if (string.IsNullOrWhiteSpace(authToken) || string.IsNullOrWhiteSpace(tokenSessao))
        {
            onDone?.Invoke(false, null, "Sessão local inválida.");
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("auth_token", authToken);
        form.AddField("token_sessao", tokenSessao);
        form.AddField("motivo", motivo ?? "Sessão abandonada.");

        using (UnityWebRequest req = UnityWebRequest.Post(urlCancelarMissao, form))
        {
            yield return req.SendWebRequest();

            // Network or HTTP failures report Unity's error text plus the status code, for example
            // "... | HTTP=500".
            if (req.result != UnityWebRequest.Result.Success)
            {
                onDone?.Invoke(false, null, req.error + " | HTTP=" + req.responseCode);
                yield break;
            }

            string json = req.downloadHandler.text;

            CancelarMissaoResponse resp = null;

            try
            {
                resp = JsonUtility.FromJson<CancelarMissaoResponse>(json);
            }
            catch (Exception e)
            {
                onDone?.Invoke(false, null, "Erro JSON: " + e.Message);
                yield break;
            }

            if (resp == null)
            {
                onDone?.Invoke(false, null, "Resposta vazia.");
                yield break;
            }

            // Success follows the server's ok field, and its msg is passed on as the message.
            onDone?.Invoke(resp.ok, resp, resp.msg);
        }
    }

    [Serializable]
    public class CancelarMissaoResponse
    {
        public bool ok;
        public string msg;
        public int id_sessao;
        public int id_premio;
        public bool missao_paga;
        public string erro;
    }
}
