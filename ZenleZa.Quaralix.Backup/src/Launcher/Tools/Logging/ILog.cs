using System;

namespace ZenleZa.Quaralix.Launcher.Tools.Logging
{
	/// <summary>
	/// The settings readers accept a null log and skip logging. The workflow does not.
	/// </summary>
	internal interface ILog
	{
		void LogError(string message);

		void LogException(Exception exception);

		void LogException(Exception exception, string message);

		void LogMessage(string message);
	}
}
