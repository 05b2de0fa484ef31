// Stand-in for the Unity player loop: the scene's root objects, lifecycle messages in Unity's order,
// coroutines, Invoke, deferred Destroy. The host (the start in example/, or a test) calls RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        static readonly List<GameObject> _roots = new List<GameObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> _pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, MessageTable> _messages = new Dictionary<Type, MessageTable>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool quitRequested { get; internal set; }

        /// <summary>Objects of the scene, depth first, inactive ones too.</summary>
        public static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject root in _roots.ToArray())
            {
                foreach (GameObject go in Subtree(root)) yield return go;
            }
        }

        public static IList<GameObject> roots { get { return _roots.ToArray(); } }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Loom.RunQueued();

            List<Behaviour> behaviours = ActiveBehaviours();
            foreach (Behaviour b in behaviours)
            {
                if (b._started || !b.isActiveAndEnabled || b._destroyed) continue;
                b._started = true;
                // Unity runs a Start written as an IEnumerator as a coroutine. Here the call only
                // creates the iterator, the iterator is thrown away and its body never runs.
                Call(b, "Start");
            }
            foreach (Behaviour b in behaviours)
            {
                if (b._started && b.isActiveAndEnabled && !b._destroyed) Call(b, "Update");
            }

            RunCoroutines(false);
            RunInvokes();

            foreach (Behaviour b in ActiveBehaviours())
            {
                if (b._started && b.isActiveAndEnabled && !b._destroyed) Call(b, "LateUpdate");
            }

            RunCoroutines(true);
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>The app goes to the background (true) or comes back (false), as a device sends it.</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (Behaviour b in ActiveBehaviours())
            {
                if (b.isActiveAndEnabled && !b._destroyed) Call(b, "OnApplicationPause", paused);
            }
        }

        /// <summary>Destroys every object and clears the loop (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject root in _roots.ToArray()) DestroyNow(root);
            _roots.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroys.Clear();
            quitRequested = false;
            Input.Reset();
        }

        #region internal

        internal static void AddRoot(GameObject go)
        {
            if (!_roots.Contains(go)) _roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { _roots.Remove(go); }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform._children.ToArray())
            {
                foreach (GameObject sub in Subtree(child.gameObject)) yield return sub;
            }
        }

        static List<Behaviour> ActiveBehaviours()
        {
            List<Behaviour> result = new List<Behaviour>();
            foreach (GameObject go in AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go._components)
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && !b._destroyed) result.Add(b);
                }
            }
            return result;
        }

        internal static MessageTable Messages(Type t)
        {
            MessageTable table;
            if (!_messages.TryGetValue(t, out table))
            {
                table = new MessageTable(t);
                _messages[t] = table;
            }
            return table;
        }

        internal static object Call(Component c, string message, params object[] args)
        {
            try
            {
                return Messages(c.GetType()).Call(c, message, args);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
                return null;
            }
        }

        internal static void AwakeAndEnable(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b == null || b._destroyed) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b._onEnableCalled && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                b._onEnableCalled = true;
                Call(b, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (GameObject sub in Subtree(go).ToArray())
            {
                if (!sub.activeInHierarchy) continue;
                foreach (Component c in sub._components.ToArray())
                {
                    if (sub.activeInHierarchy) AwakeAndEnable(c);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject sub in Subtree(go).ToArray())
            {
                foreach (Component c in sub._components.ToArray())
                {
                    Behaviour b = c as Behaviour;
                    if (b == null) continue;
                    StopOwnCoroutines(b);
                    if (b._onEnableCalled)
                    {
                        b._onEnableCalled = false;
                        Call(b, "OnDisable");
                    }
                }
            }
        }

        internal static void EnableBehaviour(Behaviour b) { AwakeAndEnable(b); }

        internal static void DisableBehaviour(Behaviour b)
        {
            if (!b._onEnableCalled) return;
            b._onEnableCalled = false;
            Call(b, "OnDisable");
        }

        static void StopOwnCoroutines(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb != null) mb.StopAllCoroutines();
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (var pending in _pendingDestroys.ToArray())
            {
                if (pending.Value > Time.time) continue;
                _pendingDestroys.Remove(pending);
                if (pending.Key != null) DestroyNow(pending.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (GameObject sub in Subtree(go).ToArray())
                {
                    foreach (Component c in sub._components.ToArray()) DestroyComponent(c);
                    sub._destroyed = true;
                }
                Transform t = go.transform;
                if (t._parent != null) t._parent._children.Remove(t);
                else _roots.Remove(go);
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    DestroyNow(comp.gameObject);
                    return;
                }
                Behaviour b = comp as Behaviour;
                if (b != null && b._onEnableCalled)
                {
                    b._onEnableCalled = false;
                    StopOwnCoroutines(b);
                    Call(b, "OnDisable");
                }
                DestroyComponent(comp);
                comp.gameObject._components.Remove(comp);
                return;
            }
            obj._destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                StopOwnCoroutines(b);
                CancelInvoke(b as MonoBehaviour, null);
                if (b._awoken) Call(b, "OnDestroy");
            }
            c._destroyed = true;
        }

        #endregion

        #region coroutines

        internal static void StartCoroutine(Coroutine co)
        {
            _coroutines.Add(co);
            Step(co);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co.done)
                {
                    _coroutines.Remove(co);
                    continue;
                }
                if (co.IsReady(endOfFrame)) Step(co);
                if (co.done) _coroutines.Remove(co);
            }
        }

        static void Step(Coroutine co)
        {
            bool hasNext;
            try
            {
                hasNext = co.routine.MoveNext();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                hasNext = false;
            }
            if (co.done) return;
            if (!hasNext)
            {
                co.Finish();
                return;
            }
            object current = co.routine.Current;
            IEnumerator nested = current as IEnumerator;
            if (nested != null && !(current is CustomYieldInstruction))
            {
                co.Wait(co.owner.StartCoroutine(nested));
                return;
            }
            co.Wait(current);
        }

        #endregion

        #region invoke

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            _invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            _invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return _invokes.Any(e => e.owner == (object)owner && e.method == method);
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in _invokes.ToArray())
            {
                if (e.time > Time.time) continue;
                if (e.owner == null)
                {
                    _invokes.Remove(e);
                    continue;
                }
                if (e.repeat > 0f) e.time += e.repeat;
                else _invokes.Remove(e);
                Call(e.owner, e.method);
            }
        }

        #endregion
    }

    /// <summary>The message methods of a type, private ones of its base types included.</summary>
    internal class MessageTable
    {
        readonly Type _type;
        readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

        public MessageTable(Type type) { _type = type; }

        public MethodInfo Find(string name)
        {
            MethodInfo m;
            if (_methods.TryGetValue(name, out m)) return m;
            for (Type t = _type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name);
            }
            _methods[name] = m;
            return m;
        }

        public object Call(object target, string name, params object[] args)
        {
            MethodInfo m = Find(name);
            if (m == null) return null;
            ParameterInfo[] ps = m.GetParameters();
            object[] callArgs = ps.Length == 0 ? null : args.Take(ps.Length).ToArray();
            return m.Invoke(target, callArgs);
        }
    }
}
