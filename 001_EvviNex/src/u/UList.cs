using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Pathfinding.Util;

namespace u
{
	/// <summary>
	/// Custom List class.
	/// Mostly identical to the List class in System.Collections.Generic with
	/// some important differences, the most important one is that it is a struct
	/// and therefore usually allocates less garbage and is slightly faster.<br/>
	///
	/// The API is almost identical to the normal List class, so all documentation
	/// has not been copied here for all methods. Please refer to the documentation
	/// of <a href="https://learn.microsoft.com/en-us/dotnet/api/system.collections.generic.list-1">the normal List class</a> for the methods without doc comments.<br/>
	///
	/// <b>Differences from System.Collections.Generic.List</b>
	/// - UList is a struct, meaning it is copied by value and will only affect the variable it is assigned to directly.
	/// - UList takes its storage from an ArrayPool and returns it there when it is cleared or disposed.
	/// - UList does not have a version number field which means
	///   that enumerators do not check for modification.
	/// - Because UList is a struct, the enumerator is also a struct. This means it does not create garbage when you use the for-each
	///   statement to enumerate it. System.Collections.Generic.List also has this property however.
	///
	/// Warning: Since this is a struct, it has some semantics that you need to take into account,
	/// mainly that if you pass it into a function, it will be copied and so modifications to it will not be
	/// visible in the calling code.
	/// To mitigate this, you can return the list at the end of your function and
	/// reassign it. Note that no deep copying will occur in either case, it all just copies
	/// an array reference and an int.
	///
	/// <code>
	/// UList<int> ModifyingFunction (UList<int> someList) {
	///     // Use the [] operator
	///     someList[2] = 5;
	///
	///     // Will not affect the list in the calling code
	///     someList.Add(10);
	///
	///     // You will have to return it and assign it to your list in the calling code
	///     // list = ModifyingFunction(list);
	///     return someList;
	/// }
	/// </code>
	/// </summary>
	public struct UList<T> : IEnumerable<T>, IDisposable where T : System.IEquatable<T> {
		/// <summary>
		/// Only the first _size slots belong to the list. The array comes from ArrayPool unless it
		/// is s_emptyArray, and it may be longer than Count.
		/// </summary>
		public T[] _items;
		private int _size;

		private const int DefaultFirstCapacity = 16;
		/// <summary>
		/// Shared empty array; Release never hands it to the pool.
		/// </summary>
		private static readonly T[] s_emptyArray = System.Array.Empty<T>();

		static void Release (T[] items) {
			if (items != s_emptyArray) ArrayPool<T>.Release(items);
		}

		public UList (int capacity = 0) {
			if (capacity == 0) _items = s_emptyArray;
			else _items = ArrayPool<T>.Claim(capacity);
			_size = 0;
		}

		public UList (IEnumerable<T> collection) {
			if (collection is ICollection<T> c) {
				var count = c.Count;
				if (count == 0) {
					_items = s_emptyArray;
					_size = 0;
				} else {
					// The claimed array may be longer than count, so _size, not Length, marks the
					// end.
					_items = ArrayPool<T>.Claim(count);
					c.CopyTo(_items, 0);
					_size = count;
				}
			} else {
				_size = 0;
				_items = s_emptyArray;
				using (var en = collection.GetEnumerator()) {
					while (en.MoveNext()) Add(en.Current);
				}
			}
		}

		public int Capacity {
			get => _items.Length;
			set {
				// Any change of length moves the items to a fresh pooled array and returns the old
				// one, so outside references to _items go stale.
				if (value != _items.Length) {
					if (value > 0) {
						var newItems = ArrayPool<T>.Claim(value);
						if (_size > 0) Array.Copy(_items, 0, newItems, 0, _size);
						var prevItems = _items;
						_items = newItems;
						Release(prevItems);
					} else {
						Release(_items);
						_items = s_emptyArray;
					}
				}
			}
		}

		public int Count => _size;

