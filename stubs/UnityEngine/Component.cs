// Stands in for UnityEngine.Component, Behaviour and MonoBehaviour: components on a GameObject,
// enabled state (OnEnable/OnDisable), coroutines, and the look-ups forwarded to the GameObject.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject attachedTo;

        public GameObject gameObject => attachedTo;
        public Transform transform => attachedTo?.transform;

        public override string name { get => attachedTo != null ? attachedTo.name : base.name; set { if (attachedTo != null) attachedTo.name = value; } }

        public T GetComponent<T>() => attachedTo.GetComponent<T>();
        public T GetComponentInChildren<T>() => attachedTo.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => attachedTo.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => attachedTo.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && !destroyed) UnityHost.SyncBehaviour(mb);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !destroyed && attachedTo != null && attachedTo.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Life-cycle state kept by the player loop.
        internal bool awoken;      // Awake ran
        internal bool live;        // OnEnable ran and OnDisable not yet
        internal bool started;     // Start ran

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (attachedTo == null || !attachedTo.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
    }
}
