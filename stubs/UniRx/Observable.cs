// Stand-in for UniRx.Observable: the operators the game calls, handed on to System.Reactive.Linq.
using System;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
  /// <summary>
  /// The game calls these both as extension methods and in static form (Observable.Where(src, f)).
  /// Subscribe(Action...) is not here: System.ObservableExtensions already offers it.
  /// </summary>
  public static class Observable
  {
    public static IObservable<T> Return<T>(T value) { return Rx.Return(value); }
    public static IObservable<T> Empty<T>() { return Rx.Empty<T>(); }
    public static IObservable<T> Throw<T>(Exception error) { return Rx.Throw<T>(error); }

    public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector)
    {
      return Rx.Select(source, selector);
    }

    public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
    {
      return Rx.Where(source, predicate);
    }

    /// <summary>The first value, then completes; errors if the source completes empty.</summary>
    public static IObservable<T> First<T>(this IObservable<T> source) { return Rx.FirstAsync(source); }

    /// <summary>The first value, or default(T) if the source completes empty.</summary>
    public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source) { return Rx.FirstOrDefaultAsync(source); }

    public static IObservable<TResult> SelectMany<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector)
    {
      return Rx.SelectMany(source, selector);
    }

    public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) { return Rx.Switch(sources); }

    public static IObservable<TResult> CombineLatest<TLeft, TRight, TResult>(this IObservable<TLeft> left, IObservable<TRight> right, Func<TLeft, TRight, TResult> selector)
    {
      return Rx.CombineLatest(left, right, selector);
    }

    public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) { return Rx.DistinctUntilChanged(source); }

    public static IObservable<T> SkipWhile<T>(this IObservable<T> source, Func<T, bool> predicate)
    {
      return Rx.SkipWhile(source, predicate);
    }

    /// <summary>Subscribes to each source in turn once the one before has completed.</summary>
    public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds)
    {
      var all = new IObservable<T>[seconds.Length + 1];
      all[0] = first;
      Array.Copy(seconds, 0, all, 1, seconds.Length);
      return Rx.Concat(all);
    }

    /// <summary>Swallows an error and completes instead.</summary>
    public static IObservable<T> CatchIgnore<T>(this IObservable<T> source)
    {
      return Rx.Catch<T, Exception>(source, e => Rx.Empty<T>());
    }
  }
}
