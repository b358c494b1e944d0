// Stand-in for UniRx.ObservableWWW: starts a WWW and emits it once it is done, or errors with the
// WWW's error. A WWW still loading is waited for by a hidden helper object in the frame loop.
using System;
using System.Collections;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
  public static class ObservableWWW
  {
    /// <summary>
    /// Each subscription starts its own request. A request that is already done when it starts
    /// (file:// URLs) is emitted before Subscribe returns, as UniRx's coroutine does on its first
    /// step. The WWW is disposed after the observer has seen it.
    /// </summary>
    public static IObservable<WWW> GetWWW(string url)
    {
      return Rx.Create<WWW>(observer =>
      {
        var www = new WWW(url);
        if (www.isDone)
        {
          Finish(www, observer);
          return Disposable.Empty;
        }
        var cancel = new BooleanDisposable();
        ObservableWWWRunner.Instance.StartCoroutine(Wait(www, observer, cancel));
        return Disposable.Create(() =>
        {
          cancel.Dispose();
          www.Dispose();
        });
      });
    }

    static IEnumerator Wait(WWW www, IObserver<WWW> observer, BooleanDisposable cancel)
    {
      while (!www.isDone)
      {
        if (cancel.IsDisposed) yield break;
        yield return null;
      }
      if (cancel.IsDisposed) yield break;
      Finish(www, observer);
    }

    static void Finish(WWW www, IObserver<WWW> observer)
    {
      using (www)
      {
        if (!string.IsNullOrEmpty(www.error))
        {
          observer.OnError(new Exception(www.error));
        }
        else
        {
          observer.OnNext(www);
          observer.OnCompleted();
        }
      }
    }
  }

  /// <summary>The hidden object whose coroutines wait for requests still loading.</summary>
  internal sealed class ObservableWWWRunner : MonoBehaviour
  {
    static ObservableWWWRunner sInstance;

    internal static ObservableWWWRunner Instance
    {
      get
      {
        if (sInstance == null)
        {
          var go = new GameObject("UniRx.ObservableWWW");
          DontDestroyOnLoad(go);
          sInstance = go.AddComponent<ObservableWWWRunner>();
        }
        return sInstance;
      }
    }
  }
}
