/*
 * A double-ended list of pooled Element records, each holding a position, length, car prefab and
 * seed. Elements come from one static Pool shared by every queue. An element added to a queue is
 * returned to that pool by RemoveFirst, RemoveLast or Clear, so a removed element must not be used
 * afterwards. First and Last return null on an empty queue, while the Remove methods need at least
 * one element.
 */
using System.Collections.Generic;

using PathologicalGames;

public class SpawnQueue {

	public class Element : IReusable {
		
		static Pool<Element> msPool = new Pool<Element>();
		
		public static Element Spawn() {
			return msPool.Spawn();
		}
		
		public static void Despawn(Element obj) {
			msPool.Despawn(obj);
		}
		
		public float pos, length;
		public Car prefab;
		public int seed;
		
		public void Init(float pos, float length, Car prefab, int seed) {
			this.pos = pos;
			this.length = length;
			this.prefab = prefab;
			this.seed = seed;
		}
		
		public void Reset() {
			pos = length = 0;
			seed = 0;
			prefab = null;
		}
	}

	private List<Element> mElements = new List<Element>();
	
	public void AddFirst(Element element) {
		// Inserting at index 0 shifts every element, so AddFirst takes time proportional to the
		// queue length.
		mElements.Insert (0, element);
	}

	public void AddLast(Element element) {
		mElements.Add(element);
	}

	public bool Empty {
		get {
			return mElements.Count == 0;
		}
	}

	public void RemoveFirst() {
		// Despawn comes first because the element must still be read from the list before RemoveAt
		// drops it.
		Element.Despawn (mElements [0]);
		mElements.RemoveAt (0);
	}

	public void RemoveLast() {
		Element.Despawn (mElements [mElements.Count - 1]);
		mElements.RemoveAt (mElements.Count - 1);
	}

	public void Clear() {
		for(int i = 0;i < mElements.Count;i ++) {
			Element.Despawn(mElements[i]);
		}
		mElements.Clear ();
	}

	public Element First {
		get {
			if (mElements.Count == 0)
				return null;
			return mElements [0];
		}
	}

	public Element Last {
		get {
			if (mElements.Count == 0)
				return null;
			return mElements [mElements.Count - 1];
		}
	}
}
