// Stand-in for UnityEngine.GameObject: components, activation, tags and layers, messages, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
  public sealed class GameObject : Object
  {
    [NonSerialized] internal Transform mTransform;
    [NonSerialized] internal List<Component> mComponents = new List<Component>();
    [NonSerialized] internal bool mActiveSelf = true;
    [NonSerialized] internal SceneData mScene;
    // false while the object is an asset (prefab) or still being built by a scene or Instantiate
    [NonSerialized] internal bool mLive;
    [NonSerialized] internal Action mDestroyedListeners;
    [NonSerialized] string mTag = "Untagged";
    /// <summary>
    /// Any integer is accepted as a layer here, while Unity logs an error for a layer outside 0 to
    /// 31.
    /// </summary>
    [NonSerialized] public int layer;
    [NonSerialized] public bool isStatic;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, true) { }
    public GameObject(string name, params Type[] components) : this(name, true)
    {
      foreach (Type t in components) AddComponent(t);
    }

    internal GameObject(string name, bool register)
    {
      this.name = name;
      mTransform = new Transform();
      mTransform.mGameObject = this;
      mComponents.Add(mTransform);
      if (register) EngineHost.RegisterNew(this);
    }

    public Transform transform { get { return mTransform; } }
    public GameObject gameObject { get { return this; } }
    public Scene scene { get { return mScene != null ? new Scene(mScene.handle) : default(Scene); } }

    /// <summary>
    /// Any string is accepted as a tag and null becomes Untagged, while Unity throws for a tag that
    /// is not defined in the project.
    /// </summary>
    public string tag { get { return mTag; } set { mTag = value ?? "Untagged"; } }
    /// <summary>
    /// This only compares the strings, so an undefined tag simply gives false, where Unity logs an
    /// error for it.
    /// </summary>
    public bool CompareTag(string tag) { return mTag == tag; }

    public bool activeSelf { get { return mActiveSelf; } }
    public bool activeInHierarchy
    {
      get
      {
        if (mDestroyed || !mActiveSelf) return false;
        Transform p = mTransform.mParent;
        return p == null || p.mGameObject.activeInHierarchy;
      }
    }

    public void SetActive(bool value)
    {
      if (mActiveSelf == value || mDestroyed) return;
      bool was = activeInHierarchy;
      mActiveSelf = value;
      bool now = activeInHierarchy;
      if (!mLive) return;
      if (!was && now) EngineHost.Activate(this);
      else if (was && !now) EngineHost.Deactivate(this);
    }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
    public Component AddComponent(Type type) { return EngineHost.AddComponent(this, type); }

    public T GetComponent<T>()
    {
      foreach (Component c in mComponents) if (!c.mDestroyed && c is T t) return t;
      return default(T);
    }
    public Component GetComponent(Type type)
    {
      foreach (Component c in mComponents) if (!c.mDestroyed && type.IsInstanceOfType(c)) return c;
      return null;
    }
    public Component GetComponent(string type)
    {
      foreach (Component c in mComponents) if (!c.mDestroyed && c.GetType().Name == type) return c;
      return null;
    }
    public T[] GetComponents<T>() { return mComponents.Where(c => !c.mDestroyed).OfType<T>().ToArray(); }

    public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
    public T GetComponentInChildren<T>(bool includeInactive)
    {
      foreach (T t in GetComponentsInChildren<T>(includeInactive)) return t;
      return default(T);
    }
    public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
      var list = new List<T>();
      CollectChildren(this, includeInactive, list);
      return list.ToArray();
    }

    static void CollectChildren<T>(GameObject go, bool includeInactive, List<T> list)
    {
      if (!includeInactive && !go.activeInHierarchy) return;
      foreach (Component c in go.mComponents) if (!c.mDestroyed && c is T t) list.Add(t);
      foreach (Transform child in go.mTransform.mChildren.ToArray()) CollectChildren(child.mGameObject, includeInactive, list);
    }

    public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
    public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
    public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
    public void SendMessage(string methodName, object value, SendMessageOptions options)
    {
      bool found = Messages.SendToObject(this, methodName, value);
      if (!found && options == SendMessageOptions.RequireReceiver)
        Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }

    public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
    public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
    public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
    {
      bool found = Broadcast(this, methodName, parameter);
      if (!found && options == SendMessageOptions.RequireReceiver)
        Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
    }

    static bool Broadcast(GameObject go, string methodName, object parameter)
    {
      if (!go.activeInHierarchy) return false;
      bool found = Messages.SendToObject(go, methodName, parameter);
      foreach (Transform child in go.mTransform.mChildren.ToArray()) found |= Broadcast(child.mGameObject, methodName, parameter);
      return found;
    }

    public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
    public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
    public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
    {
      bool found = false;
      for (Transform t = mTransform; t != null; t = t.mParent) found |= Messages.SendToObject(t.mGameObject, methodName, value);
      if (!found && options == SendMessageOptions.RequireReceiver)
        Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
    }

    public static GameObject Find(string name)
    {
      if (name.Contains("/"))
      {
        string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
        foreach (GameObject root in EngineHost.LiveObjects().Where(g => g.mTransform.mParent == null && g.name == parts[0]))
        {
          Transform t = root.mTransform.Find(parts[1]);
          if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
        }
        return null;
      }
      return EngineHost.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    // for the UniRx stand-in: AddTo(component) disposes when the object is destroyed
    internal void AddDestroyedListener(Action listener) { mDestroyedListeners += listener; }
  }
}
