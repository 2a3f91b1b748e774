/*
 * Sends the end-of-mission result to the server as a form POST and reports the parsed outcome
 * through a callback. One persistent component is kept in the static Instance. GetOrCreateInstance
 * finds or creates it, and Awake destroys any duplicates. FinalizarMissao is a coroutine the
 * caller must run with StartCoroutine. It reads the auth token from PlayerPrefs and the eight
 * question and answer slots from MissionAnswerLog, so that log must hold the current run before
 * the call. Results reach the caller through onDone, except on an auth error, where
 * AuthSessionGuard takes over instead.
 */
using System.Globalization;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

[DisallowMultipleComponent]
public class FinalizarMissaoApi : MonoBehaviour
{
    public static FinalizarMissaoApi Instance;

    [Header("API")]
    public string urlFinalizarMissao = "https://missoes-api.example/api/finalizar_missao.php";

    /// <summary>
    /// Field names match the JSON keys exactly because JsonUtility maps by field name; keys absent
    /// from the reply keep their defaults (false, null, 0).
    /// </summary>
    [System.Serializable]
    public class FinalizarMissaoResponse
    {
        public bool ok;
        public string msg;

        public int id_resultado;
        public int id_sessao;
        public int numero_respostas_certas;
        public int numero_pontos_total;
        public int tempo_total;
        public int tentativa_numero;
    }

    /// <summary>
    /// Lookup order is the cached field, then any instance already in the scene, then a new
    /// persistent GameObject; Awake runs inside AddComponent and already sets Instance, so the
    /// later assignment stores the same object.
    /// </summary>
    public static FinalizarMissaoApi GetOrCreateInstance()
    {
        if (Instance != null)
            return Instance;

        Instance = FindFirstObjectByType<FinalizarMissaoApi>();
        if (Instance != null)
            return Instance;

        var go = new GameObject("FinalizarMissaoApi");
        Instance = go.AddComponent<FinalizarMissaoApi>();
        DontDestroyOnLoad(go);

        Debug.Log("[FinalizarMissaoApi] Instância criada automaticamente.");
        return Instance;
    }

    void Awake()
    {
        // The first instance to wake becomes the singleton and survives scene loads; any later
        // copy destroys its whole GameObject.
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

    public IEnumerator FinalizarMissao(
        int idUsuario,
        int idPremio,
        string tokenSessao,
        int respostasCertas,
        int pontosTotais,
        float tempoTotal,
        System.Action<bool, FinalizarMissaoResponse, string> onDone)
    {
        WWWForm form = new WWWForm();

        string authToken = PlayerPrefs.GetString("auth_token", "");
        form.AddField("auth_token", authToken);
        form.AddField("id_premio", idPremio);
        form.AddField("token_sessao", tokenSessao);

        form.AddField("numero_respostas_certas", respostasCertas);
        form.AddField("numero_pontos_total", pontosTotais);
        // Invariant culture forces a dot separator whatever the device locale, so 93.456 is sent
        // as "93.46".
        form.AddField("tempo_total", tempoTotal.ToString("0.00", CultureInfo.InvariantCulture));

        // Envia as 8 perguntas e respostas efetivamente dadas (nesta run)
        for (int i = 0; i < 8; i++)
        {
            // The array index is 0-based while form keys are 1-based, so index 0 becomes
            // id_pergunta1 and resposta_dada1; slots never set since ResetLog send -1.
            int slot = i + 1;
            int idPergunta = MissionAnswerLog.PerguntaIds[i];
            string respostaDada = MissionAnswerLog.RespostasDadas[i];

            // Both keys are always sent for every slot; a null or whitespace-only answer goes as
            // an empty string, so the field is present either way.
            form.AddField("id_pergunta" + slot, idPergunta);

            // Se vier vazio, mando string vazia
            if (!string.IsNullOrWhiteSpace(respostaDada))
                form.AddField("resposta_dada" + slot, respostaDada);
            else
                form.AddField("resposta_dada" + slot, "");
        }

        Debug.Log("[FinalizarMissaoApi] URL -> " + urlFinalizarMissao);
        Debug.Log(
            "[FinalizarMissaoApi] id_premio=" + idPremio +
            " | token_sessao=[REDACTED] | auth_token=" + (string.IsNullOrWhiteSpace(authToken) ? "(vazio)" : "[enviado]")
        );

        using (UnityWebRequest req = UnityWebRequest.Post(urlFinalizarMissao, form))
        {
            yield return req.SendWebRequest();

            // Network or HTTP failures give onDone a null response and the error text with the
            // status code.
            if (req.result != UnityWebRequest.Result.Success)
            {
                string erroHttp = req.error + " | HTTP=" + req.responseCode;
                Debug.LogError("[FinalizarMissaoApi] Erro HTTP: " + erroHttp);
                onDone?.Invoke(false, null, erroHttp);
                yield break;
            }

            string raw = req.downloadHandler.text;
            Debug.Log("[FinalizarMissaoApi] Resposta finalizar_missao.php -> " + SecurityLogUtil.Redact(raw));

            FinalizarMissaoResponse resp = null;
            // JsonUtility throws on malformed text, so the exception becomes a failure callback
            // instead of ending the coroutine with an error.
            try
            {
                resp = JsonUtility.FromJson<FinalizarMissaoResponse>(raw);
            }
            catch (System.Exception e)
            {
                Debug.LogError("[FinalizarMissaoApi] Erro JSON: " + e.Message);
                onDone?.Invoke(false, null, "Erro a interpretar JSON: " + e.Message);
                yield break;
            }

            // Leaving here on a null object lets the lines below read resp fields without further
            // checks.
            if (resp == null)
            {
                onDone?.Invoke(false, null, "Resposta vazia.");
                yield break;
            }

            if (!resp.ok)
            {
                // Sessão expirada/inválida -> enviar para "Entrar"
                if (AuthSessionGuard.IsAuthError(resp.msg))
                {
                    // This branch stops without calling onDone, so a caller waiting on the
                    // callback gets no result for this request.
                    AuthSessionGuard.ForceLogoutToLogin("A sua sessão expirou. Faça login novamente.");
                    yield break;
                }

                onDone?.Invoke(false, resp, resp.msg);
                yield break;
            }

            // Reached only when resp.ok is true, so the first argument is always true here.
            onDone?.Invoke(resp.ok, resp, resp.msg);
        }
    }
}
