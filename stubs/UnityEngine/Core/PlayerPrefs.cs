// Stand-in for UnityEngine.PlayerPrefs: kept in a file under Application.persistentDataPath, written by
// Save() and when the app quits, so a save survives a restart.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
  public static class PlayerPrefs
  {
    class Store
    {
      public Dictionary<string, int> ints = new Dictionary<string, int>();
      public Dictionary<string, float> floats = new Dictionary<string, float>();
      public Dictionary<string, string> strings = new Dictionary<string, string>();
    }

    static Store sStore;

    static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

    static Store Data
    {
      get
      {
        if (sStore == null)
        {
          string path = FilePath;
          sStore = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
        }
        return sStore;
      }
    }

    internal static void Reset() { sStore = null; }

    static void Remove(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }

    public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; }
    public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; }
    public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; }
    public static int GetInt(string key) { return GetInt(key, 0); }
    public static int GetInt(string key, int defaultValue) { return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
    public static float GetFloat(string key, float defaultValue) { return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }
    public static string GetString(string key) { return GetString(key, ""); }
    public static string GetString(string key, string defaultValue) { return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }
    public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }

    public static void Save()
    {
      File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
    }
  }
}
