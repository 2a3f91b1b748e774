/*
 * Sends an email and password as a POST form to a configurable URL inside a coroutine, parses the
 * JSON reply into LoginResponse and reports the outcome through one callback. Only the first
 * awakened component becomes Instance. It survives scene loads only when it sits at the root of
 * the hierarchy, and any later copy destroys its own GameObject. Login does nothing until it is
 * run with StartCoroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// JsonUtility fills these public fields by matching JSON keys to field names, so a key missing
/// from the reply leaves the field at its default (false, 0 or null).
/// </summary>
[Serializable]
public class LoginResponse
{
    public bool ok;
    public string msg;
    public int id_usuario;
    public string nome;
    public string nickname;
    public string email;
    public int numero_tokens;
    public string auth_token;
    public string sessao_expira_em;
}

public class LoginApiService : MonoBehaviour
{
    public static LoginApiService Instance;

    [Header("API")]
    public string loginUrl = "https://servidor.example/api/login.php";

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            // DontDestroyOnLoad only acts on root GameObjects, so an instance nested under a
            // parent stays tied to its scene.
            if (transform.parent == null)
                DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Each path calls onDone at most once. Network and parse failures pass (false, null, error). A
    /// reply with ok false passes (false, resp, resp.msg), so the caller can still read its fields.
    /// Success passes (true, resp, resp.msg).
    /// </summary>
    public IEnumerator Login(string email, string password, Action<bool, LoginResponse, string> onDone)
    {
        WWWForm form = new WWWForm();
        form.AddField("email", email);
        form.AddField("password", password);

        Debug.Log("URL login.php -> " + SecurityLogUtil.Redact(loginUrl));

        using (UnityWebRequest req = UnityWebRequest.Post(loginUrl, form))
        {
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                onDone?.Invoke(false, null, req.error);
                yield break;
            }

            string json = req.downloadHandler.text;
            Debug.Log("Resposta login.php -> " + SecurityLogUtil.Redact(json));

            LoginResponse resp = null;

            // A parse exception becomes a failure callback instead of escaping the coroutine.
            try
            {
                resp = JsonUtility.FromJson<LoginResponse>(json);
            }
            catch (Exception e)
            {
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
                onDone?.Invoke(false, resp, resp.msg);
                yield break;
            }

            onDone?.Invoke(true, resp, resp.msg);
        }
    }
}
