// Stands in for TextMesh Pro as plain holders: TMP_Text (TextMeshProUGUI for UI, TextMeshPro for 3D),
// TMP_InputField and TMP_Dropdown with its change event.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{

    public class TMP_Text : Graphic
    {
        public string text = "";

        public float alpha
        {
            get => color.a;
            set => color = new Color(color.r, color.g, color.b, value);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public TMP_Text textComponent;
        string current = "";

        public string text
        {
            get => current;
            set
            {
                string v = value ?? "";
                // Unity's input field also sends onValueChanged when the text changes; this stub
                // has no such event.
                if (v == current) return;
                current = v;
                if (textComponent != null) textComponent.text = v;
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public TMP_Text captionText;
        int current;

        public int value
        {
            get => current;
            set => Set(value, true);
        }

        void Set(int v, bool notify)
        {
            v = Mathf.Clamp(v, 0, Mathf.Max(0, options.Count - 1));
            if (v == current) return;
            current = v;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(current);
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string t in texts) options.Add(new OptionData(t));
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
                captionText.text = current >= 0 && current < options.Count ? options[current].text : "";
        }
    }
}
