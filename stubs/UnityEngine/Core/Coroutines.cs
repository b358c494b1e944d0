// Stand-in for Unity's coroutines and yield instructions, run by the frame loop of EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class YieldInstruction { }

  public sealed class Coroutine : YieldInstruction
  {
    internal MonoBehaviour mOwner;
    internal IEnumerator mRoutine;
    internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
    internal Coroutines.Wait mWait;
    internal object mWaitObject;
    internal int mWaitFrame;
    internal float mWaitUntil;
    internal bool mDone;
  }

  public sealed class WaitForSeconds : YieldInstruction
  {
    internal float mSeconds;
    public WaitForSeconds(float seconds) { mSeconds = seconds; }
  }

  public sealed class WaitForFixedUpdate : YieldInstruction { }
  public sealed class WaitForEndOfFrame : YieldInstruction { }

  public abstract class CustomYieldInstruction : IEnumerator
  {
    public abstract bool keepWaiting { get; }
    public object Current { get { return null; } }
    public bool MoveNext() { return keepWaiting; }
    public virtual void Reset() { }
  }

  public class WaitForSecondsRealtime : CustomYieldInstruction
  {
    float mUntil;
    public float waitTime { get; set; }
    public WaitForSecondsRealtime(float time) { waitTime = time; mUntil = Time.realtimeSinceStartup + time; }
    public override bool keepWaiting { get { return Time.realtimeSinceStartup < mUntil; } }
  }

  public class AsyncOperation : YieldInstruction
  {
    internal bool mDone;
    public bool isDone { get { return mDone; } }
    /// <summary>
    /// Progress takes only fixed values here: 1 once done, 0.9 while scene activation is held back,
    /// and 0 otherwise. Unity instead reports the loading progress as it grows from 0.
    /// </summary>
    public float progress { get { return mDone ? 1f : (allowSceneActivation ? 0f : 0.9f); } }
    public bool allowSceneActivation { get; set; } = true;
    public event Action<AsyncOperation> completed;
    internal void Complete() { mDone = true; completed?.Invoke(this); }
  }

  internal static class Coroutines
  {
    internal enum Wait { NextFrame, Seconds, Fixed, EndOfFrame, Custom, Other, Async }

    static readonly List<Coroutine> sRunning = new List<Coroutine>();

    class Invocation { public MonoBehaviour owner; public string method; public float at; public float repeat; }
    static readonly List<Invocation> sInvokes = new List<Invocation>();

    public static void Clear() { sRunning.Clear(); sInvokes.Clear(); }

    public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
    {
      if (routine == null) return null;
      if (!owner.gameObject.activeInHierarchy)
      {
        Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
        return null;
      }
      var c = new Coroutine { mOwner = owner, mRoutine = routine };
      c.mStack.Push(routine);
      sRunning.Add(c);
      Step(c);
      return c;
    }

    public static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
    {
      foreach (Coroutine c in sRunning.ToArray())
      {
        if (c.mOwner == (object)owner && !c.mDone && match(c)) Finish(c);
      }
    }

    public static void StopAll(MonoBehaviour owner) { Stop(owner, c => true); }

    static void Finish(Coroutine c)
    {
      c.mDone = true;
      sRunning.Remove(c);
    }

    static void Step(Coroutine c)
    {
      while (!c.mDone)
      {
        IEnumerator top = c.mStack.Peek();
        bool moved;
        try
        {
          moved = top.MoveNext();
        }
        catch (Exception e)
        {
          EngineHost.ReportException(e);
          Finish(c);
          return;
        }
        if (c.mDone) return;
        if (!moved)
        {
          c.mStack.Pop();
          if (c.mStack.Count == 0) { Finish(c); return; }
          continue;
        }
        object y = top.Current;
        if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.mStack.Push(nested); continue; }
        SetWait(c, y);
        return;
      }
    }

    static void SetWait(Coroutine c, object y)
    {
      c.mWaitObject = y;
      switch (y)
      {
        case WaitForSeconds w: c.mWait = Wait.Seconds; c.mWaitUntil = Time.time + w.mSeconds; break;
        case WaitForFixedUpdate _: c.mWait = Wait.Fixed; break;
        case WaitForEndOfFrame _: c.mWait = Wait.EndOfFrame; break;
        case CustomYieldInstruction _: c.mWait = Wait.Custom; break;
        case Coroutine _: c.mWait = Wait.Other; break;
        case AsyncOperation _: c.mWait = Wait.Async; break;
        default: c.mWait = Wait.NextFrame; c.mWaitFrame = Time.frameCount; break;
      }
    }

    static bool Ready(Coroutine c, Wait phase)
    {
      switch (c.mWait)
      {
        case Wait.NextFrame: return phase == Wait.NextFrame && Time.frameCount > c.mWaitFrame;
        case Wait.Seconds: return phase == Wait.NextFrame && Time.time >= c.mWaitUntil;
        case Wait.Fixed: return phase == Wait.Fixed;
        case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
        case Wait.Custom: return phase == Wait.NextFrame && !((CustomYieldInstruction)c.mWaitObject).keepWaiting;
        // A coroutine that yielded another coroutine resumes only in a NextFrame pass that finds
        // the other one done, which can be a frame after it ended. Unity resumes it as soon as the
        // other coroutine finishes.
        case Wait.Other: return phase == Wait.NextFrame && ((Coroutine)c.mWaitObject).mDone;
        case Wait.Async: return phase == Wait.NextFrame && ((AsyncOperation)c.mWaitObject).isDone;
      }
      return false;
    }

    /// <summary>Resumes the coroutines whose wait ends in this phase (NextFrame = after Update).</summary>
    public static void Run(Wait phase)
    {
      foreach (Coroutine c in sRunning.ToArray())
      {
        if (c.mDone) continue;
        if (c.mOwner == null || !c.mOwner.gameObject.activeInHierarchy) { Finish(c); continue; }
        if (Ready(c, phase)) Step(c);
      }
      if (phase == Wait.NextFrame) RunInvokes();
    }

    public static void CancelInvoke(MonoBehaviour owner, string method)
    {
      sInvokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
    }

    static void RunInvokes()
    {
      foreach (Invocation i in sInvokes.ToArray())
      {
        if (i.owner == null) { sInvokes.Remove(i); continue; }
        if (Time.time < i.at) continue;
        if (i.repeat > 0f) i.at += i.repeat; else sInvokes.Remove(i);
        if (i.owner.gameObject.activeInHierarchy) Messages.Call(i.owner, i.method, null, false);
      }
    }
  }
}
