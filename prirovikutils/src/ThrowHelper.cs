/*
 * Throws ArgumentNullException with the given name when a reference argument is null.
 */
using System;

namespace prirovik.utils
{
    internal static class ThrowHelper
    {
        internal static void ThrowIfNull<T>(this T argument, string name) where T : class
        {
            if (argument == null)
                throw new ArgumentNullException(name);
        }
    }
}
