/*
 * Opens a mission session on the server and hands the parsed reply to a callback. Before the
 * request, any session MissionSessionRuntime reports as active is cancelled through
 * CancelarMissaoApi. It is cleared locally only if that cancel succeeds; a failed cancel is logged
 * and the new start goes ahead anyway. The singleton handling mirrors FinalizarMissaoApi: a cached
 * static Instance, then a scene search, then a new persistent GameObject, with Awake destroying
 * duplicates. The coroutine stores nothing from the reply, so token_sessao and id_sessao reach the
 * caller only through onDone.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[DisallowMultipleComponent]
public class IniciarMissaoApi : MonoBehaviour
{
    public static IniciarMissaoApi Instance;

    [Header("API")]
    public string urlIniciarMissao = "https://missoes-api.example/api/iniciar_missao.php";

    /// <summary>
    /// Field names must match the JSON keys, since JsonUtility maps by name; keys missing from the
    /// reply leave false, null or 0.
    /// </summary>
    [System.Serializable]
    public class IniciarMissaoResponse
    {
        public bool ok;
        public string msg;

        public int id_sessao;
        public string token_sessao;
        public int id_premio;
        public int id_usuario;
        public bool reutilizada;
        public bool sessao_antiga_cancelada;
        public string data_inicio_servidor;
    }

    /// <summary>
    /// Returns the cached instance, else one found in the scene, else a new GameObject kept across
    /// scene loads.
    /// </summary>
    public static IniciarMissaoApi GetOrCreateInstance()
    {
        if (Instance != null)
            return Instance;

        Instance = FindFirstObjectByType<IniciarMissaoApi>();
        if (Instance != null)
            return Instance;

        var go = new GameObject("IniciarMissaoApi");
        Instance = go.AddComponent<IniciarMissaoApi>();
        DontDestroyOnLoad(go);

        Debug.Log("[IniciarMissaoApi] Instância criada automaticamente.");
        return Instance;
    }

    /// <summary>
    /// The first instance to wake is kept and persisted; later copies destroy their GameObject.
    /// </summary>
    void Awake()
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

    public IEnumerator IniciarMissao(
        int idUsuario,
        int idPremio,
        System.Action<bool, IniciarMissaoResponse, string> onDone)
    {
        // Se ficou uma sessão pendente de uma run anterior, cancela no backend antes da nova.
        MissionSessionRuntime.EnsureLoaded();

        // This check comes after EnsureLoaded and decides whether the old TokenSessao must be
        // cancelled before a new start is requested.
        if (MissionSessionRuntime.HasActiveSession())
        {
            // These locals, captured by the lambda, carry the cancel result out of the nested
            // coroutine; cancelDone stays false if the callback never ran, which counts as failure
            // below.
            bool cancelDone = false;
            bool cancelOk = false;
            string cancelMsg = "";

            // Yielding on StartCoroutine suspends this coroutine until the cancel finishes; the
            // nested iterator runs on this component, so it stops if this object is destroyed.
            yield return StartCoroutine(
                CancelarMissaoApi.GetOrCreateInstance().CancelarMissao(
                    MissionSessionRuntime.TokenSessao,
                    "Sessão antiga cancelada automaticamente antes de iniciar nova missão.",
                    (ok, resp, msg) =>
                    {
                        cancelDone = true;
                        cancelOk = ok;
                        cancelMsg = msg;
                    }
                )
            );

            // Local session state is cleared only on a confirmed cancel; on failure it stays as it
            // was and the start request is still sent.
            if (cancelDone && cancelOk)
            {
                Debug.Log("[IniciarMissaoApi] Sessão antiga cancelada automaticamente: " + cancelMsg);
                MissionSessionRuntime.Clear();
            }
            else
            {
                Debug.LogWarning("[IniciarMissaoApi] Não foi possível cancelar sessão pendente antes de iniciar nova missão: " + cancelMsg);
            }
        }

        WWWForm form = new WWWForm();

        string authToken = PlayerPrefs.GetString("auth_token", "");
        form.AddField("auth_token", authToken);

        form.AddField("id_premio", idPremio);
        // origem_inicio is the same fixed value on every start request.
        form.AddField("origem_inicio", "Unity");

        Debug.Log("[IniciarMissaoApi] URL -> " + urlIniciarMissao);
        Debug.Log(
            "[IniciarMissaoApi] id_premio=" + idPremio +
            " | auth_token=" + (string.IsNullOrWhiteSpace(authToken) ? "(vazio)" : "[enviado]")
        );

        using (UnityWebRequest req = UnityWebRequest.Post(urlIniciarMissao, form))
        {
            yield return req.SendWebRequest();

            // Network or HTTP failure calls onDone with a null response and the error text plus
            // status code.
            if (req.result != UnityWebRequest.Result.Success)
            {
                string erroHttp = req.error + " | HTTP=" + req.responseCode;
                Debug.LogError("[IniciarMissaoApi] Erro HTTP: " + erroHttp);
                onDone?.Invoke(false, null, erroHttp);
                yield break;
            }

            string raw = req.downloadHandler.text;
            Debug.Log("[IniciarMissaoApi] Resposta iniciar_missao.php -> " + SecurityLogUtil.Redact(raw));

            IniciarMissaoResponse resp = null;
            // Malformed JSON throws here; catching it turns the error into a failure callback.
            try
            {
                resp = JsonUtility.FromJson<IniciarMissaoResponse>(raw);
            }
            catch (System.Exception e)
            {
                Debug.LogError("[IniciarMissaoApi] Erro JSON: " + e.Message);
                onDone?.Invoke(false, null, "Erro a interpretar JSON: " + e.Message);
                yield break;
            }

            if (resp == null)
            {
                onDone?.Invoke(false, null, "Resposta vazia.");
                yield break;
            }

            // When AuthSessionGuard.IsAuthError returns true, the method exits without calling
            // onDone, so callers get no callback for that request.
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

            // Only reached with resp.ok true, so success is always reported as true here.
            onDone?.Invoke(resp.ok, resp, resp.msg);
        }
    }
}
