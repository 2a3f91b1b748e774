// Stands in for Unity's rendering types as plain holders: Texture2D (size read from PNG data), Sprite,
// Renderer/MeshRenderer, Material, MaterialPropertyBlock, Shader, Camera (Camera.main), LayerMask.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from PNG (IHDR) data; false when the data is not PNG.
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16);
                height = BigEndian(data, 20);
                return true;
            }
            return false;
        }

        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is ignored here, while Unity's Sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect };
    }

    public class Shader : Object { }

    // Property values by name; "_Color" and "_BaseColor" are the same main colour.
    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        internal static string Key(string name) => name == "_BaseColor" ? "_Color" : name;

        public bool isEmpty => values.Count == 0;

        public void SetColor(string name, Color value) => values[Key(name)] = value;
        public Color GetColor(string name) => values.TryGetValue(Key(name), out object v) && v is Color c ? c : new Color(0, 0, 0, 0);
    }

    public class Material : Object
    {
        readonly MaterialPropertyBlock props = new MaterialPropertyBlock();

        public Shader shader;

        public bool HasProperty(string name) => props.values.ContainsKey(MaterialPropertyBlock.Key(name));
        public Color GetColor(string name) => props.GetColor(name);
    }

    public class Renderer : Component
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        /// <summary>
        /// Always null in this stub and has no setter; Unity's sharedMaterial can be set and holds
        /// the renderer's material.
        /// </summary>
        public Material sharedMaterial { get; }

        public void GetPropertyBlock(MaterialPropertyBlock properties) =>
            properties.values = new Dictionary<string, object>(block.values);

        public void SetPropertyBlock(MaterialPropertyBlock properties) =>
            block.values = new Dictionary<string, object>(properties?.values ?? new Dictionary<string, object>());
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;

        // The enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in UnityHost.SceneObjectsInHierarchyOrder())
                    if (go.activeInHierarchy && go.tag == "MainCamera")
                        foreach (Camera c in go.GetComponents<Camera>())
                            if (c.enabled) return c;
                return null;
            }
        }
    }

    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Layers from 6 up give an empty string here, while Unity gives the names set in the
        /// project's tag and layer settings.
        /// </summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < builtIn.Length ? builtIn[layer] : "";
    }
}
