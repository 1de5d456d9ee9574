using System;

namespace prirovik.utils
{
	public static class ObjectUtils
	{
		/// <summary>
		/// then(source) when the condition holds, otherwise source itself; keeps optional query steps
		/// inline.
		/// </summary>
		public static T If<T>(this T source, bool condition, Func<T, T> then)
		{
			return condition ? then(source) : source;
		}
	}
}
