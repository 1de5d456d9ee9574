/*
 * Bulk-add and conditional-remove extensions for any IDictionary. Values are written through the
 * indexer, so a later item with the same key replaces the earlier one instead of throwing. The add
 * methods return the target so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace prirovik.utils
{
	/// <summary>
	/// Summary description for DictionaryUtils
	/// </summary>
	public static class DictionaryUtils
	{
		/// <summary>
		/// 键值都从列表中分别取出，当同一个键非法重复时，会以当前的内容覆盖旧值
		/// </summary>
		/// <typeparam name="TKey">字典的键类型</typeparam>
		/// <typeparam name="TValue">被添加的值的类型</typeparam>
		/// <param name="target">目标字典</param>
		/// <param name="range">值的IEnumerable列表</param>
		/// <param name="key_selector">获取键值的方法</param>
		/// <returns></returns>
		public static IDictionary<TKey, TValue> AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target,
		                                                               IEnumerable<TValue> range,
		                                                               Func<TValue, TKey> key_selector)
		{
			ThrowHelper.ThrowIfNull(target, "target");
			// Only target is checked; range and key_selector are used as given. Items "a1" and
			// "a2" with a first-letter selector leave "a" mapped to "a2".
			foreach (var item in range)
				target[key_selector(item)] = item;
			return target;
		}

		/// <summary>
		/// 键值都从列表中分别取出，当同一个键非法重复时，会以当前的内容覆盖旧值
		/// </summary>
		/// <typeparam name="TKey">字典的键类型</typeparam>
		/// <typeparam name="TValue">被添加的值的类型</typeparam>
		/// <param name="target">目标字典</param>
		/// <param name="range">值的IEnumerable列表</param>
		/// <param name="key_selector">获取键值的方法</param>
		/// <returns></returns>
		public static IDictionary<TKey, TValue> AddRange<TKey, TValue, TAny>(this IDictionary<TKey, TValue> target,
		                                                                     IEnumerable<TAny> range,
		                                                                     Func<TAny, TKey> key_selector,
		                                                                     Func<TAny, TValue> value_selector)
		{
			ThrowHelper.ThrowIfNull(target, "target");
			foreach (var item in range)
				target[key_selector(item)] = value_selector(item);
			return target;
		}

		public static int RemoveWhere<T, P>(this IDictionary<T, P> target, Predicate<T> match)
		{
			ThrowHelper.ThrowIfNull(target, "target");
			int rm = 0;
			// Keys are copied to a list first, because removing entries while enumerating the live
			// Keys collection would break the enumeration.
			foreach (var item in target.Keys.ToList())
			{
				if (match(item))
				{
					target.Remove(item);
					++rm;
				}
			}
			// This is the number of removed keys, which is 0 when nothing matches or the
			// dictionary is empty.
			return rm;
		}

	}
}
