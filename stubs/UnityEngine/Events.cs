// Stand-in for UnityEngine.Events: events with the calls set in prefab data (persistent) and the
// listeners added at run time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        class PersistentCall
        {
            public Object target;
            public string method;
            public string argument;
        }

        readonly List<PersistentCall> _persistent = new List<PersistentCall>();

        internal void AddPersistentCall(Object target, string method, string argument)
        {
            _persistent.Add(new PersistentCall { target = target, method = method, argument = argument });
        }

        internal void CopyPersistentCalls(UnityEventBase source, Func<Object, Object> remap)
        {
            foreach (PersistentCall c in source._persistent)
            {
                _persistent.Add(new PersistentCall { target = remap(c.target), method = c.method, argument = c.argument });
            }
        }

        public int GetPersistentEventCount() { return _persistent.Count; }

        public string GetPersistentMethodName(int index) { return _persistent[index].method; }

        protected void InvokePersistent(object[] dynamicArgs)
        {
            foreach (PersistentCall c in _persistent.ToArray())
            {
                if (c.target == null) continue;
                MethodInfo m = PlayerLoop.Messages(c.target.GetType()).Find(c.method);
                ParameterInfo[] ps = m.GetParameters();
                object[] args = null;
                if (ps.Length == 1)
                {
                    args = c.argument != null
                        ? new[] { ps[0].ParameterType.IsEnum ? Enum.Parse(ps[0].ParameterType, c.argument) : Convert.ChangeType(c.argument, ps[0].ParameterType, CultureInfo.InvariantCulture) }
                        : dynamicArgs;
                }
                try
                {
                    m.Invoke(c.target, args);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        public void Invoke()
        {
            InvokePersistent(null);
            foreach (UnityAction a in _listeners.ToArray()) a();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _listeners.Remove(call); }
        public void RemoveAllListeners() { _listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> a in _listeners.ToArray()) a(arg0);
        }
    }
}