		/// <summary>
		/// Returns a reference into the backing array, bounded only by its length, not by Count.
		/// After growth, Clear or Dispose the reference still points into the old array, which the
		/// pool may already have handed out again.
		/// </summary>
		public ref T this [int index] {
			get {
				return ref _items[index];
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Add (T item) {
			var items = _items;
			var size = _size;
			// One unsigned compare covers the fast path when a free slot exists.
			if ((uint)size < (uint)items.Length) {
				_size = size + 1;
				items[size] = item;
			} else {
				EnsureCapacity(size + 1);
				_size = size + 1;
				_items[size] = item;
			}
		}

		public void AddRange (IEnumerable<T> collection) {
			if (collection is ICollection<T> c) {
				if (c.Count > 0) {
					var newCount = _size + c.Count;
					// Capacity is set to exactly the new count, so the array is replaced whenever
					// its length differs from that count.
					Capacity = newCount;
					c.CopyTo(_items, _size);
					_size = newCount;
				}
			} else {
				using (var en = collection.GetEnumerator()) {
					while (en.MoveNext()) Add(en.Current);
				}
			}
		}

		public int BinarySearch (int index, int count, T item, System.Collections.Generic.IComparer<T> comparer) {
			return Array.BinarySearch(_items, index, count, item, comparer);
		}

		public int BinarySearch (T item) {
			return BinarySearch(0, Count, item, null);
		}

		public int BinarySearch (T item, System.Collections.Generic.IComparer<T> comparer) {
			return BinarySearch(0, Count, item, comparer);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Clear () {
			var size = _size;
			if (size == 0) return;
			// Reference slots are nulled before the array goes back to the pool, so it keeps no
			// objects alive.
			if (!(typeof(T)).IsValueType) {
				int i = size;
				while (i-- > 0) _items[i] = default;
			}
			_size = 0;
			// Unlike List.Clear, this returns the storage to the pool; the next Add claims a new
			// array.
			Release(_items);
			_items = s_emptyArray;
		}

		public bool Contains (T item) {
			if (_size == 0) return false;
			return IndexOf(item) != -1;
		}

		public UList<TOutput> ConvertAll<TOutput>(System.Converter<T, TOutput> converter) where TOutput : IEquatable<TOutput>
		{
			var list = new UList<TOutput>(_size);
			for (int i = 0; i < _size; i++) {
				// Writes straight into the claimed array. With _size 0 no array is claimed and the
				// loop does not run.
				list._items[i] = converter(_items[i]);
			}
			list._size = _size;
			return list;
		}

		public void CopyTo (T[] array) {
			CopyTo(array, 0);
		}

		public void CopyTo (int index, T[] array, int arrayIndex, int count) {
			Array.Copy(_items, index, array, arrayIndex, count);
		}

		public void CopyTo (T[] array, int arrayIndex) {
			Array.Copy(_items, 0, array, arrayIndex, _size);
		}

		void EnsureCapacity (int min) {
			if (_items.Length < min) {
				// Grows to the smallest 16·2ⁿ that is not below min: min 17 gives 32, and min 40
				// gives 64.
				int newCapacity = DefaultFirstCapacity;
				while (newCapacity < min) newCapacity <<= 1;
				Capacity = newCapacity;
			}
		}

		public bool Exists (System.Predicate<T> match) {
			return FindIndex(match) != -1;
		}

		public T Find (System.Predicate<T> match) {
			for (int i = 0; i < _size; i++) {
				if (match(_items[i])) {
					return _items[i];
				}
			}
			return default;
		}

		public UList<T> FindAll (System.Predicate<T> match) {
			UList<T> list = new UList<T>(0);
			for (int i = 0; i < _size; i++) {
				if (match(_items[i])) {
					list.Add(_items[i]);
				}
			}
			return list;
		}

		public int FindIndex (System.Predicate<T> match) {
			return FindIndex(0, _size, match);
		}

		public int FindIndex (int startIndex, System.Predicate<T> match) {
			return FindIndex(startIndex, _size - startIndex, match);
		}

		public int FindIndex (int startIndex, int count, System.Predicate<T> match) {
			int endIndex = startIndex + count;
			for (int i = startIndex; i < endIndex; i++) {
				if (match(_items[i])) {
					return i;
				}
			}
			return -1;
		}

		public T FindLast (System.Predicate<T> match) {
			for (int i = _size - 1; i >= 0; i--) {
				if (match(_items[i])) {
					return _items[i];
				}
			}
			return default;
		}

		public int FindLastIndex (System.Predicate<T> match) {
			return FindLastIndex(_size - 1, _size, match);
		}

		public int FindLastIndex (int startIndex, System.Predicate<T> match) {
			// Searches from startIndex down to index 0.
			return FindLastIndex(startIndex, startIndex + 1, match);
		}

		public int FindLastIndex (int startIndex, int count, System.Predicate<T> match) {
			int endIndex = startIndex - count;
			for (int i = startIndex; i > endIndex; i--) {
				if (match(_items[i])) {
					return i;
				}
			}
			return -1;
		}

		public void ForEach (System.Action<T> action) {
			for (int i = 0; i < _size; i++) action(_items[i]);
		}

		/// <summary>
		/// Enumerator for UList.
		/// Custom type to make it non-allocating when iterating with foreach.
		/// Since UList is a struct it can make copies, if the copy is modified the original will not notice.
		/// </summary>
		public struct Enumerator : IEnumerator<T>, IEnumerator {
			T[] _list;
			T _current;
			int _index;
			int count;

			/// <summary>
			/// Copies the array reference and the count. Items added later are not seen, but
			/// in-place writes to the first count slots are.
			/// </summary>
			internal Enumerator (ref UList<T> list) {
				_list = list._items;
				count = list._size;
				_index = 0;
				_current = default;
			}

			public void Dispose () {
			}

			public bool MoveNext () {
				if ((uint)_index < (uint)count) {
					_current = _list[_index];
					_index++;
					return true;
				}
				return false;
			}

			public T Current => _current;

			object IEnumerator.Current => Current;

			void IEnumerator.Reset () {
				_index = 0;
				_current = default;
			}
		}

		public Enumerator GetEnumerator () {
			return new Enumerator(ref this);
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator () {
			return new Enumerator(ref this);
		}

		IEnumerator IEnumerable.GetEnumerator () {
			return new Enumerator(ref this);
		}

		public UList<T> GetRange (int index, int count) {
			var list = new UList<T>(count);
			Array.Copy(_items, index, list._items, 0, count);
			list._size = count;
			return list;
		}

		public int IndexOf (T item) {
			int size = _size;
			for (int i = 0; i < size; i++) {
				// Uses the stored item's IEquatable Equals, while LastIndexOf uses
				// EqualityComparer<T>.Default.
				if (_items[i] == null ? item == null : _items[i].Equals(item)) return i;
			}
			return -1;
		}

		public void Insert (int index, T item) {
			if (_size == _items.Length) EnsureCapacity(_size + 1);
			if (index < _size) {
				// Moves the tail up one slot to free the slot at index.
				Array.Copy(_items, index, _items, index + 1, _size - index);
			}
			_items[index] = item;
			_size++;
		}

		public int LastIndexOf (T item) {
			var size = _size;
			var items = _items;
			while (--size >= 0) {
				if (EqualityComparer<T>.Default.Equals(items[size], item)) return size;
			}
			return -1;
		}

		public bool Remove (T item) {
			var index = IndexOf(item);
			if (index >= 0) {
				RemoveAt(index);
				return true;
			}
			return false;
		}

		public int RemoveAll (System.Predicate<T> match) {
			// Skips kept items at the front, so nothing is written before the first match.
			int index = 0;
			while (index < _size && !match(_items[index])) index++;
			if (index >= _size) return 0;
			// index is the write position and readIndex the read position, so kept items move down in
			// their original order.
			int readIndex = index + 1;
			while (readIndex < _size) {
				while (readIndex < _size && match(_items[readIndex])) readIndex++;
				if (readIndex < _size) {
					_items[index++] = _items[readIndex++];
				}
			}
			// Slots past the new end are nulled for reference types.
			if (!typeof(T).IsValueType) {
				int size = _size;
				for (int i = index; i < size; i++) _items[i] = default;
			}
			// The number of items removed.
			var removedCount = _size - index;
			_size = index;
			return removedCount;
		}

		public void RemoveAt (int index) {
			// Items above index shift down one slot, then the freed last slot is reset.
			_size--;
			if (index < _size) {
				var items = _items;
				for (int i = _size; index < i; index++) {
					items[index] = items[index + 1];
				}
			}
			_items[_size] = default;
		}

		public void RemoveRange (int index, int count) {
			if (count <= 0) return;
			int oldSize = _size;
			// Items after the range move down by count.
			_size -= count;
			for (; index < _size; index++)
				_items[index] = _items[index + count];
			if (!typeof(T).IsValueType) {
				while (index < oldSize) _items[index++] = default;
			}
		}

		public void Reverse () {
			Reverse(0, Count);
		}

		public void Reverse (int index, int count) {
			if (count > 1) Array.Reverse(_items, index, count);
		}

		public void Sort () {
			Sort(0, Count, null);
		}

		public void Sort (System.Collections.Generic.IComparer<T> comparer) {
			Sort(0, Count, comparer);
		}

		public void Sort (int index, int count, System.Collections.Generic.IComparer<T> comparer) {
			if (count > 1)
				Array.Sort(_items, index, count, comparer);
		}

		public T[] ToArray () {
			// An empty list returns the shared empty array, not a new one.
			if (_size == 0) return s_emptyArray;
			T[] array = new T[_size];
			Array.Copy(_items, 0, array, 0, _size);
			return array;
		}

		public bool TrueForAll (System.Predicate<T> match) {
			var items = _items;
			for (int i = 0; i < _size; i++) {
				if (!match(items[i])){
					return false;
				}
			}
			return true;
		}

		public void Dispose () {
			var items = _items;
			// The fields are reset before the release, so this value never refers to a released
			// array; copies of the struct still do.
			_size = 0;
			_items = s_emptyArray;
			Release(items);
		}

		/// <summary>
		/// Returns the internal array, which was retrieved from the pool and may be longer than the list.
		/// The UList will be empty afterwards.
		/// This is useful if you want to transfer ownership of the data to some other system.
		/// </summary>
		public T[] MoveToArray () {
			// The array is not released, and the caller takes ownership of it. The count is lost
			// here, so read Count first.
			var items = _items;
			_size = 0;
			_items = s_emptyArray;
			return items;
		}
	}
}
