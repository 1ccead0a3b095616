// Stand-in for the engine's Resources: loads assets and prefabs from JSON files under
// StubEngine.ResourcesPath, cached per path. An asset is {"type", "fields"}; a prefab is an object
// tree {"name", "layer", "active", "position", "rotation", "scale", "rect", "components": [{"type",
// "fields"}], "children"}. A field referring to an object is {"ref": "Child/Path"} inside the
// prefab or {"resource": "Path"}. Prefabs are asset objects (no life cycle); art is a blank
// placeholder named by a string.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static T Load<T>(string path) where T : Object => (T)ByType(LoadFile(path), typeof(T));

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(StubEngine.ResourcesPath, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Path.GetRelativePath(StubEngine.ResourcesPath, f).Replace('\\', '/'))
                .Select(f => ByType(LoadFile(f.Substring(0, f.Length - 5)), typeof(T)) as T)
                .Where(o => o != null).ToArray();
        }

        /// <summary>
        /// Nothing is unloaded and the path cache is kept in this stub, while Unity frees assets
        /// that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        internal static void ClearCache() => cache.Clear();

        private static Object LoadFile(string path)
        {
            if (cache.TryGetValue(path, out Object cached)) return cached;
            string file = Path.Combine(StubEngine.ResourcesPath, path + ".json");
            if (!File.Exists(file)) return null;
            JObject json = JObject.Parse(File.ReadAllText(file));
            string fileName = Path.GetFileName(path);
            if (json["components"] == null && json["children"] == null && json["type"] != null) {
                var asset = ScriptableObject.CreateInstance(FindType((string)json["type"]));
                asset.name = (string)json["name"] ?? fileName;
                cache[path] = asset;
                SetFields(asset, json["fields"] as JObject, null);
                Serialization.Fill(asset);
                return asset;
            }
            var fieldsToSet = new List<(Object, JObject)>();
            GameObject root = BuildNode(json, null, fieldsToSet);
            if (json["name"] == null) root.name = fileName;
            cache[path] = root;
            foreach (var (target, fields) in fieldsToSet) SetFields(target, fields, root);
            foreach (Component c in root.GetComponentsInChildren<Component>(true)) Serialization.Fill(c);
            return root;
        }

        private static GameObject BuildNode(JObject node, Transform parent, List<(Object, JObject)> fieldsToSet)
        {
            GameObject go = StubEngine.CreateAssetObject((string)node["name"] ?? "GameObject");
            go.layer = (int?)node["layer"] ?? 0;
            if (node["rect"] is JArray r) {
                var rt = (RectTransform)go.AddComponent(typeof(RectTransform));
                rt.rect = new Rect((float)r[0], (float)r[1], (float)r[2], (float)r[3]);
            }
            Transform t = go.transform;
            if (parent != null) t.SetParent(parent, false);
            if (node["position"] is JArray p) t.localPosition = Vec(p);
            if (node["rotation"] is JArray e) t.localEulerAngles = Vec(e);
            if (node["scale"] is JArray s) t.localScale = Vec(s);
            if (node["active"] != null && !(bool)node["active"]) go.SetActive(false);
            foreach (JObject c in node["components"] ?? new JArray()) {
                Component component = go.AddComponent(FindType((string)c["type"]));
                if (c["fields"] is JObject fields) fieldsToSet.Add((component, fields));
            }
            foreach (JObject child in node["children"] ?? new JArray()) BuildNode(child, t, fieldsToSet);
            return go;
        }

        private static Vector3 Vec(JArray a) => new Vector3((float)a[0], (float)a[1], a.Count > 2 ? (float)a[2] : 0f);

        private static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type found)) return found;
            found = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(t => t != null).ToArray(); } })
                .Where(t => typeof(Object).IsAssignableFrom(t))
                .OrderBy(t => t.FullName == name ? 0 : 1).FirstOrDefault(t => t.FullName == name || t.Name == name)
                ?? throw new ArgumentException($"Resources: unknown type '{name}'");
            return types[name] = found;
        }

        private static Object ByType(Object obj, Type type)
        {
            if (obj == null || type.IsInstanceOfType(obj)) return obj;
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null) return null;
            return type == typeof(GameObject) ? go : typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        private static void SetFields(object target, JObject fields, GameObject root)
        {
            foreach (var pair in fields ?? new JObject()) {
                FieldInfo f = Serialization.Field(target.GetType(), pair.Key);
                if (f == null) StubEngine.Output?.Invoke($"Resources: no serialized field '{pair.Key}' on {target.GetType().Name}");
                else f.SetValue(target, Convert(pair.Value, f.FieldType, root));
            }
        }

        private static object Convert(JToken token, Type type, GameObject root)
        {
            if (token == null || token.Type == JTokenType.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (token is JObject o && o["ref"] != null) {
                string path = (string)o["ref"];
                Transform found = path == "" ? root?.transform : root?.transform.Find(path);
                if (found == null) StubEngine.Output?.Invoke($"Resources: no object at '{path}' in {root?.name}");
                return found == null ? null : ByType(found.gameObject, type);
            }
            if (token is JObject res && res["resource"] != null) return ByType(LoadFile((string)res["resource"]), type);
            if (token is JObject && Serialization.IsSerializableClass(type)) {
                object value = type == typeof(Color) ? new Color(0, 0, 0, 1) : Serialization.New(type);
                SetFields(value, (JObject)token, root);
                Serialization.Fill(value);
                return value;
            }
            if (type == typeof(AudioClip))
                return token is JObject a ? AudioClip.CreateBlank((string)a["audio"], (float?)a["length"] ?? 1f) : AudioClip.CreateBlank((string)token, 1f);
            if (type == typeof(Sprite)) return Sprite.CreateBlank((string)token);
            if (type == typeof(Material)) return Material.CreateBlank((string)token);
            bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            MethodInfo cast = token is JValue ? type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsPrimitive) : null;
            if (cast != null) return cast.Invoke(null, new[] { token.ToObject(cast.GetParameters()[0].ParameterType) });  // e.g. ObscuredInt from 12
            if (!type.IsArray && !isList) return token.ToObject(type);  // numbers, bools, strings, enums by name
            Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
            foreach (JToken x in (JArray)token) list.Add(Convert(x, et, root));
            if (isList) return list;
            Array array = Array.CreateInstance(et, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
    }
}
