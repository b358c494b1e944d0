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
    public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
    public Component GetComponent(string type) { return mGameObject.GetComponent(type); }
    public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
    public Component[] GetComponents(Type type) { return mGameObject.GetComponents(type); }
    public void GetComponents<T>(List<T> results) { mGameObject.GetComponents(results); }
    public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
    public T GetComponentInChildren<T>(bool includeInactive) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
    public Component GetComponentInChildren(Type type) { return mGameObject.GetComponentInChildren(type); }
    public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
    public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { mGameObject.GetComponentsInChildren(includeInactive, results); }
    public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return mGameObject.GetComponentsInChildren(type, includeInactive); }
    public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }
    public T[] GetComponentsInParent<T>() { return mGameObject.GetComponentsInParent<T>(); }
    public T[] GetComponentsInParent<T>(bool includeInactive) { return mGameObject.GetComponentsInParent<T>(includeInactive); }

    public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }
    public void SendMessage(string methodName, object value) { mGameObject.SendMessage(methodName, value); }
    public void SendMessage(string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }
    public void SendMessage(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }
    public void BroadcastMessage(string methodName) { mGameObject.BroadcastMessage(methodName); }
    public void BroadcastMessage(string methodName, object parameter) { mGameObject.BroadcastMessage(methodName, parameter); }
    public void BroadcastMessage(string methodName, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, options); }
    public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, parameter, options); }
    public void SendMessageUpwards(string methodName) { mGameObject.SendMessageUpwards(methodName); }
    public void SendMessageUpwards(string methodName, object value) { mGameObject.SendMessageUpwards(methodName, value); }
    public void SendMessageUpwards(string methodName, SendMessageOptions options) { mGameObject.SendMessageUpwards(methodName, options); }
    public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessageUpwards(methodName, value, options); }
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

    public bool useGUILayout = true;

    public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
    public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
    public Coroutine StartCoroutine(string methodName, object value)
    {
      var routine = Messages.Call(this, methodName, value, value != null) as IEnumerator;
      return routine == null ? null : Coroutines.Start(this, routine, methodName);
    }
    public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.mRoutine == routine); }
    public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
    public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.mMethodName == methodName); }
    public void StopAllCoroutines() { Coroutines.Stop(this, c => true); }

    public void Invoke(string methodName, float time) { Coroutines.AddInvoke(this, methodName, time, -1f); }
    public void InvokeRepeating(string methodName, float time, float repeatRate) { Coroutines.AddInvoke(this, methodName, time, repeatRate); }
    public void CancelInvoke() { Coroutines.CancelInvoke(this, null); }
    public void CancelInvoke(string methodName) { Coroutines.CancelInvoke(this, methodName); }
    public bool IsInvoking() { return Coroutines.IsInvoking(this, null); }
    public bool IsInvoking(string methodName) { return Coroutines.IsInvoking(this, methodName); }

    public static void print(object message) { Debug.Log(message); }
  }
}
