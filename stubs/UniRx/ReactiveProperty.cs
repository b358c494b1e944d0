// Stand-in for UniRx.ReactiveProperty<T> (and the BoolReactiveProperty subclass): a value that
// notifies its subscribers when it changes and hands its current value to each new subscriber.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Rx = System.Reactive.Linq.Observable;
using RxSubjects = System.Reactive.Subjects;

namespace UniRx
{
  // Not [Serializable]: Instantiate then leaves each copy of a component the instance its own
  // field initializer made, instead of sharing the prefab's.
  public class ReactiveProperty<T> : IObservable<T>, IDisposable
  {
    static readonly IEqualityComparer<T> sComparer = EqualityComparer<T>.Default;

    T mValue;
    [NonSerialized] RxSubjects.Subject<T> mSubject;
    [NonSerialized] bool mDisposed;

    public ReactiveProperty() : this(default(T)) { }
    public ReactiveProperty(T initialValue) { mValue = initialValue; }

    /// <summary>Setting a value equal to the current one (EqualityComparer&lt;T&gt;.Default) notifies nobody.</summary>
    public T Value
    {
      get { return mValue; }
      set
      {
        if (sComparer.Equals(mValue, value)) return;
        SetValueAndForceNotify(value);
      }
    }

    public void SetValueAndForceNotify(T value)
    {
      mValue = value;
      if (mDisposed) return;
      if (mSubject != null) mSubject.OnNext(value);
    }

    /// <summary>The subscriber gets the current value at once, then each change.</summary>
    public IDisposable Subscribe(IObserver<T> observer)
    {
      if (observer == null) throw new ArgumentNullException("observer");
      if (mDisposed)
      {
        observer.OnCompleted();
        return Disposable.Empty;
      }
      observer.OnNext(mValue);
      if (mSubject == null) mSubject = new RxSubjects.Subject<T>();
      return mSubject.Subscribe(observer);
    }

    /// <summary>Completes every subscriber; later subscribers only get OnCompleted.</summary>
    public void Dispose()
    {
      if (mDisposed) return;
      mDisposed = true;
      RxSubjects.Subject<T> subject = mSubject;
      mSubject = null;
      if (subject != null)
      {
        subject.OnCompleted();
        subject.Dispose();
      }
    }

    public override string ToString()
    {
      return mValue == null ? "(null)" : mValue.ToString();
    }
  }

  public class BoolReactiveProperty : ReactiveProperty<bool>
  {
    public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
  }

  public static class ReactivePropertyExtensions
  {
    /// <summary>Leaves out the current value that a subscription starts with; only changes follow.</summary>
    public static IObservable<T> SkipLatestValueOnSubscribe<T>(this ReactiveProperty<T> source)
    {
      return Rx.Skip(source, 1);
    }
  }
}
