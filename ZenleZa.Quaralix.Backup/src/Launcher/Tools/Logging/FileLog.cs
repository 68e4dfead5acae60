using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ZenleZa.Quaralix.Launcher.Tools.Logging
{
	/// <summary>
	/// A log file whose entries start with their time. Entries older than the retention period expire.
	/// Like the task log, it never lets a failed write stop the program.
	/// </summary>
	internal class FileLog : ILog
	{
		private const string TimestampFormat = "yyyy-MM-dd HH:mm:ss";
		private static readonly TimeSpan Retention = TimeSpan.FromDays(30);

		private readonly object _lock = new object();
		private readonly string _path;

		public FileLog(string directory, string fileName)
		{
			_path = Path.Combine(directory, fileName);
		}

		/// <summary>
		/// Removes the entries written before the retention period; an entry's further lines (a stack
		/// trace) go with it.
		/// </summary>
		public void CleanExpiredLogs()
		{
			lock (_lock)
			{
				try
				{
					if (!File.Exists(_path))
					{
						return;
					}

					string[] lines = File.ReadAllLines(_path);
					DateTime oldestKept = DateTime.Now - Retention;
					int firstKept = Array.FindIndex(lines, line => line.Length >= TimestampFormat.Length
						&& DateTime.TryParseExact(line.Substring(0, TimestampFormat.Length), TimestampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time)
						&& time >= oldestKept);

					File.WriteAllLines(_path, firstKept < 0 ? Array.Empty<string>() : lines.Skip(firstKept));
				}
				catch
				{
				}
			}
		}

		public void LogError(string message)
		{
			Write("BŁĄD", message);
		}

		public void LogException(Exception exception)
		{
			Write("BŁĄD", exception.ToString());
		}

		public void LogException(Exception exception, string message)
		{
			Write("BŁĄD", message + Environment.NewLine + exception);
		}

		public void LogMessage(string message)
		{
			Write("INFO", message);
		}

		private void Write(string level, string message)
		{
			lock (_lock)
			{
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(_path));
					File.AppendAllText(_path, DateTime.Now.ToString(TimestampFormat, CultureInfo.InvariantCulture) + "\t" + level + "\t" + message + Environment.NewLine);
				}
				catch
				{
				}
			}
		}
	}
}
