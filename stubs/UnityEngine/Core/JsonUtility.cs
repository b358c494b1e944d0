// Stand-in for UnityEngine.JsonUtility: hands on to Newtonsoft.Json with Unity's rules (public fields and
// [SerializeField] fields, no properties).
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
  public static class JsonUtility
  {
    class UnityFields : DefaultContractResolver
    {
      protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
      {
        // Unlike Unity, fields of a nested class are written even when that class lacks
        // [Serializable], and Newtonsoft handles dictionaries and top-level arrays, which Unity's
        // serializer skips or rejects.
        var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
          .Where(f => !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null));
        return fields.Select(f =>
        {
          JsonProperty p = CreateProperty(f, memberSerialization);
          p.Readable = p.Writable = true;
          return p;
        }).ToList();
      }
    }

    static readonly JsonSerializerSettings sSettings = new JsonSerializerSettings
    {
      ContractResolver = new UnityFields(),
      ObjectCreationHandling = ObjectCreationHandling.Replace,
      ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    };

    public static string ToJson(object obj) { return ToJson(obj, false); }
    public static string ToJson(object obj, bool prettyPrint)
    {
      if (obj == null) return "";
      return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, sSettings);
    }
    public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
    public static object FromJson(string json, Type type)
    {
      if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
      return JsonConvert.DeserializeObject(json, type, sSettings);
    }
    public static void FromJsonOverwrite(string json, object objectToOverwrite)
    {
      if (string.IsNullOrEmpty(json)) return;
      JsonConvert.PopulateObject(json, objectToOverwrite, sSettings);
    }
  }
}
