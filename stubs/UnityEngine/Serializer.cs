// Stand-in for the Unity engine: what its serializer does for Instantiate (clone a GameObject tree,
// copy serialized fields, remap references into the clone) and for new components (null
// serialized strings, arrays, lists and [Serializable] classes become empty values).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static UnityEngine.Object Instantiate(UnityEngine.Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace = false)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
            // An Object that is neither a GameObject nor a Component comes back as the same
            // instance, not a copy. Unity's Instantiate clones such objects, a ScriptableObject
            // for example.
            if (source is null) return original;
            var map = new Dictionary<UnityEngine.Object, UnityEngine.Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map, 0);
            foreach (var pair in map.ToList())
                if (pair.Value is Component to && !(to is Transform)) FillEmpty(to);
            clone.transform.SetParent(parent, worldSpace);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            foreach (var pair in map) if (pair.Value is Component c && !(c is Transform)) Engine.Track(c);
            if (clone.activeInHierarchy) Engine.Activated(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.selfActive = source.selfActive;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.m_LocalPosition = source.transform.m_LocalPosition;
            go.transform.m_LocalRotation = source.transform.m_LocalRotation;
            go.transform.m_LocalScale = source.transform.m_LocalScale;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform.parentTransform = go.transform;
                go.transform.children.Add(childClone.transform);
            }
            return go;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(UnityEngine.Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && Serializable(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t)) return true;
            // The element check recurses, so arrays of arrays and lists of lists count as
            // serializable here. Unity's serializer does not serialize such nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return UserSerializable(t) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static bool UserSerializable(Type t) =>
            t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System") && !t.IsGenericType;

        static void CopyFields(object from, object to, Dictionary<UnityEngine.Object, UnityEngine.Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object v, Dictionary<UnityEngine.Object, UnityEngine.Object> map, int depth)
        {
            if (v == null) return null;
            if (v is UnityEngine.Object o) return map.TryGetValue(o, out var c) ? c : o;
            Type t = v.GetType();
            if (t.IsArray)
            {
                var src = (Array)v;
                var arr = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(CopyValue(src.GetValue(i), map, depth), i);
                return arr;
            }
            if (v is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var item in list) copy.Add(CopyValue(item, map, depth));
                return copy;
            }
            if (v is UnityEngine.Events.UnityEvent e)
            {
                var events = (UnityEngine.Events.UnityEvent)Activator.CreateInstance(t, true);
                e.CopyTo(events, o => (UnityEngine.Object)CopyValue(o, map, depth));
                return events;
            }
            if (t.IsClass && UserSerializable(t) && depth < 10)
            {
                var copy = Activator.CreateInstance(t, true);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }

        /// <summary>Null serialized strings, arrays, lists and [Serializable] classes become empty values.</summary>
        internal static void FillEmpty(object target, int depth = 0)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (t.IsClass && UserSerializable(t) && depth < 10 && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    var value = Activator.CreateInstance(t, true);
                    FillEmpty(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }
    }
}
