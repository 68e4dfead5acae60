/*
 * Logger that writes every entry to the application log. Once AddTaskLog receives a non-empty
 * path, it also writes to a per-task log.
 */
using System;
using ZenleZa.Quaralix.Launcher.Tools.Logging;

namespace ZenleZa.Quaralix.Backup;

internal class WorkflowLogWrapper : ILog
{
    private readonly ILog _applicationLog;
    /// <summary>
    /// Null until AddTaskLog sets it, so every task-log write is skipped until then.
    /// </summary>
    private Log _taskLog;

    internal WorkflowLogWrapper(ILog applicationLog)
    {
        _applicationLog = applicationLog ?? throw new ArgumentNullException(nameof(applicationLog));
    }

    public void LogException(Exception exception)
    {
        _applicationLog.LogException(exception);
        _taskLog?.LogException(exception);
    }

    public void LogException(Exception exception, string message)
    {
        _applicationLog.LogException(exception, message);
        // The task log receives only the exception, and the extra message reaches the application
        // log alone.
        _taskLog?.LogException(exception);
    }

    public void LogError(string message)
    {
        _applicationLog.LogError(message);
        _taskLog?.LogMessage(message, true);
    }

    public void LogMessage(string message)
    {
        _applicationLog.LogMessage(message);
        _taskLog?.LogMessage(message, false);
    }

    internal void AddTaskLog(string taskLogPath)
    {
        // A null or empty path keeps any task log set earlier.
        if (!string.IsNullOrEmpty(taskLogPath))
        {
            _taskLog = new Log(taskLogPath);
        }
    }
}
