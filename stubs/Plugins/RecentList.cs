// Part of the plug-in stand-ins: a short list of the latest entries (plain services keep what they were given).
using System.Collections;
using System.Collections.Generic;

namespace PluginStandIns
{
  /// <summary>Keeps the newest entries, oldest first, dropping the oldest beyond the capacity.</summary>
  internal sealed class RecentList<T> : IReadOnlyList<T>
  {
    readonly List<T> mItems = new List<T>();
    readonly int mCapacity;

    public RecentList(int capacity) { mCapacity = capacity; }

    public void Add(T item)
    {
      lock (mItems)
      {
        if (mItems.Count >= mCapacity) mItems.RemoveAt(0);
        mItems.Add(item);
      }
    }

    public T this[int index] { get { lock (mItems) return mItems[index]; } }
    public int Count { get { lock (mItems) return mItems.Count; } }
    public IEnumerator<T> GetEnumerator() { lock (mItems) return new List<T>(mItems).GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }
}
