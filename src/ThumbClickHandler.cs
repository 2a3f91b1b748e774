/*
 * Forwards a pointer click on this object to its manager's MostrarImagem, passing the configured
 * index.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ThumbClickHandler : MonoBehaviour, IPointerClickHandler
{
    public DetalhesPremioManager manager;
    public int index;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (manager != null)
            manager.MostrarImagem(index);
    }
}
