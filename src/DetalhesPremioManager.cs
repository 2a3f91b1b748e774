/*
 * Shows one prize's name, description and images. Start takes the prize id from
 * PremioDetalheContext, or else from PlayerPrefs. It looks the id up in the list
 * PremiosRuntimeStore already holds, and calls PremiosApiService (its Instance before the
 * Inspector field) only when the prize is not there. MostrarPremio creates one thumbnail per image
 * URL and loads each sprite through RemoteImageCache into the slot with the same index. Thumbnails
 * call back into MostrarImagem through the index and manager set on their ThumbClickHandler.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using QUAVITOR.Models;

public class DetalhesPremioManager : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text txtNome;
    public TMP_Text txtDescricao;
    public Image imgPrincipal;
    public Button btnVoltar;

    [Header("Miniaturas (prefab: Image + ThumbClickHandler)")]
    public Transform thumbsContent;
    public GameObject thumbPrefab;

    [Header("API")]
    public PremiosApiService premiosApiService;

    /// <summary>
    /// Slot i holds the sprite for the i-th non-blank URL; it stays null until that load succeeds
    /// and also when the load fails.
    /// </summary>
    private Sprite[] sprites = new Sprite[0];
    /// <summary>
    /// Set once any image reaches imgPrincipal, so later loads no longer replace the main image.
    /// </summary>
    private bool imagemPrincipalDefinida = false;

    private void Start()
    {
        if (btnVoltar != null)
        {
            btnVoltar.onClick.RemoveAllListeners();
            btnVoltar.onClick.AddListener(Voltar);
        }

        // The static context wins; zero or below (its default is -1) falls back to the stored key,
        // and zero there too ends in an error.
        int idPremio = PremioDetalheContext.SelectedPremioId;
        if (idPremio <= 0)
            idPremio = PlayerPrefs.GetInt("premio_detalhe_id", 0);

        if (idPremio <= 0)
        {
            MostrarErro("Prémio inválido.");
            return;
        }

        // 1) prémios já carregados na JogarScene
        PremioModelDTO premio = ProcurarPremio(PremiosRuntimeStore.Get(), idPremio);
        if (premio != null)
        {
            MostrarPremio(premio);
            return;
        }

        // 2) senão pede à API de prémios
        PremiosApiService api = PremiosApiService.Instance != null ? PremiosApiService.Instance : premiosApiService;

        if (api == null)
        {
            MostrarErro("Erro: PremiosApiService não encontrado.");
            return;
        }

        if (txtDescricao != null)
            txtDescricao.text = "A carregar prémio...";

        // On success the fetched list replaces PremiosRuntimeStore's contents before the search;
        // on failure the API message is shown when there is one.
        StartCoroutine(api.GetPremios((ok, lista, msg) =>
        {
            if (!ok || lista == null)
            {
                MostrarErro(string.IsNullOrWhiteSpace(msg) ? "Não foi possível carregar o prémio." : msg);
                return;
            }

            PremiosRuntimeStore.Set(lista);

            PremioModelDTO p = ProcurarPremio(lista, idPremio);
            if (p != null)
                MostrarPremio(p);
            else
                MostrarErro("Prémio não encontrado.");
        }));
    }

    private PremioModelDTO ProcurarPremio(List<PremioModelDTO> lista, int idPremio)
    {
        if (lista == null)
            return null;

        return lista.Find(p => p != null && p.id_premio == idPremio);
    }

    private void MostrarErro(string msg)
    {
        Debug.LogWarning("[DetalhesPremioManager] " + msg);

        if (txtNome != null)
            txtNome.text = "";

        if (txtDescricao != null)
            txtDescricao.text = msg;
    }

    private void MostrarPremio(PremioModelDTO premio)
    {
        if (txtNome != null)
            txtNome.text = premio.nome_premio;

        if (txtDescricao != null)
            txtDescricao.text = premio.descricao;

        // URLs that BuildFullImageUrl returns blank are dropped and the rest keep their order: if
        // only imagem1 and imagem4 give one, urls has 2 entries, at indexes 0 and 1.
        List<string> urls = new List<string>();
        foreach (string img in new[] { premio.imagem1, premio.imagem2, premio.imagem3, premio.imagem4, premio.imagem5, premio.imagem6 })
        {
            string url = ApiImageHelper.BuildFullImageUrl(img);
            if (!string.IsNullOrWhiteSpace(url))
                urls.Add(url);
        }

        sprites = new Sprite[urls.Count];

        for (int i = 0; i < urls.Count; i++)
        {
            // Copy of the loop index so each callback writes its own slot.
            int idx = i;
            Image thumb = CriarThumb(idx);

            StartCoroutine(RemoteImageCache.LoadSprite(urls[idx], (sp) =>
            {
                sprites[idx] = sp;

                if (thumb != null)
                {
                    if (sp == null)
                    {
                        // A failed or timed-out load hides its thumbnail; the slot stays null, so
                        // MostrarImagem ignores that index.
                        thumb.gameObject.SetActive(false);
                    }
                    else
                    {
                        thumb.sprite = sp;
                        thumb.preserveAspect = true;
                    }
                }

                // The first sprite to arrive becomes the main image, whatever its index; a sprite
                // already cached arrives inside StartCoroutine, before the next thumbnail is made.
                if (sp != null && !imagemPrincipalDefinida)
                    MostrarImagem(idx);
            }, 10));
        }
    }

    /// <summary>
    /// Returns null when prefab or container is unset, yet the sprites array is still filled; adds
    /// a ThumbClickHandler when the prefab has none.
    /// </summary>
    private Image CriarThumb(int index)
    {
        if (thumbPrefab == null || thumbsContent == null)
            return null;

        GameObject go = Instantiate(thumbPrefab, thumbsContent);

        ThumbClickHandler handler = go.GetComponent<ThumbClickHandler>();
        if (handler == null)
            handler = go.AddComponent<ThumbClickHandler>();

        handler.index = index;
        handler.manager = this;

        return go.GetComponent<Image>();
    }

    /// <summary>
    /// Ignores indexes out of range or not yet loaded.
    /// </summary>
    public void MostrarImagem(int index)
    {
        if (index < 0 || index >= sprites.Length || sprites[index] == null)
            return;

        if (imgPrincipal != null)
        {
            imgPrincipal.sprite = sprites[index];
            imgPrincipal.preserveAspect = true;
        }

        imagemPrincipalDefinida = true;
    }

    private void Voltar()
    {
        // Only the value 1 goes to ResultadosScene2; a missing key or any other value goes to
        // JogarScene. The flag is read here, not cleared.
        if (PlayerPrefs.GetInt("premio_detalhe_voltar_resultados", 0) == 1)
        {
            SceneManager.LoadScene("ResultadosScene2");
            return;
        }

        SceneManager.LoadScene("JogarScene");
    }
}
