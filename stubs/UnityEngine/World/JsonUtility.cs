// Stand-in for Unity's engine (UnityEngine): JsonUtility.FromJson through Newtonsoft.Json, reading public (and [SerializeField]) fields only.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine {
    /// <summary>
    /// Only reading is offered here; Unity's JsonUtility also writes with ToJson and fills existing
    /// objects with FromJsonOverwrite.
    /// </summary>
    public static class JsonUtility {
        sealed class FieldsOnly : DefaultContractResolver {
            protected override List<MemberInfo> GetSerializableMembers(Type type) {
                var r = new List<MemberInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.IsPublic ? !f.IsDefined(typeof(NonSerializedAttribute), false) : f.IsDefined(typeof(SerializeField), false)) r.Add(f);
                return r;
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms) {
                JsonProperty p = base.CreateProperty(member, ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly(), DateParseHandling = DateParseHandling.None };

        public static T FromJson<T>(string json) => FromJson(json, typeof(T)) is T t ? t : default;

        public static object FromJson(string json, Type type) {
            if (string.IsNullOrEmpty(json)) return null;
            try {
                return JsonConvert.DeserializeObject(json, type, Settings);
            } catch (JsonException e) {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }
}
