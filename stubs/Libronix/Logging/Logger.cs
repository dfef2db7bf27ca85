// Stand-in for the Libronix utility library (not served here): a logger that writes to standard error.
using System;
using System.Globalization;

namespace Libronix.Utility.Logging
{
	/// <summary>
	/// Writes formatted log messages to standard error.
	/// </summary>
	public sealed class Logger
	{
		/// <summary>
		/// Creates a logger whose messages carry the specified name.
		/// </summary>
		public Logger(string name) => m_name = name;

		/// <summary>
		/// Logs information.
		/// </summary>
		public void Info(string format, params object[] args) => Write("INFO", null, format, args);

		/// <summary>
		/// Logs a warning.
		/// </summary>
		public void Warn(string format, params object[] args) => Write("WARN", null, format, args);

		/// <summary>
		/// Logs a warning with the exception that caused it.
		/// </summary>
		public void Warn(Exception exception, string format, params object[] args) => Write("WARN", exception, format, args);

		private void Write(string level, Exception exception, string format, object[] args) =>
			Console.Error.WriteLine($"{m_name} {level}: {string.Format(CultureInfo.InvariantCulture, format, args)}{(exception is null ? "" : " " + exception)}");

		private readonly string m_name;
	}
}
