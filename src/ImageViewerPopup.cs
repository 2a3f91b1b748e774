/*
 * Popup that shows a list of sprites one at a time, with previous and next wrapping around.
 * AbrirLoading opens it empty with a loading text; Abrir then replaces the list and shows the
 * given index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Popup (raiz inativa na cena) para ver as imagens de um prémio
public class ImageViewerPopup : MonoBehaviour
{
    [Header("Refs UI")]
    public Image imagem;
    public TMP_Text txtLoading;
    public Button btnFechar;
    public Button btnAnterior;
    public Button btnSeguinte;

    private Sprite[] sprites = new Sprite[0];
    private int indexAtual = 0;

    /// <summary>
    /// The popup root starts inactive, so Awake, and with it the button wiring, runs on the first
    /// SetActive(true) in AbrirLoading or Abrir.
    /// </summary>
    private void Awake()
    {
        if (btnFechar != null)
        {
            btnFechar.onClick.RemoveAllListeners();
            btnFechar.onClick.AddListener(Fechar);
        }

        if (btnAnterior != null)
        {
            btnAnterior.onClick.RemoveAllListeners();
            // indexAtual is read at click time, not when the listener is added.
            btnAnterior.onClick.AddListener(() => MostrarIndex(indexAtual - 1));
        }

        if (btnSeguinte != null)
        {
            btnSeguinte.onClick.RemoveAllListeners();
            btnSeguinte.onClick.AddListener(() => MostrarIndex(indexAtual + 1));
        }
    }

    public void AbrirLoading()
    {
        gameObject.SetActive(true);

        sprites = new Sprite[0];

        if (imagem != null)
            imagem.enabled = false;

        if (txtLoading != null)
        {
            txtLoading.gameObject.SetActive(true);
            txtLoading.text = "A carregar imagem...";
        }

        AtualizarBotoes();
    }

    public void Abrir(Sprite[] lista, int index)
    {
        gameObject.SetActive(true);

        sprites = lista ?? new Sprite[0];

        if (txtLoading != null)
        {
            // The loading label doubles as the empty-list message: visible only when the list is
            // empty.
            txtLoading.gameObject.SetActive(sprites.Length == 0);
            txtLoading.text = "Sem imagens.";
        }

        MostrarIndex(index);
    }

    public void Fechar()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// With 3 sprites, -1 gives ((-1 % 3) + 3) % 3 = 2 and 3 gives 0; adding Length keeps C#'s
    /// negative remainder from indexing below zero.
    /// </summary>
    private void MostrarIndex(int index)
    {
        if (sprites.Length == 0)
        {
            AtualizarBotoes();
            return;
        }

        // anterior/seguinte dão a volta
        indexAtual = (index % sprites.Length + sprites.Length) % sprites.Length;

        if (imagem != null)
        {
            imagem.sprite = sprites[indexAtual];
            imagem.preserveAspect = true;
            imagem.enabled = true;
        }

        AtualizarBotoes();
    }

    private void AtualizarBotoes()
    {
        // Previous and next are hidden when there are 0 or 1 sprites.
        bool varias = sprites.Length > 1;

        if (btnAnterior != null)
            btnAnterior.gameObject.SetActive(varias);

        if (btnSeguinte != null)
            btnSeguinte.gameObject.SetActive(varias);
    }
}
