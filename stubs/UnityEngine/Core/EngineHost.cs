// The host side of the engine stand-in: object registry and lifecycle (Awake, OnEnable, Start, OnDisable,
// OnDestroy), scenes registered as code, and the frame loop that the example or a test drives with Frame().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
  public static class EngineHost
  {
    static readonly List<GameObject> sObjects = new List<GameObject>();
    static readonly List<ScriptableObject> sScriptables = new List<ScriptableObject>();
    static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
    static readonly HashSet<object> sRegistered = new HashSet<object>(ReferenceEqualityComparer.Instance);
    static readonly List<(Object obj, float at)> sDestroyQueue = new List<(Object, float)>();
    static readonly List<Exception> sExceptions = new List<Exception>();

    class BuildScope
    {
      public SceneData scene;         // null: assets (prefabs), never live
      public readonly List<GameObject> created = new List<GameObject>();
      public readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
    }
    static readonly Stack<BuildScope> sScopes = new Stack<BuildScope>();

    /// <summary>Exceptions thrown by scripts (the engine logs them and goes on).</summary>
    public static IReadOnlyList<Exception> Exceptions { get { return sExceptions; } }
    public static bool ThrowOnException { get; set; }

    /// <summary>Seconds of unscaled time per frame.</summary>
    public static float FrameStep { get; set; } = 1f / 30f;

    internal static void ReportException(Exception e)
    {
      sExceptions.Add(e);
      Debug.LogException(e);
      // With ThrowOnException set, the exception is rethrown after logging, which Unity does not
      // do; Unity only logs a script exception and carries on.
      if (ThrowOnException) throw new Exception("Script exception", e);
    }

    /// <summary>Ends everything and starts again empty: objects, scenes, time, input, prefs cache.</summary>
    public static void Reset(string persistentDataPath = null)
    {
      sScopes.Clear();
      DestroyAll();
      sObjects.Clear();
      sScriptables.Clear();
      sBehaviours.Clear();
      sRegistered.Clear();
      sDestroyQueue.Clear();
      sExceptions.Clear();
      Coroutines.Clear();
      SceneRegistry.Reset();
      Time.Reset();
      Input.Reset();
      Resources.Reset();
      if (persistentDataPath != null) Application.persistentDataPath = persistentDataPath;
      PlayerPrefs.Reset();
      Application.Reset();
      // the device's settings as a new start finds them
      Screen.width = 1280; Screen.height = 720;
      QualitySettings.SetQualityLevel(2); QualitySettings.lodBias = 1f;
      AudioListener.volume = 1f; AudioListener.pause = false;
      FrameStep = 1f / 30f;
      UnityEngine.Purchasing.StandInStore.Reset();
      UnityEngine.Advertisements.StandInAds.Reset();
      UnityEngine.Analytics.StandInAnalytics.Reset();
      GooglePlayGames.StandInPlayGames.Reset();
    }

    // ---------------------------------------------------------------- registry

    internal static void RegisterNew(GameObject go)
    {
      if (sScopes.Count > 0)
      {
        BuildScope scope = sScopes.Peek();
        scope.created.Add(go);
        go.mScene = scope.scene;
        if (scope.scene != null) { scope.scene.roots.Add(go); AddObject(go); }
        return;
      }
      go.mLive = true;
      go.mScene = SceneRegistry.SceneForNewObjects();
      go.mScene.roots.Add(go);
      AddObject(go);
    }

    internal static void RegisterNew(ScriptableObject so)
    {
      sScriptables.Add(so);
      if (sScopes.Count > 0) { sScopes.Peek().scriptables.Add(so); return; }
      EnableScriptable(so);
    }

    static void EnableScriptable(ScriptableObject so)
    {
      if (so.mEnabled || so.mDestroyed) return;
      so.mEnabled = true;
      Messages.Call(so, "Awake", null, false);
      Messages.Call(so, "OnEnable", null, false);
    }

    internal static IEnumerable<GameObject> LiveObjects() { return sObjects.Where(g => !g.mDestroyed).ToArray(); }
    internal static IEnumerable<ScriptableObject> LiveScriptableObjects() { return sScriptables.Where(s => !s.mDestroyed).ToArray(); }

    /// <summary>Builds assets (prefabs): objects made inside never get Awake/Start and belong to no scene.</summary>
    public static T BuildAsset<T>(Func<T> build)
    {
      var scope = new BuildScope();
      sScopes.Push(scope);
      T result;
      try { result = build(); }
      finally { sScopes.Pop(); }
      foreach (ScriptableObject so in scope.scriptables) EnableScriptable(so);
      return result;
    }

    /// <summary>A prefab: an asset GameObject (no scene, no lifecycle) that Instantiate copies.</summary>
    public static GameObject Prefab(string name, Action<GameObject> setup = null)
    {
      return BuildAsset(() => { var go = new GameObject(name); setup?.Invoke(go); return go; });
    }

    // ---------------------------------------------------------------- components and activation

    internal static Component AddComponent(GameObject go, Type type)
    {
      if (go.mDestroyed) return null;
      if (type == typeof(Transform)) return go.mTransform;
      foreach (RequireComponentAttribute req in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
      {
        foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
        {
          if (r != null && r != type && !r.IsAbstract && go.GetComponent(r) == null) AddComponent(go, r);
        }
      }
      if (type == typeof(RectTransform))
      {
        if (go.mTransform is RectTransform existing) return existing;
        var rt = new RectTransform { mGameObject = go };
        Transform old = go.mTransform;
        rt.mLocalPosition = old.mLocalPosition; rt.mLocalRotation = old.mLocalRotation; rt.mLocalScale = old.mLocalScale;
        rt.mParent = old.mParent;
        rt.mChildren = old.mChildren;
        foreach (Transform c in rt.mChildren) c.mParent = rt;
        if (old.mParent != null) old.mParent.mChildren[old.mParent.mChildren.IndexOf(old)] = rt;
        go.mComponents[0] = rt;
        go.mTransform = rt;
        old.mDestroyed = true;
        return rt;
      }
      var c2 = (Component)Activator.CreateInstance(type, true);
      c2.mGameObject = go;
      go.mComponents.Add(c2);
      if (c2 is MonoBehaviour mb)
      {
        if (go.mLive) AddBehaviour(mb);
        if (go.mLive && go.activeInHierarchy) AwakeAndEnable(mb);
      }
      return c2;
    }

    static void AwakeAndEnable(MonoBehaviour mb)
    {
      if (mb.mDestroyed) return;
      if (!mb.mAwoken)
      {
        mb.mAwoken = true;
        Messages.Call(mb, "Awake", null, false);
      }
      if (!mb.mDestroyed && mb.enabled && !mb.mOnEnableCalled && mb.gameObject.activeInHierarchy)
      {
        mb.mOnEnableCalled = true;
        Messages.Call(mb, "OnEnable", null, false);
        if (!mb.mStarted) mb.mStartQueued = true;
      }
    }

    internal static void Activate(GameObject go)
    {
      if (!go.mLive || !go.activeInHierarchy) return;
      foreach (Component c in go.mComponents.ToArray())
      {
        if (c is MonoBehaviour mb) AwakeAndEnable(mb);
        else c.EngineActivated();
        if (!go.activeInHierarchy) return;
      }
      foreach (Transform child in go.mTransform.mChildren.ToArray()) Activate(child.mGameObject);
    }

    internal static void Deactivate(GameObject go)
    {
      foreach (Component c in go.mComponents.ToArray())
      {
        if (c is MonoBehaviour mb)
        {
          Coroutines.StopAll(mb);
          if (mb.mOnEnableCalled)
          {
            mb.mOnEnableCalled = false;
            Messages.Call(mb, "OnDisable", null, false);
          }
        }
        else c.EngineDeactivated();
      }
      foreach (Transform child in go.mTransform.mChildren.ToArray())
      {
        if (child.mGameObject.mActiveSelf) Deactivate(child.mGameObject);
      }
    }

    internal static void EnabledChanged(Behaviour b)
    {
      if (!(b is MonoBehaviour mb) || mb.mGameObject == null || !mb.mGameObject.mLive || !mb.mGameObject.activeInHierarchy) return;
      if (mb.enabled) AwakeAndEnable(mb);
      else if (mb.mOnEnableCalled)
      {
        mb.mOnEnableCalled = false;
        Messages.Call(mb, "OnDisable", null, false);
      }
    }

    internal static void Reparent(Transform t, Transform parent)
    {
      GameObject go = t.mGameObject;
      bool was = go.activeInHierarchy;
      if (t.mParent != null) t.mParent.mChildren.Remove(t);
      else go.mScene?.roots.Remove(go);
      t.mParent = parent;
      if (parent != null)
      {
        parent.mChildren.Add(t);
        SetScene(go, parent.mGameObject.mScene);
      }
      else if (go.mScene != null) go.mScene.roots.Add(go);
      if (!go.mLive) return;
      bool now = go.activeInHierarchy;
      if (!was && now) Activate(go);
      else if (was && !now) Deactivate(go);
    }

    static void SetScene(GameObject go, SceneData scene)
    {
      go.mScene = scene;
      foreach (Transform c in go.mTransform.mChildren) SetScene(c.mGameObject, scene);
    }

    internal static void ClonedTree(GameObject root)
    {
      bool unparented = root.mTransform.mParent == null;
      if (sScopes.Count > 0)
      {
        BuildScope scope = sScopes.Peek();
        scope.created.Add(root);
        if (unparented)
        {
          SetScene(root, scope.scene);
          if (scope.scene != null) scope.scene.roots.Add(root);
        }
        return;
      }
      if (unparented)
      {
        SetScene(root, SceneRegistry.SceneForNewObjects());
        root.mScene.roots.Add(root);
      }
      MakeLive(root, true);
    }

    static void MakeLive(GameObject go, bool activate)
    {
      Walk(go, g =>
      {
        g.mLive = true;
        AddObject(g);
        foreach (Component c in g.mComponents) if (c is MonoBehaviour mb) AddBehaviour(mb);
      });
      if (activate && go.activeInHierarchy) Activate(go);
    }

    static void AddObject(GameObject go) { if (sRegistered.Add(go)) sObjects.Add(go); }
    static void AddBehaviour(MonoBehaviour mb) { if (sRegistered.Add(mb)) sBehaviours.Add(mb); }

    static void Walk(GameObject go, Action<GameObject> action)
    {
      action(go);
      foreach (Transform c in go.mTransform.mChildren.ToArray()) Walk(c.mGameObject, action);
    }

    // ---------------------------------------------------------------- destroy

    internal static void ScheduleDestroy(Object obj, float t)
    {
      sDestroyQueue.Add((obj, Time.time + Mathf.Max(0f, t)));
    }

    internal static void DestroyNow(Object obj)
    {
      if (obj == null) return;
      switch (obj)
      {
        case GameObject go: DestroyTree(go); break;
        case Transform t: DestroyTree(t.mGameObject); break;
        case Component c: DestroyComponent(c); break;
        case ScriptableObject so:
          if (so.mEnabled) Messages.Call(so, "OnDisable", null, false);
          Messages.Call(so, "OnDestroy", null, false);
          so.mDestroyed = true;
          sScriptables.Remove(so);
          break;
        default: obj.mDestroyed = true; break;
      }
    }

    static void DestroyComponent(Component c)
    {
      if (c is MonoBehaviour mb)
      {
        Coroutines.StopAll(mb);
        Coroutines.CancelInvoke(mb, null);
        if (mb.mOnEnableCalled) { mb.mOnEnableCalled = false; Messages.Call(mb, "OnDisable", null, false); }
        if (mb.mAwoken) Messages.Call(mb, "OnDestroy", null, false);
      }
      c.mDestroyed = true;
      c.mGameObject?.mComponents.Remove(c);
    }

    static void DestroyTree(GameObject go)
    {
      if (go.mDestroyed) return;
      if (go.mLive && go.activeInHierarchy) Deactivate(go);
      var all = new List<GameObject>();
      Walk(go, all.Add);
      foreach (GameObject g in all)
      {
        foreach (Component c in g.mComponents.ToArray())
        {
          if (c is MonoBehaviour mb)
          {
            Coroutines.StopAll(mb);
            Coroutines.CancelInvoke(mb, null);
            if (mb.mAwoken) Messages.Call(mb, "OnDestroy", null, false);
          }
        }
      }
      Transform t = go.mTransform;
      if (t.mParent != null) t.mParent.mChildren.Remove(t);
      else go.mScene?.roots.Remove(go);
      foreach (GameObject g in all)
      {
        g.mDestroyed = true;
        foreach (Component c in g.mComponents) c.mDestroyed = true;
        Action listeners = g.mDestroyedListeners;
        g.mDestroyedListeners = null;
        listeners?.Invoke();
      }
    }

    static void ProcessDestroys(bool all)
    {
      foreach (var (obj, at) in sDestroyQueue.ToArray())
      {
        if (!all && at > Time.time) continue;
        sDestroyQueue.Remove((obj, at));
        DestroyNow(obj);
      }
      sObjects.RemoveAll(g => g.mDestroyed && sRegistered.Remove(g));
      sBehaviours.RemoveAll(b => b.mDestroyed && sRegistered.Remove(b));
    }

    internal static void KeepOnLoad(GameObject go)
    {
      // A child object is left where it is without any message, while Unity logs a warning that
      // DontDestroyOnLoad works only for root objects.
      if (go.mTransform.mParent != null || go.mScene == null) return;
      go.mScene.roots.Remove(go);
      SceneData ddol = SceneRegistry.DontDestroyOnLoadScene;
      SetScene(go, ddol);
      ddol.roots.Add(go);
    }

    // ---------------------------------------------------------------- scenes

    /// <summary>Registers a scene of the build as code that creates its objects and sets their fields.</summary>
    public static void RegisterScene(string name, int buildIndex, Action build)
    {
      SceneRegistry.Register(name, buildIndex, build);
    }

    /// <summary>Loads a registered scene at once, as the player does with the first scene.</summary>
    public static void LoadFirstScene(int buildIndex = 0)
    {
      SceneRegistry.LoadNow(SceneRegistry.Find(buildIndex), LoadSceneMode.Single, null);
    }

    /// <summary>Loads a registered scene by name at once, as the editor plays the open scene.</summary>
    public static void LoadFirstScene(string name)
    {
      SceneRegistry.LoadNow(SceneRegistry.Find(name), LoadSceneMode.Single, null);
    }

    internal static void LoadSceneObjects(SceneData scene, Action build)
    {
      var scope = new BuildScope { scene = scene };
      sScopes.Push(scope);
      try { build?.Invoke(); }
      catch (Exception e) { ReportException(e); }
      finally { sScopes.Pop(); }
      foreach (ScriptableObject so in scope.scriptables) EnableScriptable(so);
      var created = new HashSet<GameObject>(scope.created);
      foreach (GameObject go in scope.created) MakeLive(go, false);
      foreach (GameObject go in scope.created)
      {
        Transform p = go.mTransform.mParent;
        if (p == null || !created.Contains(p.mGameObject)) Activate(go);
      }
    }

    internal static void UnloadSceneObjects(SceneData scene)
    {
      foreach (GameObject go in scene.roots.ToArray()) DestroyTree(go);
      scene.roots.Clear();
    }

    // ---------------------------------------------------------------- frame loop

    static void RunStarts()
    {
      foreach (MonoBehaviour mb in sBehaviours.ToArray())
      {
        if (!mb.mStartQueued || mb.mDestroyed || !mb.isActiveAndEnabled) continue;
        mb.mStartQueued = false;
        mb.mStarted = true;
        object r = Messages.Call(mb, "Start", null, false);
        if (r is IEnumerator routine && !mb.mDestroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
      }
    }

    static void Broadcast(string message, bool startedOnly = true)
    {
      foreach (MonoBehaviour mb in sBehaviours.ToArray())
      {
        if (mb.mDestroyed || !mb.mOnEnableCalled || (startedOnly && !mb.mStarted)) continue;
        if (!mb.isActiveAndEnabled) continue;
        Messages.Call(mb, message, null, false);
      }
    }

    /// <summary>Runs one frame: FixedUpdate, Update, coroutines, LateUpdate, OnGUI, end of frame.</summary>
    public static void Frame()
    {
      // Each frame moves time on by the fixed FrameStep, while Unity measures each frame's length
      // on the real clock.
      Time.BeginFrame(FrameStep);
      Input.BeginFrame();
      SceneRegistry.ProcessPending();
      RunStarts();
      while (Time.NextFixedStep())
      {
        Broadcast("FixedUpdate");
        Coroutines.Run(Coroutines.Wait.Fixed);
      }
      Time.EndFixedSteps();
      RunStarts();
      Broadcast("Update");
      Coroutines.Run(Coroutines.Wait.NextFrame);
      Broadcast("LateUpdate");
      // OnGUI is called once per frame here, while Unity calls it at least twice a frame, for the
      // layout and repaint events, and again for each input event.
      Broadcast("OnGUI");
      Coroutines.Run(Coroutines.Wait.EndOfFrame);
      ProcessDestroys(false);
      Input.EndFrame();
    }

    public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

    /// <summary>Runs frames until the condition holds; false if it did not within maxFrames.</summary>
    public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
    {
      for (int i = 0; i < maxFrames; i++)
      {
        if (condition()) return true;
        Frame();
      }
      return condition();
    }

    /// <summary>The app goes to the background (true) or comes back (false).</summary>
    public static void SetApplicationPaused(bool paused)
    {
      foreach (MonoBehaviour mb in sBehaviours.ToArray())
      {
        if (!mb.mDestroyed && mb.mAwoken) Messages.Call(mb, "OnApplicationPause", paused, true);
      }
    }

    /// <summary>The app quits: OnApplicationQuit, every loaded object is destroyed, then prefs are written, as the engine does.</summary>
    public static void Quit()
    {
      foreach (MonoBehaviour mb in sBehaviours.ToArray())
      {
        if (!mb.mDestroyed && mb.mAwoken) Messages.Call(mb, "OnApplicationQuit", null, false);
      }
      DestroyAll();
      PlayerPrefs.Save();
    }

    /// <summary>What is still alive ends as it does when the app closes (OnDisable, OnDestroy).</summary>
    static void DestroyAll()
    {
      foreach (GameObject go in sObjects.ToArray()) if (!go.mDestroyed && go.mTransform.mParent == null) DestroyTree(go);
      foreach (ScriptableObject so in sScriptables.ToArray()) if (!so.mDestroyed) DestroyNow(so);
    }
  }
}
