// Stand-in for UniRx's Subject<T>, BehaviorSubject<T> and AsyncSubject<T>, handed on to the
// subjects of System.Reactive (with UniRx's AsyncSubject.Value added).
using System;
using RxSubjects = System.Reactive.Subjects;

namespace UniRx
{
  /// <summary>Passes each value to the observers subscribed at that moment.</summary>
  public sealed class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
  {
    readonly RxSubjects.Subject<T> mInner = new RxSubjects.Subject<T>();

    public void OnNext(T value) { mInner.OnNext(value); }
    public void OnError(Exception error) { mInner.OnError(error); }
    public void OnCompleted() { mInner.OnCompleted(); }
    public IDisposable Subscribe(IObserver<T> observer) { return mInner.Subscribe(observer); }
    public void Dispose() { mInner.Dispose(); }
  }

  /// <summary>Keeps the latest value and hands it to each new subscriber.</summary>
  public sealed class BehaviorSubject<T> : IObserver<T>, IObservable<T>, IDisposable
  {
    readonly RxSubjects.BehaviorSubject<T> mInner;

    public BehaviorSubject(T defaultValue) { mInner = new RxSubjects.BehaviorSubject<T>(defaultValue); }

    public T Value { get { return mInner.Value; } }

    public void OnNext(T value) { mInner.OnNext(value); }
    public void OnError(Exception error) { mInner.OnError(error); }
    public void OnCompleted() { mInner.OnCompleted(); }
    public IDisposable Subscribe(IObserver<T> observer) { return mInner.Subscribe(observer); }
    public void Dispose() { mInner.Dispose(); }
  }

  /// <summary>
  /// Emits only the last value, when it completes; a subscriber that comes after completion gets
  /// that value (or the error) at once. Values sent after completion are ignored.
  /// </summary>
  public sealed class AsyncSubject<T> : IObserver<T>, IObservable<T>, IDisposable
  {
    readonly RxSubjects.AsyncSubject<T> mInner = new RxSubjects.AsyncSubject<T>();
    bool mStopped;
    T mLastValue;
    Exception mError;

    /// <summary>True once OnCompleted or OnError was called.</summary>
    public bool IsCompleted { get { return mStopped; } }

    /// <summary>The last value; throws while not completed, and rethrows an error it ended with.</summary>
    public T Value
    {
      get
      {
        if (!mStopped) throw new InvalidOperationException("AsyncSubject is not completed yet");
        if (mError != null) throw mError;
        return mLastValue;
      }
    }

    public void OnNext(T value)
    {
      if (mStopped) return;
      mLastValue = value;
      mInner.OnNext(value);
    }

    public void OnError(Exception error)
    {
      if (error == null) throw new ArgumentNullException("error");
      if (mStopped) return;
      mStopped = true;
      mError = error;
      mInner.OnError(error);
    }

    public void OnCompleted()
    {
      if (mStopped) return;
      mStopped = true;
      mInner.OnCompleted();
    }

    public IDisposable Subscribe(IObserver<T> observer) { return mInner.Subscribe(observer); }
    public void Dispose() { mInner.Dispose(); }
  }
}
