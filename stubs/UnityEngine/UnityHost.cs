// Stands in for Unity's player loop: the host registers scene builders, loads a scene and steps frames
// (FixedUpdate, physics and triggers, Update, coroutines, LateUpdate, deferred Destroy, deferred scene load);
// it also keeps the life-cycle (Awake, OnEnable, Start, OnDisable, OnDestroy) and sends the application messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class UnityHost
    {
        /// <summary>
        /// Every frame lasts 0.05 s and runs FixedUpdate and the physics step exactly once; in
        /// Unity the fixed step is set apart from the frame time (0.02 s by default) and can run
        /// several times or not at all in one frame.
        /// </summary>
        const float FrameTime = 0.05f;

        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, double at)> pendingDestroys = new List<(Object, double)>();
        static string currentScene = "";
        static string pendingLoad;
        static bool building;
        static long orderCounter;
        internal static double timeNow;

        // ---- host API ----

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void LoadFirstScene(string name)
        {
            if (!scenes.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' is not registered."); return; }
            LoadNow(name);
        }

        public static string CurrentScene => currentScene;

        public static void Frame()
        {
            Time.frameCount++;
            timeNow += FrameTime;
            Time.time = (float)timeNow;
            Time.deltaTime = FrameTime;
            Time.fixedDeltaTime = FrameTime;
            Input.BeginFrame();

            RunPhase("FixedUpdate");
            Physics.Step(FrameTime);
            RunPhase("Update");
            Coroutines.RunFrame();
            RunPhase("LateUpdate");

            Input.EndFrame();
            ProcessDestroys();
            if (pendingLoad != null)
            {
                string name = pendingLoad;
                pendingLoad = null;
                LoadNow(name);
            }
        }

        public static void Wait(float seconds)
        {
            double end = timeNow + seconds;
            while (timeNow + 1e-6 < end) Frame();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            Coroutines.running.Clear();
            pendingDestroys.Clear();
            pendingLoad = null;
            building = false;
            currentScene = "";
            timeNow = 0;
            Time.time = 0f;
            Time.frameCount = 0;
            Time.deltaTime = FrameTime;
            Time.fixedDeltaTime = FrameTime;
            Input.ResetAll();
            Physics.ResetAll();
            Application.ResetAll();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public static List<GameObject> SceneRoots()
        {
            var roots = new List<GameObject>();
            foreach (bool ddol in new[] { false, true })
                foreach (GameObject go in objects)
                    if (!go.destroyed && !go.isPrefab && go.transform.parent == null && go.dontDestroyOnLoad == ddol)
                        roots.Add(go);
            return roots;
        }

        public static GameObject MakePrefab(GameObject go)
        {
            MarkPrefab(go);
            return go;
        }

        static void MarkPrefab(GameObject go)
        {
            go.isPrefab = true;
            // Built outside a scene build, it may have been awakened already: it stops taking part in the loop.
            foreach (Component c in go.components)
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    if (mb.live) { mb.live = false; Messages.Send(mb, "OnDisable"); }
                }
            foreach (Transform c in go.transform.children) MarkPrefab(c.gameObject);
        }

        public static void SendApplicationFocus(bool focus) => SendToAll("OnApplicationFocus", focus);
        public static void SendApplicationPause(bool pause) => SendToAll("OnApplicationPause", pause);
        public static void SendApplicationQuit() => SendToAll("OnApplicationQuit");

        // ---- scene loading ----

        internal static void RequestLoad(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            pendingLoad = name;
        }

        static void LoadNow(string name)
        {
            foreach (GameObject root in SceneRoots())
                if (!root.dontDestroyOnLoad) DestroyNow(root);

            currentScene = name;
            building = true;
            try { scenes[name](); }
            catch (Exception e) { Debug.LogError("Building scene " + name + " failed: " + e); }
            finally { building = false; }

            foreach (GameObject root in SceneRoots()) SyncTree(root);
        }

        // ---- registry ----

        internal static long NextOrder() => ++orderCounter;

        internal static void Register(GameObject go)
        {
            go.order = NextOrder();
            objects.Add(go);
        }

        internal static void RegisterBehaviour(MonoBehaviour mb) => behaviours.Add(mb);

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                SyncBehaviour(mb);
            }
        }

        // Objects of the loaded scene, then DontDestroyOnLoad ones, each tree parent first.
        internal static List<GameObject> SceneObjectsInHierarchyOrder()
        {
            var list = new List<GameObject>();
            foreach (GameObject root in SceneRoots()) AddTree(root, list);
            return list;
        }

        static void AddTree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.transform.children) AddTree(c.gameObject, list);
        }

        // ---- life-cycle ----

        // Brings every script of the tree in line with its object's active state and its own enabled flag.
        internal static void SyncTree(GameObject go)
        {
            if (building || go.isPrefab || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb) SyncBehaviour(mb);
            foreach (Transform child in go.transform.children.ToArray())
                SyncTree(child.gameObject);
        }

        internal static void SyncBehaviour(MonoBehaviour mb)
        {
            GameObject go = mb.gameObject;
            if (building || mb.destroyed || go == null || go.isPrefab) return;

            if (go.activeInHierarchy && !mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
                if (mb.destroyed) return;
            }

            bool shouldBeLive = mb.awoken && mb.enabled && go.activeInHierarchy;
            if (shouldBeLive && !mb.live)
            {
                mb.live = true;
                Messages.Send(mb, "OnEnable");
            }
            else if (!shouldBeLive && mb.live)
            {
                mb.live = false;
                Messages.Send(mb, "OnDisable");
            }
            if (!go.activeInHierarchy) Coroutines.StopAll(mb);
        }

        static void RunPhase(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.live || mb.destroyed) continue;
                if (!mb.started)
                {
                    mb.started = true;
                    if (Messages.Send(mb, "Start") is IEnumerator routine && mb.live)
                        mb.StartCoroutine(routine);
                    if (!mb.live || mb.destroyed) continue;
                }
                Messages.Send(mb, message);
            }
        }

        static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.awoken && mb.gameObject.activeInHierarchy)
                    Messages.Send(mb, message, args);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead."); return; }
            pendingDestroys.Add((obj, timeNow + Math.Max(0f, delay)));
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                int i = pendingDestroys.FindIndex(p => p.at <= timeNow + 1e-6);
                if (i < 0) return;
                Object obj = pendingDestroys[i].obj;
                pendingDestroys.RemoveAt(i);
                if (!obj.destroyed) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                AddTree(go, tree);
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb)
                        {
                            Coroutines.StopAll(mb);
                            if (mb.live) { mb.live = false; Messages.Send(mb, "OnDisable"); }
                        }
                foreach (GameObject g in tree)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy");
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                        if (c is MonoBehaviour mb) behaviours.RemoveRef(mb);
                    }
                    g.destroyed = true;
                    objects.RemoveRef(g);
                }
                Transform p = go.transform.parent;
                if (p != null) p.children.RemoveRef(go.transform);
            }
            else obj.destroyed = true;
        }
    }

    // Finds the messages (Awake, Update, OnTriggerEnter...) by name, even private, and caches them per type.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argCount) { found = m; break; }
            cache[key] = found;
            return found;
        }

        // Calls the message if the script has it; an exception is logged as Unity logs it.
        internal static object Send(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Find(mb.GetType(), name, args.Length);
            if (m == null) return null;
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e)
            {
                Debug.LogError((e.InnerException ?? e).ToString(), mb);
                return null;
            }
        }
    }
}
