// Stands in for UnityEngine.GameObject: components, active state, tag/layer, AddComponent (with RequireComponent),
// GetComponent(s)(InChildren), GameObject.Find (active only) and FindGameObjectWithTag.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool activeSelfFlag = true;
        internal bool isPrefab;
        internal bool dontDestroyOnLoad;
        internal long order;

        /// <summary>
        /// Any string is accepted here, unlike Unity, where setting a tag that is not defined
        /// throws.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Only RectTransform is looked for in the type list; unlike Unity, which adds each
            // listed component, the other types are ignored.
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.attachedTo = this;
            this.components.Add(transformComponent);
            UnityHost.Register(this);
        }

        public Transform transform => transformComponent;

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isPrefab || !activeSelfFlag) return false;
                Transform p = transformComponent.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            UnityHost.SyncTree(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null)
                    AddComponent(req.m_Type0);

            var c = (Component)Activator.CreateInstance(type, true);
            c.attachedTo = this;
            components.Add(c);
            UnityHost.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components)
                if (!c.destroyed && c is T t) list.Add(t);
            foreach (Transform child in go.transformComponent.children)
                Collect(child.gameObject, includeInactive, list);
        }

        // ---- static look-ups (loaded scene and DontDestroyOnLoad objects; never prefabs) ----

        public static GameObject Find(string name)
        {
            foreach (GameObject go in UnityHost.SceneObjectsInHierarchyOrder())
            {
                if (!go.activeInHierarchy) continue;
                if (go.name == name) return go;
            }
            return null;
        }

        /// <summary>
        /// An undefined tag just finds nothing in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in UnityHost.SceneObjectsInHierarchyOrder())
                if (go.activeInHierarchy && go.tag == tag) return go;
            return null;
        }
    }
}
