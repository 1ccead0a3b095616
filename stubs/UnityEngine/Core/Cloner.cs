// Stand-in for the engine's serialization rules and Instantiate: which fields are serialized, and
// cloning a hierarchy with its serialized state, remapping references inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>The engine's rules: public or [SerializeField] instance fields (inherited private ones too), not [NonSerialized].</summary>
    internal static class Serialization
    {
        private static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        public static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && IsSerializable(f.FieldType)));
            return cache[type] = list.ToArray();
        }

        public static FieldInfo Field(Type type, string name) => Fields(type).FirstOrDefault(f => f.Name == name);

        private static bool IsEngineBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        public static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers such as int[][] or List<List<int>> pass these checks, though Unity
            // does not serialize nested containers.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return IsSerializableClass(t);
        }

        /// <summary>A [Serializable] class or struct of the game or the stand-ins (not the runtime's own types).</summary>
        public static bool IsSerializableClass(Type t) =>
            !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false) &&
            !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");

        public static object New(Type t) =>
            t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        /// <summary>What a missing string, list or array reads back as ("", empty); null for the rest
        /// (a null [Serializable] class stays null: the game tests such fields for null).</summary>
        public static object Empty(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            // Unity's serializer gives a null [Serializable] class field a new default instance
            // instead; here such a field stays null.
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(t) : null;
        }

        /// <summary>Replaces null strings, lists and arrays of a loaded object with empty ones, as the engine does.</summary>
        public static void Fill(object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (!f.FieldType.IsValueType && f.GetValue(target) == null) f.SetValue(target, Empty(f.FieldType));
        }

        /// <summary>Deep copy of a serialized value; Objects are mapped through map (others kept as they are).</summary>
        public static object Copy(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null) return Empty(type);
            if (value is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            // The value's runtime type is copied, so a subclass held in a base-typed field keeps
            // its type; Unity serializes by the field's declared type and would give back an
            // instance of that type.
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array a) {
                Type et = t.GetElementType();
                Array copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Copy(a.GetValue(i), et, map), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType) {
                Type et = t.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(Copy(item, et, map));
                return copy;
            }
            object result = New(t);
            foreach (FieldInfo f in Fields(t)) f.SetValue(result, Copy(f.GetValue(value), f.FieldType, map));
            return result;
        }
    }

    internal static class Cloner
    {
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            StubEngine.deferDepth++;
            GameObject clone;
            try {
                clone = CloneTree(source, map);
                foreach (var pair in map)
                    if (pair.Key is Component c && !(c is Transform))
                        foreach (FieldInfo f in Serialization.Fields(c.GetType()))
                            f.SetValue(pair.Value, Serialization.Copy(f.GetValue(c), f.FieldType, map));
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform;
                if (parent == null && source.transform.parent != null) {
                    t.localPosition = source.transform.position;
                    t.localRotation = source.transform.rotation;
                }
                if (parent != null) t.SetParent(parent, worldPositionStays);
            } finally {
                StubEngine.deferDepth--;
            }
            StubEngine.AwakePending(clone);
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.layer = source.layer;
            if (!source.activeSelf) go.SetActive(false);
            Transform st = source.transform;
            if (st is RectTransform srt) {
                var rt = (RectTransform)go.AddComponent(typeof(RectTransform));
                rt.rect = srt.rect;
                rt.pivot = srt.pivot;
            }
            Transform t = go.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            map[source] = go;
            map[st] = t;
            foreach (Component c in source.components.Skip(1)) {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                if (copy is MonoBehaviour mb) StubEngine.behaviours.Add(mb);
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
            }
            foreach (Transform child in st.children)
                if (!child.gameObject.destroyed) CloneTree(child.gameObject, map).transform.SetParent(t, false);
            return go;
        }
    }
}
