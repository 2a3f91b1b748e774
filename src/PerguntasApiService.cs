/*
 * Fetches quiz questions from a web endpoint inside a coroutine and reports the outcome through
 * one callback carrying a success flag, the question list and a message. Awake makes the first
 * instance the shared singleton, which survives scene loads only if it is a root object. Callers
 * must run GetPerguntas with StartCoroutine. A transport error, a JSON parse exception, a null
 * response or ok set to false each end the coroutine early with false and a null list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class PerguntasApiService : MonoBehaviour
{
    public static PerguntasApiService Instance;

    [Header("API")]
    public string getPerguntasUrl = "https://quiz-api.example/api/get_perguntas.php";

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            // ONLY use DontDestroyOnLoad on ROOT objects
            if (this.transform.parent == null)
            {
                DontDestroyOnLoad(this.gameObject);
            }
        }
        else
        {
            // Later copies destroy their whole GameObject, so the first registered instance stays
            // in Instance.
            Destroy(this.gameObject);
        }
    }

    public IEnumerator GetPerguntas(Action<bool, List<PerguntaDTO>, string> onDone)
    {
        Debug.Log("URL get_perguntas final -> " + getPerguntasUrl);

        // The using block disposes the request after onDone has run on every exit path, including
        // the early yield breaks.
        using (UnityWebRequest req = UnityWebRequest.Get(getPerguntasUrl))
        {
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                onDone?.Invoke(false, null, req.error);
                yield break;
            }

            string json = req.downloadHandler.text;
            Debug.Log("Resposta get_perguntas.php -> " + json);

            PerguntasApiResponse resp = null;

            try
            {
                // JsonUtility fills only fields whose names match the JSON keys exactly, so the
                // server must send ok, msg and perguntas.
                resp = JsonUtility.FromJson<PerguntasApiResponse>(json);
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
                onDone?.Invoke(false, null, resp.msg);
                yield break;
            }

            List<PerguntaDTO> perguntas = new List<PerguntaDTO>();
            // A successful response with no perguntas array still gives the caller an empty list
            // rather than null.
            if (resp.perguntas != null)
                perguntas.AddRange(resp.perguntas);

            onDone?.Invoke(true, perguntas, resp.msg);
        }
    }
}

[Serializable]
public class PerguntasApiResponse
{
    public bool ok;
    public string msg;
    public PerguntaDTO[] perguntas;
}
