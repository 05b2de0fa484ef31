// Stand-in for Unity's Instantiate: clones an object tree and copies the serialized fields of its
// components (public fields and [SerializeField] ones), pointing references inside the tree at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        public static GameObject CloneTree(GameObject source, Transform parent, bool asAsset = false)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneObjects(source, map);
            clone.name = source.name + (asAsset ? "" : "(Clone)");

            foreach (var pair in map.ToArray())
            {
                Component from = pair.Key as Component;
                if (from != null && !(from is Transform)) CopySerialized(from, (Component)pair.Value, map);
            }

            Transform t = clone.transform;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            else if (!asAsset && source.transform._parent != null)
            {
                // Only the world position is carried over here; Unity also keeps the world
                // rotation, which in this stub stays the source's local rotation.
                t.localPosition = source.transform.position;
            }
            if (!asAsset)
            {
                foreach (GameObject go in PlayerLoop.Subtree(clone)) go._isAsset = false;
                if (parent == null) PlayerLoop.AddRoot(clone);
                if (clone.activeInHierarchy) PlayerLoop.Activate(clone);
            }
            return clone;
        }

        static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
        {
            Transform st = source.transform;
            GameObject go = new GameObject(source.name, true, st is RectTransform);
            go._activeSelf = source._activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            Transform t = go.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            RectTransform srt = st as RectTransform;
            if (srt != null)
            {
                RectTransform rt = (RectTransform)t;
                rt.sizeDelta = srt.sizeDelta;
                rt.anchorMin = srt.anchorMin;
                rt.anchorMax = srt.anchorMax;
                rt.pivot = srt.pivot;
            }
            map[source] = go;
            map[st] = t;

            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc._gameObject = go;
                go._components.Add(cc);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)cc).SetEnabledSilently(b.enabled);
                map[c] = cc;
            }

            foreach (Transform child in st._children)
            {
                GameObject cc = CloneObjects(child.gameObject, map);
                cc.transform._parent = t;
                t._children.Add(cc.transform);
            }
            return go;
        }

        /// <summary>Fields Unity serializes: public ones and [SerializeField] ones, base types included.</summary>
        public static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] result;
            if (_fields.TryGetValue(type, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    bool marked = f.IsDefined(typeof(SerializeField), true);
                    if ((f.IsPublic || marked) && IsSerializableType(f.FieldType)) list.Add(f);
                }
            }
            result = list.ToArray();
            _fields[type] = result;
            return result;
        }

        public static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsSerializable || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopySerialized(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CloneValue(f.GetValue(from), map, depth) ?? DefaultValue(f.FieldType, depth));
            }
        }

        /// <summary>As Unity deserializes: a serialized array, list or plain class is never null.</summary>
        static object DefaultValue(Type t, int depth)
        {
            if (depth > 7 || typeof(Object).IsAssignableFrom(t) || t == typeof(string)) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t.IsClass && !t.IsAbstract)
            {
                object value = Activator.CreateInstance(t, true);
                foreach (FieldInfo f in SerializedFields(t))
                {
                    if (f.GetValue(value) == null) f.SetValue(value, DefaultValue(f.FieldType, depth + 1));
                }
                return value;
            }
            return null;
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, int depth = 0)
        {
            if (value == null) return null;
            Type t = value.GetType();
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) list.Add(CloneValue(item, map));
                return list;
            }
            UnityEventBase ev = value as UnityEventBase;
            if (ev != null)
            {
                UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(t, true);
                copy.CopyPersistentCalls(ev, o => (Object)CloneValue(o, map));
                return copy;
            }
            if (t.IsValueType && !HasReferences(t)) return value;
            object clone = t.IsValueType ? Activator.CreateInstance(t) : Activator.CreateInstance(t, true);
            CopySerialized(value, clone, map, depth + 1);
            return clone;
        }

        static bool HasReferences(Type t)
        {
            return SerializedFields(t).Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferences(f.FieldType)));
        }
    }
}
