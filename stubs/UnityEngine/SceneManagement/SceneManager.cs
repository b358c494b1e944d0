// Stand-in for UnityEngine.SceneManagement: scenes are registered by the host as code (EngineHost.RegisterScene)
// and loaded by name or build index, Single or Additive, raising sceneLoaded as the engine does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
  public enum LoadSceneMode { Single = 0, Additive = 1 }

  internal class SceneData
  {
    public int handle;
    public string name;
    public string path;
    public int buildIndex;
    public bool isLoaded;
    public readonly List<GameObject> roots = new List<GameObject>();
  }

  internal static class SceneRegistry
  {
    internal class Entry { public string name; public int buildIndex; public Action build; }

    static readonly List<Entry> sEntries = new List<Entry>();
    static readonly List<SceneData> sLoaded = new List<SceneData>();
    static readonly Dictionary<int, SceneData> sAll = new Dictionary<int, SceneData>();
    static readonly List<(Entry entry, LoadSceneMode mode, AsyncOperation op)> sPending = new List<(Entry, LoadSceneMode, AsyncOperation)>();
    static SceneData sActive;
    static SceneData sDontDestroy;
    static int sNextHandle;

    public static void Reset()
    {
      sEntries.Clear(); sLoaded.Clear(); sAll.Clear(); sPending.Clear();
      sActive = null; sDontDestroy = null;
      SceneManager.ClearEvents();
    }

    public static void Register(string name, int buildIndex, Action build)
    {
      sEntries.RemoveAll(e => e.name == name);
      sEntries.Add(new Entry { name = name, buildIndex = buildIndex, build = build });
    }

    public static int BuildCount { get { return sEntries.Count(e => e.buildIndex >= 0); } }

    public static Entry Find(int buildIndex)
    {
      Entry e = sEntries.FirstOrDefault(x => x.buildIndex == buildIndex);
      // An unregistered build index throws ArgumentException in this stub; Unity's LoadScene logs
      // an error instead and loads nothing.
      if (e == null) throw new ArgumentException("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings");
      return e;
    }

    public static Entry Find(string name)
    {
      string n = System.IO.Path.GetFileNameWithoutExtension(name);
      Entry e = sEntries.FirstOrDefault(x => x.name == name || x.name == n);
      // An unknown name likewise throws here. Unity logs an error instead, and its LoadSceneAsync
      // returns null rather than an operation.
      if (e == null) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
      return e;
    }

    static SceneData NewScene(string name, int buildIndex)
    {
      // The path is always built from the name under Assets/Scenes, whereas Unity reports the
      // scene asset's real location.
      var s = new SceneData { handle = ++sNextHandle, name = name, buildIndex = buildIndex, path = "Assets/Scenes/" + name + ".unity" };
      sAll[s.handle] = s;
      return s;
    }

    public static SceneData DontDestroyOnLoadScene
    {
      get
      {
        if (sDontDestroy == null) { sDontDestroy = NewScene("DontDestroyOnLoad", -1); sDontDestroy.isLoaded = true; }
        return sDontDestroy;
      }
    }

    public static SceneData SceneForNewObjects()
    {
      if (sActive == null || !sActive.isLoaded)
      {
        sActive = sLoaded.FirstOrDefault();
        if (sActive == null)
        {
          sActive = NewScene("Untitled", -1);
          sActive.isLoaded = true;
          sLoaded.Add(sActive);
        }
      }
      return sActive;
    }

    public static SceneData Get(int handle) { return handle != 0 && sAll.TryGetValue(handle, out var s) ? s : null; }
    public static IReadOnlyList<SceneData> Loaded { get { return sLoaded; } }
    public static SceneData Active { get { return SceneForNewObjects(); } }
    public static void SetActive(SceneData s) { sActive = s; }

    public static AsyncOperation Queue(Entry e, LoadSceneMode mode)
    {
      var op = new AsyncOperation();
      sPending.Add((e, mode, op));
      return op;
    }

    public static void ProcessPending()
    {
      foreach (var p in sPending.ToArray())
      {
        if (!p.op.allowSceneActivation) continue;
        sPending.Remove(p);
        LoadNow(p.entry, p.mode, p.op);
      }
    }

    public static void LoadNow(Entry e, LoadSceneMode mode, AsyncOperation op)
    {
      if (mode == LoadSceneMode.Single)
      {
        foreach (SceneData old in sLoaded.ToArray()) Unload(old);
      }
      SceneData scene = NewScene(e.name, e.buildIndex);
      sLoaded.Add(scene);
      // The active scene changes here without raising activeSceneChanged, which Unity raises when
      // a Single load replaces the active scene.
      if (mode == LoadSceneMode.Single || sActive == null || !sActive.isLoaded || sActive.buildIndex < 0 && sActive.roots.Count == 0) sActive = scene;
      EngineHost.LoadSceneObjects(scene, e.build);
      scene.isLoaded = true;
      SceneManager.RaiseLoaded(scene, mode);
      op?.Complete();
    }

    public static void Unload(SceneData s)
    {
      EngineHost.UnloadSceneObjects(s);
      s.isLoaded = false;
      sLoaded.Remove(s);
      if (sActive == s) sActive = null;
      SceneManager.RaiseUnloaded(s);
    }
  }

  public struct Scene
  {
    readonly int mHandle;
    internal Scene(int handle) { mHandle = handle; }
    SceneData Data { get { return SceneRegistry.Get(mHandle); } }

    public int handle { get { return mHandle; } }
    public string name { get { return Data?.name; } }
    public string path { get { return Data?.path; } }
    public int buildIndex { get { return Data != null ? Data.buildIndex : -1; } }
    public bool isLoaded { get { return Data != null && Data.isLoaded; } }
    public bool IsValid() { return Data != null; }
    public GameObject[] GetRootGameObjects() { return Data == null ? new GameObject[0] : Data.roots.Where(g => !g.mDestroyed).ToArray(); }

    public override bool Equals(object other) { return other is Scene s && s.mHandle == mHandle; }
    public override int GetHashCode() { return mHandle; }
  }

  public static class SceneManager
  {
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
    public static event UnityAction<Scene> sceneUnloaded;
    public static event UnityAction<Scene, Scene> activeSceneChanged;

    internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
    internal static void RaiseLoaded(SceneData s, LoadSceneMode mode) { sceneLoaded?.Invoke(new Scene(s.handle), mode); }
    internal static void RaiseUnloaded(SceneData s) { sceneUnloaded?.Invoke(new Scene(s.handle)); }

    public static int sceneCountInBuildSettings { get { return SceneRegistry.BuildCount; } }

    public static Scene GetActiveScene() { return new Scene(SceneRegistry.Active.handle); }
    public static bool SetActiveScene(Scene scene)
    {
      SceneData s = SceneRegistry.Get(scene.handle);
      if (s == null || !s.isLoaded) return false;
      Scene old = GetActiveScene();
      SceneRegistry.SetActive(s);
      activeSceneChanged?.Invoke(old, scene);
      return true;
    }
    public static Scene GetSceneAt(int index)
    {
      var loaded = SceneRegistry.Loaded;
      // An index out of range gives an invalid default Scene in this stub, where Unity throws an
      // ArgumentException.
      return index >= 0 && index < loaded.Count ? new Scene(loaded[index].handle) : default(Scene);
    }
    public static Scene GetSceneByName(string name)
    {
      SceneData s = SceneRegistry.Loaded.FirstOrDefault(x => x.name == name || x.path == name);
      return s != null ? new Scene(s.handle) : default(Scene);
    }
    public static Scene GetSceneByPath(string scenePath)
    {
      SceneData s = SceneRegistry.Loaded.FirstOrDefault(x => x.path == scenePath || x.name == System.IO.Path.GetFileNameWithoutExtension(scenePath ?? ""));
      return s != null ? new Scene(s.handle) : default(Scene);
    }

    public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { SceneRegistry.Queue(SceneRegistry.Find(sceneBuildIndex), mode); }
    public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
    public static void LoadScene(string sceneName, LoadSceneMode mode) { SceneRegistry.Queue(SceneRegistry.Find(sceneName), mode); }
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return SceneRegistry.Queue(SceneRegistry.Find(sceneName), mode); }
  }
}
