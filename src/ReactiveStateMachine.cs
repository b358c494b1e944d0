using System;
using System.Collections.Generic;

using UnityEngine;
using UniRx;

/// <summary>
/// A state machine that only takes the transitions allowed beforehand and reports each state it
/// enters.
/// </summary>
public class ReactiveStateMachine<T>
{
	private T mCurrentState;
	private HashSet<KeyValuePair<T, T>> mAllowedTransitions = new HashSet<KeyValuePair<T, T>>();
	private Subject<T> mStateEntered = new Subject<T>();

	public ReactiveStateMachine(T initialState)
	{
		mCurrentState = initialState;
	}

	public T CurrentState
	{
		get { return mCurrentState; }
	}

	public void AllowTransition(T from, T to)
	{
		mAllowedTransitions.Add(new KeyValuePair<T, T>(from, to));
	}

	/// <summary>
	/// Emits each time the state is entered after subscribing; the current state is not replayed.
	/// </summary>
	public IObservable<T> OnStateEnter(T state)
	{
		return mStateEntered.Where(entered => EqualityComparer<T>.Default.Equals(entered, state));
	}

	/// <summary>
	/// A transition that was not allowed is logged and refused, and the state stays as it was.
	/// </summary>
	public bool ChangeState(T newState)
	{
		if (!mAllowedTransitions.Contains(new KeyValuePair<T, T>(mCurrentState, newState)))
		{
			Debug.LogError("[ReactiveStateMachine] transition not allowed: " + mCurrentState + " -> " + newState);
			return false;
		}

		mCurrentState = newState;
		mStateEntered.OnNext(newState);
		return true;
	}
}
