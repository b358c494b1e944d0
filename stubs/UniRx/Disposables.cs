// Stand-in for UniRx's CompositeDisposable and the AddTo extensions (to a CompositeDisposable, or
// to a component: disposed when the component's GameObject is destroyed).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
  public sealed class CompositeDisposable : IDisposable
  {
    readonly List<IDisposable> mItems = new List<IDisposable>();
    bool mDisposed;

    /// <summary>Adds an item; once this is disposed, an added item is disposed at once.</summary>
    public void Add(IDisposable item)
    {
      if (item == null) throw new ArgumentNullException("item");
      if (mDisposed) item.Dispose();
      else mItems.Add(item);
    }

    /// <summary>Disposes and removes every item; the container stays usable.</summary>
    public void Clear()
    {
      IDisposable[] items = mItems.ToArray();
      mItems.Clear();
      foreach (IDisposable item in items) item.Dispose();
    }

    public void Dispose()
    {
      if (mDisposed) return;
      mDisposed = true;
      Clear();
    }
  }

  public static class DisposableExtensions
  {
    public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
    {
      if (disposable == null) throw new ArgumentNullException("disposable");
      if (container == null) throw new ArgumentNullException("container");
      container.Add(disposable);
      return disposable;
    }

    /// <summary>Disposes when the component's GameObject is destroyed; at once if it already is.</summary>
    public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
    {
      if (disposable == null) throw new ArgumentNullException("disposable");
      GameObject go = gameObjectComponent == null ? null : gameObjectComponent.gameObject;
      if (go == null)
      {
        disposable.Dispose();
        return disposable;
      }
      go.AddDestroyedListener(disposable.Dispose);
      return disposable;
    }
  }
}
