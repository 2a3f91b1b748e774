// Stands in for Unity's Object.Instantiate: copies a GameObject hierarchy with its components (field by field,
// base classes included) and re-points references that point inside the original to the copies.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Unity can also clone other Object types, such as ScriptableObjects. This stub throws
            // for anything that is neither a GameObject nor a component.
            if (source == null) throw new ArgumentException("Only GameObjects and components can be instantiated by the stand-in.");

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (object o in new List<object>(map.Values))
                if (o is Component c) RemapFields(c, map);

            if (parent != null)
            {
                copy.transformComponent.parentTransform = parent;
                parent.children.Add(copy.transformComponent);
            }

            UnityHost.SyncTree(copy);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = (GameObject)src.ShallowCopy();
            go.components = new List<Component>();
            go.isPrefab = false;
            go.dontDestroyOnLoad = false;
            UnityHost.Register(go);
            map[src] = go;

            foreach (Component c in src.components)
            {
                if (c.destroyed) continue;
                // Every field is shallow-copied, private and non-serialized ones included, whereas
                // Unity copies only serialized data. A List or any other collection field that is
                // not an array stays shared between the original and the clone, while Unity gives
                // the clone its own copy.
                var cc = (Component)c.ShallowCopy();
                cc.attachedTo = go;
                go.components.Add(cc);
                map[c] = cc;
                if (cc is Transform t)
                {
                    t.parentTransform = null;
                    t.children = new List<Transform>();
                    go.transformComponent = t;
                }
                if (cc is MonoBehaviour mb)
                {
                    mb.awoken = mb.live = mb.started = false;
                    UnityHost.RegisterBehaviour(mb);
                }
            }

            foreach (Transform child in src.transformComponent.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transformComponent.parentTransform = go.transformComponent;
                go.transformComponent.children.Add(childCopy.transformComponent);
            }
            return go;
        }

        // The fields a script or UI component declares (the stand-in's own bookkeeping is handled above).
        static List<FieldInfo> FieldsOf(Type type)
        {
            if (fieldCache.TryGetValue(type, out var list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) ||
                    t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(GameObject)) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string))
                        list.Add(f);
            }
            fieldCache[type] = list;
            return list;
        }

        static void RemapFields(object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in FieldsOf(target.GetType()))
            {
                object v = f.GetValue(target);
                object nv = Remap(v, map);
                if (!ReferenceEquals(v, nv)) f.SetValue(target, nv);
            }
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object copy) ? copy : o;
            if (v is UnityEventBase e) return e.CopyWithListeners(d => Remap(d, map));
            if (v is Array arr)
            {
                var na = (Array)arr.Clone();
                if (!arr.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < na.Length; i++) na.SetValue(Remap(arr.GetValue(i), map), i);
                return na;
            }
            return v;
        }
    }
}
