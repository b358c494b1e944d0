// Stand-in for UnityEngine.ParticleSystem and the legacy ParticleEmitter: play state and particle lifetimes kept, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public sealed class ParticleSystem : Component
  {
    // Unity 5.6 still has these as plain properties (later moved into `main`).
    public bool playOnAwake = true;
    public bool loop = true;
    public float duration = 5f;
    public float startLifetime = 5f;

    // runtime state, in scaled time
    [NonSerialized] bool mPlaying;
    [NonSerialized] bool mPaused;
    [NonSerialized] float mPlayStart;
    [NonSerialized] float mAliveUntil = float.NegativeInfinity;

    public bool isPlaying
    {
      get
      {
        if (!mPlaying || mPaused) return false;
        if (!loop && Time.time - mPlayStart >= duration) return false;
        return true;
      }
    }

    public void Play() { Play(true); }
    public void Play(bool withChildren)
    {
      if (mPaused) mPaused = false;
      else if (!isPlaying) { mPlaying = true; mPlayStart = Time.time; }
      if (withChildren) foreach (ParticleSystem c in Children()) c.Play(false);
    }

    public void Stop() { Stop(true); }
    public void Stop(bool withChildren)
    {
      if (mPlaying && !mPaused)
      {
        // the last particles were emitted now, or when a one-shot run ended by itself
        float lastEmit = loop ? Time.time : Mathf.Min(Time.time, mPlayStart + duration);
        mAliveUntil = Mathf.Max(mAliveUntil, lastEmit + startLifetime);
      }
      mPlaying = false;
      mPaused = false;
      if (withChildren) foreach (ParticleSystem c in Children()) c.Stop(false);
    }

    public void Pause() { Pause(true); }
    public void Pause(bool withChildren)
    {
      if (mPlaying) mPaused = true;
      if (withChildren) foreach (ParticleSystem c in Children()) c.Pause(false);
    }

    /// <summary>Emits count particles at once; they live startLifetime seconds.</summary>
    public void Emit(int count)
    {
      if (count > 0) mAliveUntil = Mathf.Max(mAliveUntil, Time.time + startLifetime);
    }

    /// <summary>True while playing or while emitted particles are still alive.</summary>
    public bool IsAlive() { return IsAlive(true); }
    public bool IsAlive(bool withChildren)
    {
      if (isPlaying || mPaused || ParticlesAlive()) return true;
      if (withChildren) foreach (ParticleSystem c in Children()) if (c.IsAlive(false)) return true;
      return false;
    }

    bool ParticlesAlive()
    {
      if (mPlaying && !loop && Time.time - mPlayStart >= duration)
      {
        // a one-shot run ended by itself: its last particles live on for startLifetime
        return Time.time < mPlayStart + duration + startLifetime || Time.time < mAliveUntil;
      }
      return Time.time < mAliveUntil;
    }

    IEnumerable<ParticleSystem> Children()
    {
      foreach (ParticleSystem c in GetComponentsInChildren<ParticleSystem>())
      {
        if (c != this) yield return c;
      }
    }

    internal override void EngineActivated()
    {
      if (playOnAwake) Play(false);
    }

    internal override void EngineDeactivated()
    {
      mPlaying = false;
      mPaused = false;
      mAliveUntil = float.NegativeInfinity;
    }
  }

  /// <summary>The legacy (Unity 4) particle emitter.</summary>
  public class ParticleEmitter : Component
  {
    public bool emit = true;

    public void Emit() { }
  }
}
