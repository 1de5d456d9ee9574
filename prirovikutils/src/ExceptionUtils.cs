using System;

namespace prirovik.utils
{
	public static class ExceptionUtils
	{
		/// <summary>
		/// The message of the innermost exception, which names the cause rather than its wrappers.
		/// </summary>
		public static string ExtractMessage(Exception exception)
		{
			while (exception.InnerException != null)
				exception = exception.InnerException;
			return exception.Message;
		}
	}
}
