namespace u {

using System;

/// <summary>A growable list held by value (no allocation until the first Add); pass it by ref.</summary>
public struct VList<T> {
	private T[] items;
	private int count;

	public int Count => count;

	public ref T this[int i] => ref items[i];

	public void Add (T item) {
		if (items == null) items = new T[8];
		else if (count == items.Length) Array.Resize(ref items, count * 2);
		items[count++] = item;
	}

	public void Clear () => count = 0;
}

}
