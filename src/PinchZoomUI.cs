/*
 * Resets zoom and pan of content, falling back to this object's RectTransform: scale 1 and
 * anchored position zero.
 */
using UnityEngine;

public class PinchZoomUI : MonoBehaviour
{
    [Header("Conteúdo a fazer zoom (por defeito este objeto)")]
    public RectTransform content;

    // Volta ao tamanho e posição originais
    public void ResetZoom()
    {
        if (content == null)
            content = transform as RectTransform;

        if (content == null)
            return;

        content.localScale = Vector3.one;
        content.anchoredPosition = Vector2.zero;
    }
}
