// Stand-in for UnityEngine.Events: delegates and events that keep their listeners and invoke them for real.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);
  public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

  [Serializable]
  public abstract class UnityEventBase
  {
    [NonSerialized] internal List<Delegate> mListeners;
    internal List<Delegate> Listeners { get { return mListeners ?? (mListeners = new List<Delegate>()); } }
  }

  [Serializable]
  public class UnityEvent : UnityEventBase
  {
    /// <summary>
    /// Unlike Unity, there is no RemoveListener, no RemoveAllListeners and no persistent call set
    /// in the Inspector.
    /// </summary>
    public void AddListener(UnityAction call) { Listeners.Add(call); }
    public void Invoke() { foreach (UnityAction a in Listeners.ToArray()) a(); }
  }

  [Serializable]
  public abstract class UnityEvent<T0> : UnityEventBase
  {
    public void AddListener(UnityAction<T0> call) { Listeners.Add(call); }
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Listeners.ToArray()) a(arg0); }
  }
}
