// Stand-in for the engine's JsonUtility: the engine's serialization rules (Serialization.Fields:
// public and [SerializeField] fields of [Serializable] types, lists and arrays, nested serializable
// types; no properties or dictionaries; engine objects left out here) handed on to Newtonsoft.Json
// through a contract resolver. As the engine does, null strings, lists, arrays and nested objects are written empty,
// fields missing from the JSON keep their defaults, and lists are replaced, not appended to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
            ContractResolver = new EngineRulesResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore
        };

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null)
                return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        /// <summary>The engine's serialized fields, without references to engine objects (not written as JSON here).</summary>
        private static IEnumerable<FieldInfo> JsonFields(Type type) =>
            Serialization.Fields(type).Where(f => !typeof(Object).IsAssignableFrom(f.FieldType.IsArray ? f.FieldType.GetElementType()
                : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : f.FieldType));

        /// <summary>The value the engine writes in place of null (a nested object too).</summary>
        private static object EmptyValue(Type t) => Serialization.Empty(t) ?? Serialization.New(t);

        private class EngineRulesResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                JsonFields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => Serialization.New(objectType);
                contract.DefaultCreatorNonPublic = false;
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var field = (FieldInfo)member;
                property.PropertyName = field.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.ValueProvider = new FieldValues(field);
                return property;
            }
        }

        private class FieldValues : IValueProvider
        {
            private readonly FieldInfo field;

            public FieldValues(FieldInfo field)
            {
                this.field = field;
            }

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                if (value == null)
                    return EmptyValue(field.FieldType);
                if (!(value is IList list) || !list.Contains(null))
                    return value;
                // Null items of a list or array are written as empty items too.
                Type itemType = value is Array ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
                var copy = new object[list.Count];
                for (int i = 0; i < copy.Length; i++)
                    copy[i] = list[i] ?? EmptyValue(itemType);
                return copy;
            }

            public void SetValue(object target, object value) => field.SetValue(target, value);
        }
    }
}
