using System.Collections.Generic;

/// <summary>
/// Queue ordered by key, smallest first; values with equal keys come out in the order they were
/// enqueued. In the global namespace so it is chosen over System.Collections.Generic.PriorityQueue.
/// </summary>
public class PriorityQueue<TKey, TValue>
{
	private struct Entry
	{
		public TKey key;
		public TValue value;
		public long order;
	}

	// Binary min-heap: the parent of i is (i - 1) / 2.
	private List<Entry> mHeap = new List<Entry>();
	private IComparer<TKey> mComparer = Comparer<TKey>.Default;
	private long mNextOrder;

	public bool IsEmpty
	{
		get { return mHeap.Count == 0; }
	}

	public void Enqueue(TKey key, TValue value)
	{
		mHeap.Add(new Entry() { key = key, value = value, order = mNextOrder++ });

		int i = mHeap.Count - 1;
		while (i > 0)
		{
			int parent = (i - 1) / 2;
			if (!Less(mHeap[i], mHeap[parent]))
			{
				break;
			}
			Swap(i, parent);
			i = parent;
		}
	}

	/// <summary>
	/// The first entry, left in the queue. Throws when the queue is empty.
	/// </summary>
	public KeyValuePair<TKey, TValue> Peek()
	{
		if (mHeap.Count == 0)
		{
			throw new System.InvalidOperationException("The priority queue is empty");
		}
		return new KeyValuePair<TKey, TValue>(mHeap[0].key, mHeap[0].value);
	}

	/// <summary>
	/// Removes the first entry and returns its value. Throws when the queue is empty.
	/// </summary>
	public TValue DequeueValue()
	{
		TValue value = Peek().Value;

		int last = mHeap.Count - 1;
		mHeap[0] = mHeap[last];
		mHeap.RemoveAt(last);

		int i = 0;
		while (true)
		{
			int left = 2 * i + 1;
			int right = left + 1;
			int smallest = i;
			if (left < mHeap.Count && Less(mHeap[left], mHeap[smallest]))
			{
				smallest = left;
			}
			if (right < mHeap.Count && Less(mHeap[right], mHeap[smallest]))
			{
				smallest = right;
			}
			if (smallest == i)
			{
				break;
			}
			Swap(i, smallest);
			i = smallest;
		}

		return value;
	}

	private bool Less(Entry a, Entry b)
	{
		int c = mComparer.Compare(a.key, b.key);
		return c < 0 || (c == 0 && a.order < b.order);
	}

	private void Swap(int a, int b)
	{
		Entry tmp = mHeap[a];
		mHeap[a] = mHeap[b];
		mHeap[b] = tmp;
	}
}
