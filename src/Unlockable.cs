/*
 * Central unlock logic for IUnlockable items, with results broadcast through two static UniRx
 * subjects. Items priced at zero or less count as unlocked without consulting PlayerData. For all
 * other items, the state is held in PlayerData under the item's itemId.
 */
using System;

using UnityEngine;
using UniRx;

using Object = UnityEngine.Object;

public static class Unlockable {

	#region Fields

	private static Subject<IUnlockable> msOnUnlocked = new Subject<IUnlockable>();
	private static Subject<IUnlockable> msOnUnlockFailed = new Subject<IUnlockable>();

	#endregion

	#region Properties

	public static IObservable<IUnlockable> onUnlocked {
		get { return msOnUnlocked; }
	}

	public static IObservable<IUnlockable> onUnlockFailed {
		get { return msOnUnlockFailed; }
	}

	#endregion

	#region Interface

	public static IObservable<T> onUnlockedItem<T> () where T : class, IUnlockable {
		// Narrows the shared stream to items of type T and drops any others.
		return msOnUnlocked.Select(item => item as T).Where(item => item != null);
	}

	public static bool IsUnlocked (IUnlockable unlockable) {
		if (unlockable == null) return false;
		if (unlockable.price <= 0) return true;

		return PlayerData.Instance.IsItemUnlocked(unlockable.itemId);
	}

	public static IObservable<bool> OnceUnlocked (IUnlockable unlockable) {
		if (unlockable == null) return Observable.Return(false);
		if (unlockable.price <= 0) return Observable.Return(true);

		return PlayerData.Instance.GetItemUnlocked(unlockable.itemId);
	}

	/// <summary>
	/// If the item is already unlocked, this returns true without charging. On a successful
	/// purchase it fires onUnlocked and then synchronizes PlayerData. If the coin purchase fails,
	/// it fires onUnlockFailed and returns false.
	/// </summary>
	public static bool Unlock (IUnlockable unlockable) {
		if (unlockable == null) return false;
		if (unlockable.price <= 0) return true;

		if (!IsUnlocked(unlockable)) {
			bool success = PlayerData.Instance.UnlockItemWithCoins(unlockable.itemId, unlockable.price);
			if (!success) {
				msOnUnlockFailed.OnNext(unlockable);
				return false;
			}

			msOnUnlocked.OnNext(unlockable);
			PlayerData.Instance.Synchronize();
		}

		return true;
	}

	#endregion
}
