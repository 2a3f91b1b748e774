/*
 * Builds the mission list, one MissionCardUI per prize. Start first reuses a valid
 * PremiosRuntimeStore list. Otherwise it checks connectivity and fetches through
 * PremiosApiService, storing the result in the store before building the cards. Each card gets
 * this manager in Setup.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using QUAVITOR.Models;

public class JogarSceneManager : MonoBehaviour
{
    [Header("API")]
    public PremiosApiService premiosApiService;

    [Header("Lista de missões")]
    public Transform content;
    public MissionCardUI cardPrefab;

    [Header("UI")]
    public TMP_Text txtTokens;
    public TMP_Text txtMensagem;

    private void Start()
    {
        AtualizarTxtTokens();
        MostrarMensagem("");

        // Cache de 60 segundos: evita pedir os prémios de cada vez que se volta à cena
        if (PremiosRuntimeStore.TemCacheValida())
        {
            CriarCards(PremiosRuntimeStore.Get());
            return;
        }

        // Checked only after the cache, so a valid cached list still shows without a connection.
        if (!TemInternet())
        {
            MostrarMensagem("Necessita de ter a internet ligada!");
            return;
        }

        PremiosApiService api = PremiosApiService.Instance != null ? PremiosApiService.Instance : premiosApiService;

        if (api == null)
        {
            MostrarMensagem("Erro: PremiosApiService não encontrado.");
            return;
        }

        MostrarMensagem("A carregar missões...");
        StartCoroutine(api.GetPremios(OnPremiosRecebidos));
    }

    /// <summary>
    /// Callback of GetPremios; a failure leaves any existing cards in place and shows the API
    /// message when there is one.
    /// </summary>
    private void OnPremiosRecebidos(bool ok, List<PremioModelDTO> lista, string msg)
    {
        if (!ok || lista == null)
        {
            Debug.LogWarning("[JogarSceneManager] Falha ao carregar prémios: " + msg);
            MostrarMensagem(string.IsNullOrWhiteSpace(msg) ? "Não foi possível carregar as missões." : msg);
            return;
        }

        PremiosRuntimeStore.Set(lista);
        CriarCards(lista);
    }

    private void CriarCards(List<PremioModelDTO> lista)
    {
        if (content == null || cardPrefab == null)
        {
            Debug.LogError("[JogarSceneManager] Falta ligar content/cardPrefab no Inspector.");
            return;
        }

        // Clears every child of content before rebuilding, so cards do not stack; with an empty
        // list the container stays empty and a message is shown.
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }

        if (lista == null || lista.Count == 0)
        {
            MostrarMensagem("Não existem missões disponíveis.");
            return;
        }

        MostrarMensagem("");

        foreach (PremioModelDTO p in lista)
        {
            if (p == null)
                continue;

            MissionCardUI card = Instantiate(cardPrefab, content);
            card.Setup(p, this);
        }
    }

    public bool TemInternet()
    {
        // True when some network route exists (carrier or local network); it does not prove the
        // API answers.
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public void AtualizarTxtTokens()
    {
        if (txtTokens == null)
            return;

        // Shows 0 when the key is absent, as after ForceLogoutToLogin deletes it.
        txtTokens.text = "Tokens: " + PlayerPrefs.GetInt("numero_tokens", 0);
    }

    private void MostrarMensagem(string msg)
    {
        if (txtMensagem != null)
            txtMensagem.text = msg;
    }
}
