// Stands in for UnityEngine.Events: UnityEvent / UnityEvent<T> holding runtime listeners (AddListener,
// RemoveAllListeners, Invoke) and the UnityAction delegates.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();

        // For Instantiate: a fresh event with the same listeners; listeners on an object of the copied
        // hierarchy are re-pointed to its copy.
        internal UnityEventBase CopyWithListeners(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (Delegate d in listeners)
            {
                object target = d.Target;
                object newTarget = target is Object ? remap(target) : target;
                copy.listeners.Add(ReferenceEquals(target, newTarget) ? d : Delegate.CreateDelegate(d.GetType(), newTarget, d.Method));
            }
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (Delegate d in listeners.ToArray()) ((UnityAction)d)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in listeners.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
