using System;
using System.Linq;

namespace prirovik.utils
{
	public static class ObjectUtils
	{
		/// <summary>
		/// then(source) when the condition holds, otherwise source itself; keeps optional query steps
		/// inline.
		/// </summary>
		public static IQueryable<T> If<T>(this IQueryable<T> source, bool condition, Func<IQueryable<T>, IQueryable<T>> then)
		{
			return condition ? then(source) : source;
		}
	}
}
