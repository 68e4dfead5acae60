/*
 * Lazily creates one shared file log, BackupLog.txt, in the default backup log directory, and lets
 * callers prune its expired entries.
 */
using ZenleZa.Quaralix.Launcher.Backup;
using ZenleZa.Quaralix.Launcher.Tools.Logging;

namespace ZenleZa.Quaralix.Backup;

internal static class ApplicationLog
{
    private static FileLog _log;

    internal static void Clean()
    {
        // Clean does nothing until Get has created the log.
        if (_log is not null)
        {
            _log.CleanExpiredLogs();
        }
    }

    internal static ILog Get()
    {
        _log ??= new FileLog(GetApplicationLogDirectory(), "BackupLog.txt");

        return _log;
    }

    private static string GetApplicationLogDirectory()
    {
        return BackupTaskSettings.DefaultLogDirectory;
    }
}
