using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// One lane of the Autobahn (ids -3..-1 oncoming, 1..3 same direction). It holds the lane speed, the
/// offset that moves its queued cars, the two spawn queues, and the cars and collectables on it,
/// each list sorted by road position.
/// </summary>
public class Lane
{
	/// <summary>
	/// The stretch of the lane taken by one item. Start is its end with the lower road position, so
	/// Position, the centre, is Start + Length / 2.
	/// </summary>
	public class Entry<T>
	{
		private Lane mLane;
		private float mStart;
		private float mLength;
		private T mItem;

		internal EntryList<T> mList;
		internal Entry<T> mNext;
		internal Entry<T> mPrev;

		public void Init(Lane lane, float start, float length, T item)
		{
			mLane = lane;
			mStart = start;
			mLength = length;
			mItem = item;
		}

		public Lane Lane { get { return mLane; } }
		public float Start { get { return mStart; } internal set { mStart = value; } }
		public float Length { get { return mLength; } }
		public float Position { get { return mStart + mLength * 0.5f; } }
		public T Item { get { return mItem; } }
		/// <summary>
		/// The item of an entry of the car list.
		/// </summary>
		public T Car { get { return mItem; } }
		public Entry<T> Next { get { return mNext; } }
		public Entry<T> Prev { get { return mPrev; } }
	}

	/// <summary>
	/// Doubly linked list of entries sorted by Start. An entry belongs to at most one list; removing
	/// it twice does nothing.
	/// </summary>
	public class EntryList<T>
	{
		private Entry<T> mFirst;
		private Entry<T> mLast;

		public Entry<T> First { get { return mFirst; } }

		public Entry<T> SpawnEntry()
		{
			return new Entry<T>();
		}

		/// <summary>
		/// Searches from the back, where new items usually go.
		/// </summary>
		public void Insert(Entry<T> entry)
		{
			if (entry.mList != null) {
				entry.mList.Remove(entry);
			}
			var after = mLast;
			while (after != null && after.Start > entry.Start) {
				after = after.mPrev;
			}
			Link(entry, after);
		}

		public void Remove(Entry<T> entry)
		{
			if (entry == null || entry.mList != this) {
				return;
			}
			if (entry.mPrev != null) {
				entry.mPrev.mNext = entry.mNext;
			} else {
				mFirst = entry.mNext;
			}
			if (entry.mNext != null) {
				entry.mNext.mPrev = entry.mPrev;
			} else {
				mLast = entry.mPrev;
			}
			entry.mNext = null;
			entry.mPrev = null;
			entry.mList = null;
		}

		/// <summary>
		/// Insertion sort; the list is nearly sorted, so this is close to one pass.
		/// </summary>
		internal void Sort()
		{
			var e = mFirst;
			while (e != null) {
				var next = e.mNext;
				if (e.mPrev != null && e.mPrev.Start > e.Start) {
					var after = e.mPrev;
					Remove(e);
					while (after != null && after.Start > e.Start) {
						after = after.mPrev;
					}
					Link(e, after);
				}
				e = next;
			}
		}

		/// <summary>
		/// Links the entry after the given one, or at the front when it is null.
		/// </summary>
		private void Link(Entry<T> entry, Entry<T> after)
		{
			entry.mList = this;
			entry.mPrev = after;
			if (after != null) {
				entry.mNext = after.mNext;
				after.mNext = entry;
			} else {
				entry.mNext = mFirst;
				mFirst = entry;
			}
			if (entry.mNext != null) {
				entry.mNext.mPrev = entry;
			} else {
				mLast = entry;
			}
		}
	}

	/// <summary>
	/// Cars that may still spawn into a lane after its first crash.
	/// </summary>
	private static readonly int ksCarsAfterCrash = 3;

	private int mLaneId;
	private float mLaneSpeed;
	private float mLaneOffset = 0.0f;
	private bool mCrashed = false;
	private bool mCrashedForGood = false;

	private EntryList<Car> mCars = new EntryList<Car>();
	private EntryList<Collectable> mCollectables = new EntryList<Collectable>();
	private SpawnQueue mQueueAhead = new SpawnQueue();
	private SpawnQueue mQueueBehind = new SpawnQueue();

	public Lane(int laneId, float speed)
	{
		mLaneId = laneId;
		mLaneSpeed = speed;
	}

