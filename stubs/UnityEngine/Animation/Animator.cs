// Stand-in for UnityEngine.Animator, AnimatorStateInfo, AnimatorUpdateMode and StateMachineBehaviour: parameters and played state kept, normalizedTime grows with time (1 s clips).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
  public enum AnimatorUpdateMode { Normal = 0, UnscaledTime = 2 }

  public struct AnimatorStateInfo
  {
    internal int mFullPathHash;
    internal int mShortNameHash;
    internal float mNormalizedTime;
    internal float mSpeed;

    public int fullPathHash { get { return mFullPathHash; } }
    /// <summary>Time since the state began, in clip lengths (1 = played through once).</summary>
    public float normalizedTime { get { return mNormalizedTime; } }

    /// <summary>True for the state's name, or its "Layer.Name" path.</summary>
    public bool IsName(string name)
    {
      int h = Animator.StringToHash(name);
      return mShortNameHash != 0 && (h == mShortNameHash || h == mFullPathHash);
    }
  }

  public class Animator : Behaviour
  {
    [SerializeField] float m_Speed = 1f;
    [SerializeField] AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;

    class LayerState
    {
      public int shortHash;
      public int fullHash;
      public float elapsed;   // seconds of the state's own time up to `mark`
      public float mark;      // clock value when `elapsed` was last brought up to date
    }

    // runtime state: each copy starts from its default state with default parameters
    [NonSerialized] Dictionary<int, bool> mBools;
    [NonSerialized] HashSet<int> mTriggers;
    [NonSerialized] Dictionary<int, LayerState> mLayers;

    float Clock { get { return m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time; } }

    Dictionary<int, bool> Bools { get { return mBools ?? (mBools = new Dictionary<int, bool>()); } }
    HashSet<int> Triggers { get { return mTriggers ?? (mTriggers = new HashSet<int>()); } }

    LayerState Layer(int layer)
    {
      if (mLayers == null) mLayers = new Dictionary<int, LayerState>();
      LayerState s;
      if (!mLayers.TryGetValue(layer, out s))
      {
        s = new LayerState { mark = Clock };
        mLayers[layer] = s;
      }
      return s;
    }

    // Brings every layer's elapsed time up to now, before speed or clock change.
    void Settle()
    {
      if (mLayers == null) return;
      float now = Clock;
      foreach (LayerState s in mLayers.Values)
      {
        s.elapsed += (now - s.mark) * m_Speed;
        s.mark = now;
      }
    }

    public float speed { get { return m_Speed; } set { Settle(); m_Speed = value; } }

    public AnimatorUpdateMode updateMode
    {
      get { return m_UpdateMode; }
      set
      {
        Settle();
        m_UpdateMode = value;
        if (mLayers != null) foreach (LayerState s in mLayers.Values) s.mark = Clock;
      }
    }

    /// <summary>Unity's hash of a state or parameter name (CRC-32 of its UTF-8 bytes).</summary>
    public static int StringToHash(string name)
    {
      uint crc = 0xffffffffu;
      foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
      {
        crc ^= b;
        for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320u ^ (crc >> 1) : crc >> 1;
      }
      return (int)(crc ^ 0xffffffffu);
    }

    // ---------------------------------------------------------------- parameters

    public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
    public void SetBool(int id, bool value) { Bools[id] = value; }
    /// <summary>A bool parameter; for a trigger, whether it is set.</summary>
    public bool GetBool(string name) { return GetBool(StringToHash(name)); }
    public bool GetBool(int id)
    {
      bool b;
      return (mBools != null && mBools.TryGetValue(id, out b) && b) || (mTriggers != null && mTriggers.Contains(id));
    }

    /// <summary>A trigger stays set until a state is played or it is reset.</summary>
    public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
    public void SetTrigger(int id) { Triggers.Add(id); }
    public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
    public void ResetTrigger(int id) { if (mTriggers != null) mTriggers.Remove(id); }

    // ---------------------------------------------------------------- states

    /// <summary>
    /// Enters the state on the layer (-1: layer 0) at normalizedTime; with no time given, a state
    /// that is already playing goes on. Set triggers are used up.
    /// </summary>
    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
    {
      Play(StringToHash(stateName), layer, normalizedTime, FullPath(layer, stateName));
    }

    public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
    {
      Play(stateNameHash, layer, normalizedTime, stateNameHash);
    }

    void Play(int shortHash, int layer, float normalizedTime, int fullHash)
    {
      if (layer < 0) layer = 0;
      LayerState s = Layer(layer);
      if (mTriggers != null) mTriggers.Clear();
      if (float.IsNegativeInfinity(normalizedTime) && s.shortHash == shortHash) return;
      s.shortHash = shortHash;
      s.fullHash = fullHash;
      s.elapsed = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
      s.mark = Clock;
    }

    static int FullPath(int layer, string stateName)
    {
      return StringToHash((layer <= 0 ? "Base Layer" : "Layer " + layer) + "." + stateName);
    }

    /// <summary>Never: states change at once.</summary>
    public bool IsInTransition(int layerIndex) { return false; }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
    {
      LayerState s = Layer(layerIndex);
      float now = Clock;
      return new AnimatorStateInfo
      {
        mShortNameHash = s.shortHash,
        mFullPathHash = s.fullHash,
        mNormalizedTime = s.elapsed + (now - s.mark) * m_Speed,
        mSpeed = m_Speed
      };
    }

    // An Animator restarts from its default state, with default parameters, when its object becomes active.
    internal override void EngineActivated()
    {
      mBools = null;
      mTriggers = null;
      mLayers = null;
    }
  }

  /// <summary>A script on an animator state; the host or a test calls these where Unity's state machine would.</summary>
  public abstract class StateMachineBehaviour : ScriptableObject
  {
    public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
  }
}
