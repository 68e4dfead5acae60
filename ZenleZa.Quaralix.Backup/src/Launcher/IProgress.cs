namespace ZenleZa.Quaralix.Launcher
{
	/// <summary>
	/// Where a workflow reports its progress and status, and learns whether it should stop.
	/// </summary>
	internal interface IProgress
	{
		bool IsCancelRequested { get; }

		void ClearProgress();

		void UpdateProgress(long minimum, long maximum, long value);

		void UpdateStatusText(string text);
	}
}
