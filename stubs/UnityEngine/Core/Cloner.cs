// Stand-in for Unity's Instantiate: a deep copy of the serialized state, references into the copied hierarchy remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> Fields = new();

        /// <summary>
        /// Public and [SerializeField] fields of game types; for the stand-in's own types every field
        /// but [NonSerialized] ones, since they hold what the engine would serialize.
        /// </summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (Fields.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Cloner).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !engineType || typeof(Delegate).IsAssignableFrom(f.FieldType) && !engineType) continue;
                    if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField))) list.Add(f);
                }
            }
            list.Reverse();
            return Fields[type] = list.ToArray();
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? pose)
        {
            if (original is ScriptableObject or TextAsset)
            {
                var copy = (Object)Copy(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), false);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sourceRoot = original is Component c ? c.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var rootCopy = CloneHierarchy(sourceRoot, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from) CopyFields(from, pair.Value, map);
            rootCopy.name = sourceRoot.name + "(Clone)";
            Engine.Register(rootCopy);
            rootCopy.awakened = false;
            var t = rootCopy.transform;
            if (parent != null)
            {
                Engine.RemoveRoot(rootCopy);
                t.AttachClone(parent);
                if (pose == null && worldPositionStays)
                {
                    var src = sourceRoot.transform;
                    t.SetPositionAndRotation(src.position, src.rotation);
                }
            }
            if (pose is { } p) t.SetPositionAndRotation(p.position, p.rotation);
            Engine.WakeHierarchy(rootCopy);
            return (Object)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var transform = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            var go = new GameObject(source.name, transform)
            {
                layer = source.layer, tag = source.tag
            };
            if (!source.activeSelf) SetInactive(go);
            map[source] = go;
            map[source.transform] = transform;
            foreach (var component in source.components)
            {
                if (component is Transform) continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
                CloneHierarchy(child.gameObject, map).transform.AttachClone(transform);
            return go;
        }

        private static void SetInactive(GameObject go) =>
            typeof(GameObject).GetField("_activeSelf", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go, false);

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map, true));
        }

        private static object Copy(object value, Dictionary<object, object> map, bool remap)
        {
            switch (value)
            {
                case null: return null;
                case string or Delegate or Type: return value;
                case Object obj when remap:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (map.TryGetValue(value, out var done)) return done;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, true), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (var item in list) copy.Add(Copy(item, map, true));
                return copy;
            }
            if (value is IDictionary or IEnumerable && value is not Object) return value;
            bool serializable = type.IsValueType || type.IsSerializable || value is Object || type.Assembly == typeof(Cloner).Assembly;
            if (!serializable) return value;
            object result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType) map[value] = result;
            foreach (var f in SerializedFields(type)) f.SetValue(result, Copy(f.GetValue(value), map, true));
            return result;
        }
    }
}