	public int LaneId { get { return mLaneId; } }
	/// <summary>
	/// Signed: oncoming lanes have a negative speed.
	/// </summary>
	public float LaneSpeed { get { return mLaneSpeed; } }
	public float LaneOffset { get { return mLaneOffset; } set { mLaneOffset = value; } }
	public int SpawnCounter { get; set; }
	public bool Blocked { get; set; }
	/// <summary>
	/// True while a crashed car is in the lane, and for the rest of the run once the player's car
	/// crashed in it.
	/// </summary>
	public bool Crashed { get { return mCrashed; } }
	public int CrashCounter { get; set; }
	public SpawnQueue QueueAhead { get { return mQueueAhead; } }
	public SpawnQueue QueueBehind { get { return mQueueBehind; } }
	public Entry<Car> First { get { return mCars.First; } }
	public EntryList<Collectable> Collectables { get { return mCollectables; } }

	public Entry<Car> InsertCarEntry(Car car)
	{
		var entry = mCars.SpawnEntry();
		entry.Init(this, car.BahnPosition - car.length * 0.5f, car.length, car);
		mCars.Insert(entry);
		return entry;
	}

	public void RemoveCarEntry(Entry<Car> entry)
	{
		mCars.Remove(entry);
	}

	/// <summary>
	/// The first crash lets ksCarsAfterCrash more cars spawn into the lane; a crash of the player's
	/// car keeps the lane crashed for good.
	/// </summary>
	public void MarkCrashed(bool forGood)
	{
		if (!mCrashed) {
			CrashCounter = ksCarsAfterCrash;
		}
		mCrashed = true;
		mCrashedForGood = mCrashedForGood || forGood;
	}

	/// <summary>
	/// Brings the entries up to the cars' positions, keeps them sorted, and writes the cars to outList
	/// from index n on. Returns the new count.
	/// </summary>
	public int UpdateCars(float dt, List<Car> outList, int n)
	{
		bool anyCrashed = false;
		for (var e = mCars.First; e != null; e = e.Next) {
			SyncEntry(e);
		}
		mCars.Sort();
		for (var e = mCars.First; e != null; e = e.Next) {
			var car = e.Car;
			if (car != null && car.HasCrashed) {
				anyCrashed = true;
			}
			if (n < outList.Count) {
				outList[n] = car;
			} else {
				outList.Add(car);
			}
			++n;
		}
		if (!anyCrashed && !mCrashedForGood) {
			mCrashed = false;
		}
		return n;
	}

	/// <summary>
	/// True when any car's body (centre ± half its length) reaches into [min, max].
	/// </summary>
	public bool HasCarInRange(float min, float max)
	{
		for (var e = mCars.First; e != null; e = e.Next) {
			var car = e.Car;
			if (car == null) {
				continue;
			}
			float half = car.length * 0.5f;
			if (car.BahnPosition + half > min && car.BahnPosition - half < max) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The entry of the nearest car whose front end lies beyond pos, so a car level with pos still
	/// counts. Road positions grow in the direction of the same-direction lanes.
	/// </summary>
	public Entry<Car> GetNext(float pos)
	{
		Entry<Car> best = null;
		for (var e = mCars.First; e != null; e = e.Next) {
			SyncEntry(e);
			if (e.Position + e.Length * 0.5f > pos && (best == null || e.Position < best.Position)) {
				best = e;
			}
		}
		return best;
	}

	public Car GetNextCar(float bahnPos)
	{
		var e = GetNext(bahnPos);
		return e != null ? e.Car : null;
	}

	/// <summary>
	/// Takes the collectables that reach into [min, max] off the lane and back to their pool.
	/// </summary>
	public void RemoveCollectablesInRange(float min, float max)
	{
		var pool = Autobahn.Instance != null ? Autobahn.Instance.CollectablesPool : null;
		var e = mCollectables.First;
		while (e != null && e.Start < max) {
			var next = e.Next;
			if (e.Start + e.Length > min) {
				var c = e.Item;
				mCollectables.Remove(e);
				if (c != null && pool != null && c.gameObject.activeInHierarchy) {
					pool.Despawn(c.transform);
				}
			}
			e = next;
		}
	}

	private static void SyncEntry(Entry<Car> e)
	{
		var car = e.Car;
		if (car != null) {
			e.Start = car.BahnPosition - e.Length * 0.5f;
		}
	}
}
