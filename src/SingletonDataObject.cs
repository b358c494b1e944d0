/*
 * Tracks one active instance per subclass T in a static ReactiveProperty, set by MakeActive and
 * read either directly or as an observable.
 */
using System;

using UnityEngine;
using UniRx;

//-----------------------------------------------------------------------------
// SingletonDataObject
//-----------------------------------------------------------------------------
public class SingletonDataObject<T> : ScriptableObject where T : SingletonDataObject<T>
{
	//---------------------------------------------------------------------
	// Statics
	//---------------------------------------------------------------------
	public static T Active
	{
		get
		{
			// Null until some instance calls MakeActive.
			return msActive.Value;
		}
	}
	
	public static IObservable<T> ActiveAsObservable
	{
		get
		{
			// Nulls are filtered out, so FirstActive completes after the first non-null instance.
			return msActive.Where(obj => obj != null);
		}
	}
	
	public static IObservable<T> FirstActive
	{
		get { return ActiveAsObservable.First(); }
	}

	
	public void MakeActive()
	{
		msActive.Value = (T)this;
	}
	
	/// <summary>
	/// As a static field of a generic class, each T has its own holder.
	/// </summary>
	protected static ReactiveProperty<T> msActive = new ReactiveProperty<T>();
}
