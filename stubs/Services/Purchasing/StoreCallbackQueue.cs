// Stand-in helper of the billing service: a hidden object that delivers the stand-in store's answers on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
  internal sealed class StoreCallbackQueue : MonoBehaviour
  {
    static StoreCallbackQueue sInstance;

    [NonSerialized] List<Action> mPending;

    List<Action> Pending
    {
      get
      {
        if (mPending == null)
        {
          mPending = new List<Action>();
        }
        return mPending;
      }
    }

    /// <summary>Runs the action in the Update of a later frame (the next one the host runs).</summary>
    internal static void Post(Action action)
    {
      StoreCallbackQueue queue = sInstance;
      // After EngineHost.Reset the old helper is no longer in the frame loop: make a new one, so the
      // answers of an earlier run are dropped with it.
      if (queue == null || !EngineHost.LiveObjects().Contains(queue.gameObject))
      {
        var go = new GameObject("StandInStoreCallbacks");
        go.hideFlags = HideFlags.HideAndDontSave;
        queue = go.AddComponent<StoreCallbackQueue>();
        DontDestroyOnLoad(go);
        sInstance = queue;
      }
      queue.Pending.Add(action);
    }

    void Update()
    {
      if (mPending == null || mPending.Count == 0)
      {
        return;
      }
      Action[] due = mPending.ToArray();
      mPending.Clear();
      foreach (Action action in due)
      {
        try
        {
          action();
        }
        catch (Exception e)
        {
          EngineHost.ReportException(e);
        }
      }
    }
  }
}
