// Stands in for Unity's rendering types as plain holders: Texture2D (size read from PNG/JPEG data), Sprite,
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

        // Reads the size from PNG (IHDR) or JPEG (SOF) data; false when the data is neither.
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16);
                height = BigEndian(data, 20);
                return true;
            }
            if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name) => new Shader { name = name };


        internal static string NameOf(int id)
        {
            foreach (var p in ids) if (p.Value == id) return p.Key;
            return "#" + id;
        }
    }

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

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; props.SetColor("_Color", Color.white); }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props.values = new Dictionary<string, object>(source.props.values);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string name) => props.values.ContainsKey(MaterialPropertyBlock.Key(name));
        public void SetColor(string name, Color value) => props.SetColor(name, value);
        public Color GetColor(string name) => props.GetColor(name);
    }

    public class Renderer : Component
    {
        Material shared;
        bool ownsInstance;
        MaterialPropertyBlock block = new MaterialPropertyBlock();

        public bool enabled = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        public Material sharedMaterial { get => shared; set { shared = value; ownsInstance = false; } }

        // As Unity: the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownsInstance)
                {
                    shared = shared != null ? new Material(shared) { name = shared.name + " (Instance)" } : new Material((Shader)null);
                    ownsInstance = true;
                }
                return shared;
            }
            set { shared = value; ownsInstance = true; }
        }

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

        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        public static string LayerToName(int layer) => layer >= 0 && layer < builtIn.Length ? builtIn[layer] : "";
    }
}
