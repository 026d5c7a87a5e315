// Stand-in for UnityEngine.Events: UnityEvent and its generic forms. Listeners are kept as delegates, so
// Instantiate can point a listener whose target lies inside a cloned hierarchy at the clone.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Instantiate copies these listeners into the clone, pointed at its objects; in Unity,
        /// listeners added with AddListener are not serialized, so a clone has only the persistent
        /// ones set in the Inspector.
        /// </summary>
        List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate d) => listeners.Add(d);

        /// <summary>Takes one copy of the listener away.</summary>
        protected void Remove(Delegate d)
        {
            int i = listeners.FindIndex(l => l.Equals(d));
            if (i >= 0) listeners.RemoveAt(i);
        }

        protected void Call(params object[] args)
        {
            foreach (var l in listeners.ToList())
            {
                if (l.Target is Object o && o == null) continue;
                try
                {
                    l.DynamicInvoke(args);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Call();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Call(arg0);
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => Call(arg0, arg1);
    }
}
