// Stand-in for UnityEngine.Resources: reads the game's Resources folder (text files load as TextAsset) and
// the assets the host registers under a path (ScriptableObjects a scene would reference).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
  public static class Resources
  {
    static readonly Dictionary<string, Object> sRegistered = new Dictionary<string, Object>();
    static readonly Dictionary<string, TextAsset> sTextCache = new Dictionary<string, TextAsset>();

    /// <summary>The folder the Resources files are read from.</summary>
    public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

    internal static void Reset() { sRegistered.Clear(); sTextCache.Clear(); }

    /// <summary>Host side: makes an asset loadable under a path, as if it sat in a Resources folder.</summary>
    public static void Register(string path, Object asset) { sRegistered[path] = asset; }

    public static Object Load(string path) { return Load(path, typeof(Object)); }
    public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
    public static Object Load(string path, Type systemTypeInstance)
    {
      if (sRegistered.TryGetValue(path, out Object o) && systemTypeInstance.IsInstanceOfType(o)) return o;
      if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return LoadText(path);
      return null;
    }

    public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
    public static Object[] LoadAll(string path, Type systemTypeInstance)
    {
      string prefix = string.IsNullOrEmpty(path) ? "" : path.TrimEnd('/') + "/";
      var found = sRegistered.Where(p => (p.Key == path || p.Key.StartsWith(prefix)) && systemTypeInstance.IsInstanceOfType(p.Value))
        .Select(p => p.Value).ToList();
      if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
      {
        string dir = Path.Combine(Root, path ?? "");
        if (Directory.Exists(dir))
        {
          foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
          {
            string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
            found.Add(LoadText(rel.Substring(0, rel.Length - Path.GetExtension(rel).Length)));
          }
        }
      }
      return found.Where(x => x != null).ToArray();
    }

    static TextAsset LoadText(string path)
    {
      if (sTextCache.TryGetValue(path, out TextAsset cached)) return cached;
      string dir = Path.GetDirectoryName(Path.Combine(Root, path));
      string name = Path.GetFileName(path);
      TextAsset asset = null;
      if (Directory.Exists(dir))
      {
        // A file with any extension loads as a TextAsset here, whereas Unity imports only certain
        // text formats, such as .txt, .json, .bytes or .csv, as TextAssets.
        string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name);
        if (file != null) asset = new TextAsset(File.ReadAllBytes(file)) { name = name };
      }
      sTextCache[path] = asset;
      return asset;
    }
  }

  public class TextAsset : Object
  {
    readonly byte[] mBytes;
    public TextAsset() : this("") { }
    public TextAsset(string text) { mBytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
    internal TextAsset(byte[] bytes) { mBytes = bytes; }
    public string text
    {
      get
      {
        int start = mBytes.Length >= 3 && mBytes[0] == 0xEF && mBytes[1] == 0xBB && mBytes[2] == 0xBF ? 3 : 0;
        return System.Text.Encoding.UTF8.GetString(mBytes, start, mBytes.Length - start);
      }
    }
    public override string ToString() { return text; }
  }
}
