// Stand-in for UnityEngine.Events: delegates and events that keep their listeners and invoke them for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);
  public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
  public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

  [Serializable]
  public abstract class UnityEventBase
  {
    [NonSerialized] internal List<Delegate> mListeners;
    internal List<Delegate> Listeners { get { return mListeners ?? (mListeners = new List<Delegate>()); } }
    public int GetPersistentEventCount() { return 0; }
    public void RemoveAllListeners() { Listeners.Clear(); }
  }

  [Serializable]
  public class UnityEvent : UnityEventBase
  {
    public void AddListener(UnityAction call) { Listeners.Add(call); }
    public void RemoveListener(UnityAction call) { Listeners.Remove(call); }
    public void Invoke() { foreach (UnityAction a in Listeners.ToArray()) a(); }
  }

  [Serializable]
  public abstract class UnityEvent<T0> : UnityEventBase
  {
    public void AddListener(UnityAction<T0> call) { Listeners.Add(call); }
    public void RemoveListener(UnityAction<T0> call) { Listeners.Remove(call); }
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Listeners.ToArray()) a(arg0); }
  }

  [Serializable]
  public abstract class UnityEvent<T0, T1> : UnityEventBase
  {
    public void AddListener(UnityAction<T0, T1> call) { Listeners.Add(call); }
    public void RemoveListener(UnityAction<T0, T1> call) { Listeners.Remove(call); }
    public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> a in Listeners.ToArray()) a(arg0, arg1); }
  }
}
