// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (coroutines, Invoke, messages).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Component : Object
  {
    [NonSerialized] internal GameObject mGameObject;

    // Engine components that react when their object becomes active or inactive in a live scene
    // (Animator restarts, AudioSource and ParticleSystem play on awake and stop).
    internal virtual void EngineActivated() { }
    internal virtual void EngineDeactivated() { }

    public GameObject gameObject { get { return mGameObject; } }
    public Transform transform { get { return mGameObject != null ? mGameObject.mTransform : null; } }
    public override string name { get { return mGameObject != null ? mGameObject.name : base.name; } set { if (mGameObject != null) mGameObject.name = value; else base.name = value; } }
    public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
    public bool CompareTag(string tag) { return mGameObject.CompareTag(tag); }

    public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
    public Component GetComponent(string type) { return mGameObject.GetComponent(type); }
    public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
    public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
    public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }

    public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }
    public void SendMessage(string methodName, object value) { mGameObject.SendMessage(methodName, value); }
    public void SendMessage(string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }
    public void SendMessage(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }
    public void BroadcastMessage(string methodName, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, options); }
    public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, parameter, options); }
    public void SendMessageUpwards(string methodName, SendMessageOptions options) { mGameObject.SendMessageUpwards(methodName, options); }
  }

  public class Behaviour : Component
  {
    [SerializeField] bool m_Enabled = true;

    public bool enabled
    {
      get { return m_Enabled; }
      set
      {
        if (m_Enabled == value) return;
        m_Enabled = value;
        EngineHost.EnabledChanged(this);
      }
    }

    public bool isActiveAndEnabled { get { return m_Enabled && mGameObject != null && mGameObject.activeInHierarchy; } }
  }

  public class MonoBehaviour : Behaviour
  {
    // lifecycle state, kept by EngineHost
    [NonSerialized] internal bool mAwoken;
    [NonSerialized] internal bool mOnEnableCalled;
    [NonSerialized] internal bool mStarted;
    [NonSerialized] internal bool mStartQueued;

    public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
    /// <summary>
    /// Only the IEnumerator overload exists here; Unity can also stop by Coroutine or method name.
    /// </summary>
    public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.mRoutine == routine); }
  }
}
