/*
 * Gives lazily created shared instances. SpScriptSingleton holds the one instance of T and creates
 * it on demand, while SpScriptGlob components put themselves into it from Awake and take
 * themselves out in OnDestroy. For a MonoBehaviour type, Create only instantiates the prefab or
 * adds the component; the instance field is then filled by that component's Awake calling
 * Register, not by Create.
 */
using System;
using UnityEngine;

namespace Belvatix.Global
{
    /// <summary>
    /// The shared instance of T, made on first use. A glob (an SpScriptGlob) is made from its prefab
    /// "globs/TypeName" under Resources when there is one, else on a new GameObject; any other class
    /// with its constructor.
    /// </summary>
    class SpScriptSingleton<T> where T : class
    {
        private static T _instance;

        public static T sharedInstance
        {
            get
            {
                if (!hasInstance)
                {
                    // Clearing the field drops a destroyed object before a new one is made.
                    _instance = null;
                    Create();
                }
                return _instance;
            }
        }

        public static bool hasInstance
        {
            get
            {
                UnityEngine.Object obj = _instance as UnityEngine.Object;
                // A destroyed Unity object compares equal to null through Unity's overloaded ==,
                // so it counts as absent; a non-Unity instance only needs a non-null reference.
                return _instance != null && (ReferenceEquals(obj, null) || obj != null);
            }
        }

        internal static void Register(T instance)
        {
            _instance = instance;
        }

        internal static void Unregister(T instance)
        {
            // Only the registered instance clears the field, so destroying a second copy leaves
            // the first in place.
            if (ReferenceEquals(_instance, instance))
            {
                _instance = null;
            }
        }

        private static void Create()
        {
            if (typeof(MonoBehaviour).IsAssignableFrom(typeof(T)))
            {
                GameObject prefab = Resources.Load<GameObject>("globs/" + typeof(T).Name);
                if (prefab != null)
                {
                    UnityEngine.Object.Instantiate(prefab);
                }
                else
                {
                    new GameObject(typeof(T).Name).AddComponent(typeof(T));
                }
            }
            else
            {
                // The true argument lets a non-public constructor be used.
                _instance = (T)Activator.CreateInstance(typeof(T), true);
            }
        }
    }

    /// <summary>A MonoBehaviour singleton: DoLoad and DoPostLoad when it is made, DoUpdate each frame, DoOnDestroy at the end.</summary>
    abstract class SpScriptGlob<T> : MonoBehaviour where T : SpScriptGlob<T>
    {
        public static T sharedInstance
        {
            get { return SpScriptSingleton<T>.sharedInstance; }
        }

        public static bool hasInstance
        {
            get { return SpScriptSingleton<T>.hasInstance; }
        }

        protected virtual string goName
        {
            get { return typeof(T).Name; }
        }

        private void Awake()
        {
            // Registering before DoLoad lets DoLoad and DoPostLoad reach sharedInstance without
            // creating a second instance.
            SpScriptSingleton<T>.Register((T)this);
            gameObject.name = goName;
            DontDestroyOnLoad(gameObject);
            DoLoad();
            DoPostLoad();
        }

        private void Update()
        {
            DoUpdate();
        }

        private void OnDestroy()
        {
            DoOnDestroy();
            SpScriptSingleton<T>.Unregister((T)this);
        }

        protected virtual void DoLoad()
        {
        }

        protected virtual void DoPostLoad()
        {
        }

        protected virtual void DoUpdate()
        {
        }

        protected virtual void DoOnDestroy()
        {
        }
    }
}
