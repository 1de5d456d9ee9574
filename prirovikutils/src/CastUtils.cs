/*
 * Extension helpers that classify values by runtime type and convert them between types, treating
 * DBNull the same as null. MayCast checks whether a value already fits the target type. ChangeType
 * converts through Convert.ChangeType with the invariant culture and unwraps Nullable targets.
 * CastOrConvert tries the first and falls back to the second, and the Try variants turn any
 * exception into a false result.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

namespace prirovik.utils
{
	/// <summary>
	/// 对象类型转换和类型信息判断的概括
	/// </summary>
	public static class CastUtils
	{
		public static bool IsNull(this object v)
		{
			return v == null || v is DBNull;
		}

		/// <summary>
		/// Enum types count as numbers here, because Type.GetTypeCode reports an enum's underlying
		/// type; Char, Boolean and Nullable types do not.
		/// </summary>
		public static bool IsNumberType(this Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.Decimal:
				case TypeCode.Double:
				case TypeCode.Single:
					return true;
				default:
					return false;
			}
		}

		public static bool IsNumber(this object v)
		{
			return !v.IsNull() && v.GetType().IsNumberType();
		}

		public static bool IsFloat(this object v)
		{
			return v is Double || v is Single || v is Decimal;
		}

		public static bool IsZero(dynamic v)
		{
			// The numeric test comes first, so the dynamic v == 0 is only evaluated on numbers;
			// 0.0 and 0m also count as zero.
			return IsNumber(v) && v == 0;
		}

		public static bool IsNullableType(this Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof (Nullable<>));
		}

		public static bool IsArray(this object v)
		{
			// Strings and dictionaries are enumerable but are excluded, so only list-like
			// sequences count.
			return v is IEnumerable && !(v is String) && !(v is IDictionary);
		}

		public static string GetTypeName(this object obj)
		{
			return obj.IsNull() ? "null" : obj.GetType().Name;
		}

		public static int ToInt(this string text)
		{
			// Null or empty text gives 0. Underscores are dropped first, so "1_000" parses to
			// 1000, while other bad or overflowing text throws.
			return string.IsNullOrEmpty(text) ? 0
				: Int32.Parse(text.Replace("_", ""), CultureInfo.InvariantCulture);
		}

		public static double ToDouble(this string text)
		{
			return string.IsNullOrEmpty(text) ? 0
				: Double.Parse(text, CultureInfo.InvariantCulture);
		}

		public static uint ToUInt(this object obj)
		{
			try
			{
				var i = Convert.ToUInt64(obj);
				// The value is widened to 64 bits and then truncated, so 4294967297 gives 1;
				// negatives or unconvertible input throw inside Convert and end up as 0.
				return unchecked((uint)i);
			}
			catch
			{
				return 0;
			}
		}

		public static bool ToBool(this object obj)
		{
			if (obj.IsNull())
				return false;
			if (obj is Boolean)
				return (Boolean)obj;
			// Strings are tested before IEnumerable, so any non-empty string, even "0" or "false",
			// is true instead of going through the collection check.
			if (obj is String)
				return ((String)obj).Length != 0;
			if (obj is IEnumerable)
				return !((IEnumerable)obj).IsEmpty();
			if (IsZero(obj))
				return false;
			return true;
		}

		/// <summary>
		/// 方法的输入应为上下文类型
		/// </summary>
		/// <param name="value">要进行类型转换的变量</param>
		/// <param name="type">转换的目标类型</param>
		/// <returns></returns>
		public static bool MayCast(this object value, Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			if (value.IsNull())
				return !type.IsValueType || type.IsNullableType();
			var origi_type = value.GetType();
			// No numeric widening is considered: a boxed int against typeof(long) gives false,
			// which CastOrConvert then sends to ChangeType.
			return origi_type.Equals(type) || origi_type.IsSubclassOf(type) || type.IsAssignableFrom(origi_type);
		}

		/// <summary>
		/// 方法的输入应为上下文类型
		/// </summary>
		/// <typeparam name="T">转换的目标类型</typeparam>
		/// <param name="value">要进行类型转换的变量</param>
		/// <returns></returns>
		public static bool MayCast<T>(this object value)
		{
			return MayCast(value, typeof (T));
		}

		/// <summary>
		/// 转换类型
		/// </summary>
		/// <param name="value">要进行类型转换的变量</param>
		/// <param name="type">转换的目标类型</param>
		/// <returns></returns>
		public static object ChangeType(this object value, Type type)
		{
			if (type == null) throw new ArgumentNullException("type");
			// For a Nullable target, null stays null and any other value is converted to the
			// underlying type, so "12" to int? yields 12.
			if (type.IsNullableType())
			{
				if (value.IsNull())
					return null;
				type = (new NullableConverter(type)).UnderlyingType;
			}
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 转换类型
		/// </summary>
		/// <typeparam name="T">转换的目标类型</typeparam>
		/// <param name="value">要进行类型转换的变量</param>
		/// <returns></returns>
		public static T ChangeType<T>(this object value)
		{
			return (T)ChangeType(value, typeof (T));
		}

		/// <summary>
		/// 两种类型转换方式的组合
		/// </summary>
		/// <param name="value">要进行类型转换的变量</param>
		/// <param name="type">转换的目标类型</param>
		/// <returns></returns>
		public static object CastOrConvert(this object value, Type type)
		{
			// A castable DBNull becomes null here, so callers never receive DBNull. A long 5 with
			// target int is not castable and comes back as int 5 through Convert.
			return value.MayCast(type) ? (value.IsNull() ? null : value) : value.ChangeType(type);
		}

		/// <summary>
		/// 两种类型转换方式的组合
		/// </summary>
		/// <typeparam name="T">转换的目标类型</typeparam>
		/// <param name="value">要进行类型转换的变量</param>
		/// <returns></returns>
		public static T CastOrConvert<T>(this object value)
		{
			return (T)CastOrConvert(value, typeof (T));
		}

		public static bool TryCastOrConvert(this object value, Type type, out object result)
		{
			try
			{
				result = CastOrConvert(value, type);
				return true;
			}
			catch
			{
				result = null;
				return false;
			}
		}

		public static bool TryCastOrConvert<T>(this object value, out T result)
		{
			try
			{
				result = CastOrConvert<T>(value);
				return true;
			}
			catch
			{
				result = default(T);
				return false;
			}
		}
	}
}
