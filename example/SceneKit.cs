/*
 * Builders that create GameObjects by name under an optional parent and add standard UI
 * components, so scene code reads like an editor hierarchy. Ui adds a RectTransform, and Text,
 * Button, Input, Toggle and Image build on it. The compound controls put their text in a child
 * named "Text".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    // Small builders for scene objects, as the Unity editor would lay them out.
    public static class SceneKit
    {
        public static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the object's local values, so they are relative to
            // the parent.
            if (parent != null) go.transform.SetParent(parent, false);
            // Deactivated after parenting; the object still exists and is returned.
            if (!active) go.SetActive(false);
            return go;
        }

        public static GameObject Ui(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            if (!active) go.SetActive(false);
            return go;
        }

        public static TMP_Text Text(string name, Transform parent, string text = "")
        {
            var t = Ui(name, parent).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        public static Button Button(string name, Transform parent, string label = null)
        {
            var go = Ui(name, parent);
            go.AddComponent<Image>();
            var b = go.AddComponent<Button>();
            // A null label makes no Text child. The label sits one level down, where
            // GetComponentInChildren finds it.
            if (label != null) Text("Text", go.transform, label);
            return b;
        }

        public static TMP_InputField Input(string name, Transform parent)
        {
            var f = Ui(name, parent).AddComponent<TMP_InputField>();
            // The field's visible text is a child named "Text".
            f.textComponent = Text("Text", f.transform);
            return f;
        }

        public static Toggle Toggle(string name, Transform parent, bool isOn = false)
        {
            var t = Ui(name, parent).AddComponent<Toggle>();
            t.isOn = isOn;
            return t;
        }

        public static Image Image(string name, Transform parent, Sprite sprite = null)
        {
            var i = Ui(name, parent).AddComponent<Image>();
            i.sprite = sprite;
            return i;
        }

        // Blank placeholder art, where a scene holds a sprite.
        public static Sprite BlankSprite(string name = "blank")
        {
            // A fresh 4x4 texture used whole, with its pivot at the centre; the name is what Show
            // prints.
            var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }
}
