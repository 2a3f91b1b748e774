/*
 * Calls the three results endpoints and hands each parsed reply to a callback. A single instance
 * is kept across scene loads through Instance. Each public coroutine builds a form with CriarForm,
 * which adds the stored auth_token, then adds its own ids and delegates to EnviarPost. EnviarPost
 * does the POST, parses the JSON, detects session errors and chooses the callback arguments. The
 * public coroutines differ only in URL, form fields and response type.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[DisallowMultipleComponent]
public class ResultadosApiService : MonoBehaviour
{
    public static ResultadosApiService Instance;

    [Header("API")]
    public string urlGetResultadosPremios = "https://missoes-api.example/api/get_resultados_premios.php";
    public string urlGetResultadosPremio = "https://missoes-api.example/api/get_resultados_premio.php";
    public string urlReivindicarPremio = "https://missoes-api.example/api/reivindicar_premio.php";

    void Awake()
    {
        // The first instance survives scene changes. Later duplicates are destroyed.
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

    // Lista de prémios terminados (ResultadosScene)
    public IEnumerator GetPremiosResultados(
        int idUsuario,
        System.Action<bool, ResultadoPremiosListaResponse, string> onDone)
    {
        // CriarForm must come first so that every request carries auth_token.
        WWWForm form = CriarForm();
        form.AddField("id_usuario", idUsuario);

        yield return EnviarPost(urlGetResultadosPremios, form,
            (ResultadoPremiosListaResponse r) => r.ok,
            (ResultadoPremiosListaResponse r) => r.msg,
            onDone);
    }

    // Ranking / resumo de um prémio (ResultadosScene2)
    public IEnumerator GetResultadosPorPremio(
        int idPremio,
        System.Action<bool, ResultadoPremioResumoApi, string> onDone)
    {
        WWWForm form = CriarForm();
        form.AddField("id_premio", idPremio);
        // The user id comes from PlayerPrefs, not from a parameter, and becomes 0 when no id is
        // stored.
        form.AddField("id_usuario", PlayerPrefs.GetInt("id_usuario", 0));

        yield return EnviarPost(urlGetResultadosPremio, form,
            (ResultadoPremioResumoApi r) => r.ok,
            (ResultadoPremioResumoApi r) => r.msg,
            onDone);
    }

    // Reivindicar um prémio ganho (ResultadosScene2)
    public IEnumerator ReivindicarPremio(
        int idResultado,
        System.Action<bool, ReivindicarPremioResponse, string> onDone)
    {
        WWWForm form = CriarForm();
        form.AddField("id_resultado", idResultado);

        yield return EnviarPost(urlReivindicarPremio, form,
            (ReivindicarPremioResponse r) => r.ok,
            (ReivindicarPremioResponse r) => r.msg,
            onDone);
    }

    /// <summary>
    /// Called by each public method, so the token is read fresh from PlayerPrefs on every request.
    /// </summary>
    private WWWForm CriarForm()
    {
        WWWForm form = new WWWForm();
        form.AddField("auth_token", PlayerPrefs.GetString("auth_token", ""));
        return form;
    }

    /// <summary>
    /// The response types share no base class, so lerOk and lerMsg read their ok and msg fields.
    /// The class constraint lets null be passed to onDone when there is no parsed response.
    /// </summary>
    private IEnumerator EnviarPost<T>(
        string url,
        WWWForm form,
        System.Func<T, bool> lerOk,
        System.Func<T, string> lerMsg,
        System.Action<bool, T, string> onDone) where T : class
    {
        Debug.Log("[ResultadosApiService] URL -> " + url);

        using (UnityWebRequest req = UnityWebRequest.Post(url, form))
        {
            yield return req.SendWebRequest();

            // A failed request reports "error | HTTP=code" with a null response.
            if (req.result != UnityWebRequest.Result.Success)
            {
                string erroHttp = req.error + " | HTTP=" + req.responseCode;
                Debug.LogError("[ResultadosApiService] Erro HTTP: " + erroHttp);
                onDone?.Invoke(false, null, erroHttp);
                yield break;
            }

            string raw = req.downloadHandler.text;
            Debug.Log("[ResultadosApiService] Resposta -> " + SecurityLogUtil.Redact(raw));

            T resp = null;
            try
            {
                resp = JsonUtility.FromJson<T>(raw);
            }
            catch (System.Exception e)
            {
                Debug.LogError("[ResultadosApiService] Erro JSON: " + e.Message);
                onDone?.Invoke(false, null, "Erro a interpretar JSON: " + e.Message);
                yield break;
            }

            if (resp == null)
            {
                onDone?.Invoke(false, null, "Resposta inválida.");
                yield break;
            }

            // msg is read before the ok test, so the same value serves both the session check and
            // the callback.
            string msg = lerMsg(resp);

            // When ok is false, a message that IsAuthError accepts forces a logout and onDone is
            // never called. Any other failure returns the response and its msg.
            if (!lerOk(resp))
            {
                // Sessão expirada/inválida -> enviar para "Entrar"
                if (AuthSessionGuard.IsAuthError(msg))
                {
                    AuthSessionGuard.ForceLogoutToLogin("A sua sessão expirou. Faça login novamente.");
                    yield break;
                }

                onDone?.Invoke(false, resp, msg);
                yield break;
            }

            // Success always reports true together with the server's msg.
            onDone?.Invoke(true, resp, msg);
        }
    }
}
