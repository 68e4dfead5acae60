/*
 * Reports progress on the console as a percentage rewritten on one line with a carriage return.
 * Status text goes on a new line and is also passed to the optional LogWriter.
 */
using ZenleZa.Quaralix.Launcher;
using System;

namespace ZenleZa.Quaralix.Backup;

internal class Progress : IProgress
{
    private long _maximum;
    private long _minimum;
    private DateTime _lastUpdate;

    public Progress()
    {
        _minimum = 0;
        _maximum = 100;
    }

    public bool IsCancelRequested { get; set; }

    public Action<string> LogWriter { get; set; }

    public void ClearProgress()
    {
        Console.Write("\n");
    }

    public void UpdateProgress(long value)
    {
        // Value is divided by the maximum alone, so a value of 50 with a maximum of 200 gives 25.
        double percent = (value / (double)_maximum) * 100;

        // Redraws are throttled to one per 100 ms, but exactly 100 percent is still printed so the
        // final value shows.
        if ((DateTime.Now - _lastUpdate).TotalMilliseconds > 100 || percent == 100)
        {
            Console.Write("\r\t{0:N0}%", percent);
            _lastUpdate = DateTime.Now;
        }
    }

    public void UpdateProgress(long minimum, long maximum, long value)
    {
        _minimum = minimum;
        _maximum = maximum;

        UpdateProgress(value);
    }

    public void UpdateStatusText(string text)
    {
        Console.WriteLine("\n" + text);
        LogWriter?.Invoke(text);
    }
}
