// Stands in for UnityEngine.Object: a destroyed object compares equal to null and converts to false;
// Destroy (deferred to the end of the frame), Instantiate, DontDestroyOnLoad and the Find*ByType look-ups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        internal int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        /// <summary>
        /// In this stub, the name of a destroyed object can still be read and set, unlike Unity,
        /// which throws a MissingReferenceException.
        /// </summary>
        public virtual string name { get => objectName; set => objectName = value; }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Unity's "fake null": a destroyed object equals null and converts to false.
        static bool IsNull(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && destroyed;
        }

        public override int GetHashCode() => instanceId;

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            copy.destroyed = false;
            return copy;
        }

        // ---- destroy ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            UnityHost.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.dontDestroyOnLoad = true;
        }

        // ---- instantiate ----

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => Cloner.Instantiate(original, parent);

        // ---- find ----

        public static T FindFirstObjectByType<T>() where T : Object
            => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            foreach (T found in FindAll<T>(findObjectsInactive == FindObjectsInactive.Include))
                return found;
            return null;
        }

        static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in UnityHost.SceneObjectsInHierarchyOrder())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T asT) { yield return asT; continue; }
                foreach (Component c in go.components.ToArray())
                    if (c is T t && !c.destroyed) yield return t;
            }
        }
    }

    // The stand-in's own lists compare by reference: a destroyed Object equals null (and other destroyed ones).
    internal static class RefList
    {
        public static int IndexOfRef<T>(this List<T> list, T item) where T : class
            => list.FindIndex(x => ReferenceEquals(x, item));

        public static void RemoveRef<T>(this List<T> list, T item) where T : class
        {
            int i = list.IndexOfRef(item);
            if (i >= 0) list.RemoveAt(i);
        }
    }
}
