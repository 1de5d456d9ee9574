using System;

namespace prirovik.utils
{
	/// <summary>
	/// Named logger behind Log: every line goes to the standard error stream, prefixed with its level
	/// and the logger's name, so that command output on the standard output stays clean.
	/// </summary>
	public class Logger
	{
		private readonly string _name;

		public Logger(string name)
		{
			_name = name;
		}

		public void Message(string message, params object[] args) { write("MESSAGE", message, args); }

		public void Info(string message, params object[] args) { write("INFO", message, args); }

		public void Warn(string message, params object[] args) { write("WARN", message, args); }

		public void Debug(string message, params object[] args) { write("DEBUG", message, args); }

		public void Error(string message, params object[] args) { write("ERROR", message, args); }

		public void Error(string message, Exception e) { write("ERROR", message + ": {0}", new object[] { e }); }

		public void Fatal(string message, params object[] args) { write("FATAL", message, args); }

		public void Fatal(string message, Exception e) { write("FATAL", message + ": {0}", new object[] { e }); }

		public void Flush()
		{
			Console.Error.Flush();
		}

		private void write(string level, string message, object[] args)
		{
			var text = args == null || args.Length == 0 ? message : string.Format(message, args);
			Console.Error.WriteLine("{0} [{1}] {2}", level, _name, text);
		}
	}
}
