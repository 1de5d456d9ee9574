/*
 * Static logging facade that forwards every level, and Flush, to one shared Logger named
 * "Default".
 */
namespace prirovik.utils
{
	public static class Log
	{
		public static void Message(string message, params object[] args)
		{
			Default.Message(message, args);
		}

		public static void Info(string message, params object[] args)
		{
			Default.Info(message, args);
		}

		public static void Warn(string message, params object[] args)
		{
			Default.Warn(message, args);
		}

		public static void Error(string message, params object[] args)
		{
			Default.Error(message, args);
		}

		/// <summary>
		/// The exception overloads let Error and Fatal pass an exception in place of format
		/// arguments.
		/// </summary>
		public static void Error(string message, System.Exception e)
		{
			Default.Error(message, e);
		}

		public static void Fatal(string message, params object[] args)
		{
			Default.Fatal(message, args);
		}

		public static void Fatal(string message, System.Exception e)
		{
			Default.Fatal(message, e);
		}

		public static void Debug(string message, params object[] args)
		{
			Default.Debug(message, args);
		}

		public static void Flush()
		{
			Default.Flush();
		}

		/// <summary>
		/// The logger is created on first use of any method and kept in _logger for later calls.
		/// </summary>
		private static Logger Default => _logger ?? (_logger = new Logger("Default"));

		private static Logger _logger;
	}
}
