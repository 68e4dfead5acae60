/*
 * Appends timestamped messages to a text file at a fixed path, creating its directory when needed
 * and swallowing any I/O failure so that logging never interrupts the caller. Exceptions are
 * rendered with type, message and stack trace, recursing through inner exceptions.
 */
using System;
using System.IO;
using System.Text;

namespace ZenleZa.Quaralix.Backup
{
	internal class Log
	{
		private readonly string _path;

		public Log(string path)
		{
			_path = path;
		}

		internal void LogException(Exception exception)
		{
			LogMessage(GetExceptionMessage(exception), true);
		}

		/// <summary>
		/// Each call opens the file in append mode and closes it again, so no handle is kept
		/// between messages.
		/// </summary>
		internal void LogMessage(string message, bool isError)
		{
			try
			{
				CreateDirectory();

				using (StreamWriter logWriter = new StreamWriter(_path, true))
				{
					logWriter.WriteLine(FormatTimestampedMessage(message, isError));
				}
			}
			catch
			{
			}
		}

		private static string FormatTimestampedMessage(string message, bool isError)
		{
			// Errors get a fixed prefix and a trailing period. The line then consists of the local
			// time as day-month-two-digit-year and 24-hour time, a tab, and the text.
			string prefix = isError ? "Wystąpił błąd: " + message + "." : message;

			return $"{DateTime.Now:dd-MM-yy HH:mm:ss}\t{prefix}";
		}

		private static string GetExceptionMessage(Exception exception)
		{
			StringBuilder exceptionString = new StringBuilder();

			exceptionString
				.AppendLine($"{exception.GetType().FullName} -- {exception.Message}")
				.AppendLine(exception.StackTrace);

			if (exception.InnerException != null)
			{
				exceptionString
					.AppendLine("---- InnerException: ")
					.Append(GetExceptionMessage(exception.InnerException));
			}

			return exceptionString.ToString();
		}

		private void CreateDirectory()
		{
			string directory = Path.GetDirectoryName(_path);

			// A bare file name has no directory part, so nothing is created and the file is
			// written relative to the current directory.
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
		}
	}
}
