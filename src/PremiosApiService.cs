/*
 * Fetches the prize list with a GET request, parses it into PremiosApiResponse and hands a cleaned
 * list of PremioModelDTO to a callback. A failure passes a null list and a message, which falls
 * back to fixed text when the network or server supplies none. It uses the same singleton handling
 * as the login service: the first instance is kept, it persists only at the root, and duplicates
 * are destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using QUAVITOR.Models;

public class PremiosApiService : MonoBehaviour
{
    public static PremiosApiService Instance;

    [Header("API")]
    public string getPremiosUrl = "https://servidor.example/api/get_premios.php";

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;

            if (transform.parent == null)
                DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public IEnumerator GetPremios(Action<bool, List<PremioModelDTO>, string> onDone)
    {
        Debug.Log("URL get_premios final -> " + getPremiosUrl);

        using UnityWebRequest req = UnityWebRequest.Get(getPremiosUrl);
        // The timeout is in seconds. When it expires, result is not Success and the network-error
        // branch runs.
        req.timeout = 20;

        yield return req.SendWebRequest();

        if (req.result != UnityWebRequest.Result.Success)
        {
            string err = string.IsNullOrWhiteSpace(req.error)
                ? "Falha de rede ao carregar prémios."
                : req.error;

            onDone?.Invoke(false, null, err);
            yield break;
        }

        string json = req.downloadHandler.text;
        Debug.Log("Resposta get_premios.php -> " + json);

        // An empty or whitespace body is reported as its own failure before parsing is attempted.
        if (string.IsNullOrWhiteSpace(json))
        {
            onDone?.Invoke(false, null, "Resposta vazia da API de prémios.");
            yield break;
        }

        PremiosApiResponse parsed = null;

        try
        {
            parsed = JsonUtility.FromJson<PremiosApiResponse>(json);
        }
        catch (Exception e)
        {
            onDone?.Invoke(false, null, "Erro a interpretar JSON: " + e.Message);
            yield break;
        }

        if (parsed == null)
        {
            onDone?.Invoke(false, null, "Resposta inválida.");
            yield break;
        }

        if (!parsed.ok)
        {
            onDone?.Invoke(false, null, string.IsNullOrWhiteSpace(parsed.msg) ? "Falha ao carregar prémios." : parsed.msg);
            yield break;
        }

        // Null entries are dropped and a missing array gives an empty list, so a success always
        // carries a non-null list. For example, [a, null, b] becomes [a, b].
        List<PremioModelDTO> result = new List<PremioModelDTO>();

        if (parsed.premios != null)
        {
            foreach (PremioModelDTO p in parsed.premios)
            {
                if (p != null)
                    result.Add(p);
            }
        }

        onDone?.Invoke(true, result, string.IsNullOrWhiteSpace(parsed.msg) ? "Prémios carregados." : parsed.msg);
    }
}

/// <summary>
/// Matches the reply's object shape (ok, msg, premios), since JsonUtility needs an object at the
/// top level rather than a bare array.
/// </summary>
[Serializable]
public class PremiosApiResponse
{
    public bool ok;
    public string msg;
    public PremioModelDTO[] premios;
}
