/*
 * Recycles reference objects through a per-type static ring of eight slots, plus extension methods
 * that reset a collection, StringBuilder or Stopwatch before handing it back. Free writes into the
 * slot after fetchPoint and advances it, while Alloc takes the slot at fetchPoint and steps back.
 * The pool therefore returns the most recently freed object first and creates a new instance when
 * the current slot is empty.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using u;
using UnityEngine;
using Debug = System.Diagnostics.Debug;
using Activator = System.Activator;
using System.Diagnostics;
using System.Text;
using RuntimeInitializeOnLoadMethodAttribute = UnityEngine.RuntimeInitializeOnLoadMethodAttribute;

namespace u {
	/// <summary>
	/// Abstract with only a protected constructor, so only derived types can be instantiated.
	/// </summary>
	public abstract class LayerDoc
	{
		protected LayerDoc() { }
	}

	// not thread safe/ lazy. just for ease of repeated use
	public static class Pool<T> where T : class, new() {
		const int size = 8;
		const int arrayMask = size-1;
		static readonly T[] _items = new T[size];

		static int fetchPoint;

		internal static bool IsEmpty() {
			for (int i=0; i<size; ++i) if(_items[i]!=null) return false;
			return true;
		}

		public static T Alloc() {
			// items are dropped into the array in sequence -- so we are going to fetch it in sequence, too
			int idx = fetchPoint;
			// E.g. from fetchPoint 0, Free(a) and Free(b) fill slots 1 and 2; Alloc then returns b
			// and moves to 1, then returns a and moves to 0, and a further Alloc finds slot 0
			// empty and creates a new object.
			var item = _items[idx];
			// CompareExchange nulls the slot only if it still holds item; otherwise a fresh
			// instance is created instead.
			if(item!=null 
				&& item == Interlocked.CompareExchange(ref _items[idx], null, item) // compare and xchg
				) {
				fetchPoint = (idx-1)&arrayMask;
				return item;
			}
			return Activator.CreateInstance<T>();
		}

		public static void Free(T obj) {
			// to alloc we pull from existing buffer. to free we're adding things to the buffer in the opposite order
			int idx = (fetchPoint+1) & arrayMask;
			_items[idx] = obj;
			fetchPoint = idx;
		}

		[Conditional("DEVELOPMENT_BUILD")]
		[Conditional("UNITY_EDITOR")]
		static void Validate(object obj) {
			var items = _items;
			for (int i = 0; i < size; i++) {
				Debug.Assert(items[i] != obj, "The exact same object added to the pool twice? Double-free is an error");
			}
		}
	}

	public static class PoolExtensions
	{
		const int Threshold = 1024;
		public static void _Free<T>(T obj) where T:class, new() => Pool<T>.Free(obj);

		public static void Free( this StringBuilder sb, int trim = 4096) {
			if (sb == null) return;
			sb.Clear();
			// Capacity is capped at trim, 4096 by default, so a pooled builder does not keep a
			// large buffer alive.
			if (sb.Capacity > trim) sb.Capacity = trim;
			_Free(sb);
		}
		public static void Free(this Stopwatch watch) {
			if (watch == null) return;
			watch.Reset();
			_Free(watch);
		}

		public static void Free<T>(this HashSet<T> set, int trimCapacity=Threshold) {
			if (set == null) return;
			// Count is captured before Clear resets it to zero, so the trim decision uses the size
			// the set had reached.
			int count = set.Count;
			set.Clear();
			if (count > trimCapacity) set.TrimExcess();
			_Free(set);
		}

		public static void Free<T>(this SortedSet<T> set) {
			if (set == null) return;
			set.Clear();
			_Free(set);
		}

		public static void Free<T>(this Stack<T> set) {
			if (set == null) return;
			int count = set.Count;
			set.Clear();
			if (count > Threshold) set.TrimExcess();
			_Free(set);
		}
		public static void Free<T>(this Queue<T> set) {
			if (set == null) return;
			int count = set.Count;
			set.Clear();
			if (count > Threshold) set.TrimExcess();
			_Free(set);
		}
		public static void Free<TKey, TValue>(this Dictionary<TKey, TValue> set, int trimCapacity=Threshold)
		{
			if (set == null) return;
			int count = set.Count;
			set.Clear();
			// A dictionary that held more than trimCapacity entries is cleared but not pooled,
			// leaving it to the garbage collector.
			if (count > trimCapacity) return;
			_Free(set);
		}
		public static void Free<TKey, TValue>(this SortedList<TKey, TValue> set, int trimCapacity=Threshold)
		{
			if (set == null) return;
			int count = set.Count;
			set.Clear();
			if (count > trimCapacity)  set.TrimExcess();
			_Free(set);
		}
		/// <summary>
		/// The receiver is ignored and only supplies T for the pooled List&lt;T&gt;.
		/// </summary>
		public static List<T> PoolAlloc<T>(this List<T> a) => Pool<List<T>>.Alloc();
		public static void Free<T>(this List<T> list, int trimCapacity = 1024) {
			if (list == null) return;
			list.Clear();
			if (list.Capacity > trimCapacity) list.Capacity = trimCapacity;
			_Free(list);
		}
	}
}
