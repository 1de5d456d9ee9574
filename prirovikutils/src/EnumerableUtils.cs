/*
 * Extension helpers over sequences. Emptiness and position lookups take a fast path through
 * IList<T> when they can, and otherwise walk the sequence once. An element-by-element copy fills a
 * non-generic list. Full outer and left joins fill a missing side with null. A pairwise equality
 * check runs on a delegate, and eager per-item actions return the same sequence. No method keeps
 * state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace prirovik.utils
{

	public static class EnumerableUtils
	{

		/// <summary>
		/// Returns at the first element, so even an endless sequence costs a single MoveNext.
		/// </summary>
		public static bool IsEmpty(this IEnumerable sequence)
		{
			ThrowHelper.ThrowIfNull(sequence, "sequence");
			foreach (var item in sequence) return false;
			return true;
		}

		/// <summary>
		/// On a miss, item is default(T) and count is the number of elements seen; a 3-element
		/// sequence asked for index 5 gives false with count 3. On a hit through the list path,
		/// count is set to index.
		/// </summary>
		public static bool TryGetItem<T>(this IEnumerable<T> sequence, int index, out T item, out int count)
		{
			ThrowHelper.ThrowIfNull(sequence, "sequence");
			if (index < 0) throw new ArgumentOutOfRangeException("index");

			item = default(T);
			IList<T> list = sequence as IList<T>;
			if (list != null)
			{
				if (index >= list.Count)
				{
					count = list.Count;
					return false;
				}

				item = list[index];
				count = index;
				return true;
			}

			count = 0;
			foreach (var element in sequence)
			{
				if (index == count)
				{
					item = element;
					return true;
				}
				count++;
			}
			return false;
		}

		/// <summary>
		/// On a miss, index ends equal to the element count on both paths. A list matches with its
		/// own IndexOf, and a walked sequence matches with the default comparer.
		/// </summary>
		public static bool FindIndex<T>(this IEnumerable<T> sequence, T item, out int index)
		{
			ThrowHelper.ThrowIfNull(sequence, "sequence");

			IList<T> list = sequence as IList<T>;
			if (list != null)
			{
				index = list.IndexOf(item);
				if (index >= 0) return true;
				index = list.Count;
				return false;
			}

			EqualityComparer<T> comparator = EqualityComparer<T>.Default;
			index = 0;
			foreach (var element in sequence)
			{
				if (comparator.Equals(element, item)) return true;
				index++;
			}
			return false;
		}

		public static void CopyToArray<T>(this ICollection<T> collection, IList array, int arrayIndex)
		{
			if (array == null) throw new ArgumentNullException("array");
			if (arrayIndex < 0) throw new ArgumentOutOfRangeException("arrayIndex");

			// Room is checked before each element, so elements copied before an overflow stay in
			// array. Copying 2 items into a 3-slot list at index 2 writes slot 2 and then throws.
			foreach (T element in collection)
			{
				if (array.Count <= arrayIndex) throw new ArgumentException("There is not enough room to copy elements", "array");
				array[arrayIndex++] = element;
			}
		}

		#region Sequence Joins

		public static IEnumerable<TResult> FullOuterJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector, IEqualityComparer<TKey> comparer)
			where TOuter : class
			where TInner : class
		{
			ThrowHelper.ThrowIfNull(outer, "outer");
			ThrowHelper.ThrowIfNull(inner, "inner");
			ThrowHelper.ThrowIfNull(outerKeySelector, "outerKeySelector");
			ThrowHelper.ThrowIfNull(resultSelector, "resultSelector");
			ThrowHelper.ThrowIfNull(comparer, "comparer");

			// Both lookups are built eagerly here. outerLookup is what lets the inner-only pass
			// drop inner items whose key some outer item has.
			ILookup<TKey, TInner> innerLookup = inner.ToLookup(innerKeySelector, comparer);
			ILookup<TKey, TOuter> outerLookup = outer.ToLookup(outerKeySelector, comparer);

			// The SelectMany over a single null keeps this filter deferred until enumeration, and
			// pairs each unmatched inner item with a null outer.
			IEnumerable<TResult> inner_only_joined = new TInner[] { null }.SelectMany(_ => inner.Where(innerItem => !outerLookup.Contains(innerKeySelector(innerItem))), (_, innerItem) => resultSelector(null, innerItem));
			// Each outer item yields one result per matching inner item, or one result with a null
			// inner. Outer keys {1,2} and inner keys {2,3} give (1,null), (2,2), then (null,3).
			return outer.SelectMany(outerItem => innerLookup[outerKeySelector(outerItem)].Any() ? innerLookup[outerKeySelector(outerItem)] : new TInner[] { null }, resultSelector)
				.Concat(inner_only_joined);
		}

		public static IEnumerable<TResult> FullOuterJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector)
			where TOuter : class
			where TInner : class
		{
			return FullOuterJoin(outer, inner, outerKeySelector, innerKeySelector, resultSelector, EqualityComparer<TKey>.Default);
		}

		public static IEnumerable<TResult> LeftJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector, IEqualityComparer<TKey> keyComparer)
			where TOuter : class
			where TInner : class
		{
			ThrowHelper.ThrowIfNull(outer, "outer");
			ThrowHelper.ThrowIfNull(inner, "inner");
			ThrowHelper.ThrowIfNull(outerKeySelector, "outerKeySelector");
			ThrowHelper.ThrowIfNull(resultSelector, "resultSelector");
			ThrowHelper.ThrowIfNull(keyComparer, "comparer");

			// DefaultIfEmpty turns an empty group into a single null inner, so every outer item
			// yields at least one result.
			return outer.GroupJoin(inner, outerKeySelector, innerKeySelector, (outerItem, innerItems) => new { Outer = outerItem, InnerItems = innerItems }, keyComparer)
						.SelectMany(group => group.InnerItems.DefaultIfEmpty(), (group, innerItem) => resultSelector(group.Outer, innerItem));
		}

		public static IEnumerable<TResult> LeftJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner, Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector)
			where TOuter : class
			where TInner : class
		{
			return LeftJoin(outer, inner, outerKeySelector, innerKeySelector, resultSelector, EqualityComparer<TKey>.Default);
		}

		#endregion

		#region SequenceEqual by Func

		public static bool SequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> comparator)
		{
			using (IEnumerator<T> first_enumerator = first.GetEnumerator())
			using (IEnumerator<T> second_enumerator = second.GetEnumerator())
			{
				while (true)
				{
					bool first_has_item = first_enumerator.MoveNext();
					bool second_has_item = second_enumerator.MoveNext();
					if (first_has_item && second_has_item)
					{
						if (!comparator(first_enumerator.Current, second_enumerator.Current)) return false;
						continue;
					}
					// Reached when either side runs out, and true only if both ended together.
					// Lengths 2 and 3 compare false even when both pairs match.
					return first_has_item == second_has_item;
				}
			}
		}

		#endregion

		#region Additional Actions

		/// <summary>
		/// Runs the action on every item at once rather than lazily, so a chained query enumerates
		/// the sequence again.
		/// </summary>
		public static IEnumerable<T> ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
		{
			ThrowHelper.ThrowIfNull(sequence, "sequence");
			foreach (var item in sequence)
			{
				action(item);
			}
			return sequence;
		}

		public static IEnumerable<T> ForEach<T>(this IEnumerable<T> sequence, Action<T, Action> action)
		{
			ThrowHelper.ThrowIfNull(sequence, "sequence");
			bool stop = false;
			Action stop_handler = () => stop = true;
			foreach (var item in sequence)
			{
				// The flag is checked before each item. Calling the stop action lets the current
				// call finish and skips every later item.
				if (stop) break;
				action(item, stop_handler);
			}
			return sequence;
		}

		#endregion

	}

}
