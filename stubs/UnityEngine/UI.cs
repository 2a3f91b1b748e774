// Stands in for UnityEngine.UI as plain holders of what they show: Graphic, Image, Selectable, Button, Toggle,
// ToggleGroup, Slider, ScrollRect, Canvas. Button presses on OnPointerClick when active and interactable;
// toggles of a group turn the others off.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public ColorBlock colors;

        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // The pointer button is not checked here; Unity's Button presses only on the left
            // button.
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal readonly List<Toggle> toggles = new List<Toggle>();

        /// <summary>
        /// sendCallback is ignored, since no toggle in this stub sends callbacks.
        /// </summary>
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool old = allowSwitchOff;
            allowSwitchOff = true;
            foreach (Toggle t in toggles.ToArray())
                if (t) t.Set(false);
            allowSwitchOff = old;
        }

        internal void NotifyToggleOn(Toggle on)
        {
            foreach (Toggle t in toggles.ToArray())
                if (t && t != on) t.Set(false);
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        ToggleGroup toggleGroup;
        bool on;

        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                if (toggleGroup != null) toggleGroup.toggles.RemoveRef(this);
                toggleGroup = value;
                if (value != null)
                {
                    if (!value.toggles.Contains(this)) value.toggles.Add(this);
                    if (on) value.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn { get => on; set => Set(value); }

        internal void Set(bool value)
        {
            if (on == value) return;
            // As Unity: in an active group that may not be empty, the last toggle on stays on.
            if (toggleGroup != null && toggleGroup.isActiveAndEnabled && isActiveAndEnabled)
            {
                if (!value && !toggleGroup.allowSwitchOff && !toggleGroup.toggles.Exists(t => t && t != this && t.isOn))
                    return;
            }
            on = value;
            if (value && toggleGroup != null && toggleGroup.isActiveAndEnabled && isActiveAndEnabled)
                toggleGroup.NotifyToggleOn(this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        float current;

        public float value
        {
            get => current;
            // The range is fixed to 0..1 here; Unity clamps to minValue..maxValue, which can be
            // changed.
            set => current = Mathf.Clamp01(value);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public float verticalNormalizedPosition = 1f;
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        /// <summary>
        /// Does nothing here; Unity brings the layout and geometry of every canvas up to date.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }
}
