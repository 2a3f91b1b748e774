// Stands in for UnityEngine.EventSystems: EventSystem.current (the enabled EventSystem), IPointerClickHandler
// and PointerEventData.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>
        /// Empty here: unlike Unity's EventSystem, no selection is recorded.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) { }

        void OnEnable()
        {
            if (current == null) current = this;
        }

        void OnDisable()
        {
            if (current == this) current = null;
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
