/*
 * Entry point that runs the backup workflow with logging and returns the workflow's exit code. The
 * log is obtained before Clean, so pruning can act on it. Any exception is printed, logged, and
 * leaves the result at 1.
 */
using ZenleZa.Quaralix.Launcher.Tools.Logging;
using System;
using System.Linq;

namespace ZenleZa.Quaralix.Backup;

internal class Program
{
    private static int Main(string[] args)
    {
        var result = 1;

        var log = new WorkflowLogWrapper(ApplicationLog.Get());

        ApplicationLog.Clean();

        LogStart(log, args);

        try
        {
            result = new Workflow(args, log).Run();
        }
        catch (Exception e)
        {
            Console.WriteLine("\nWystąpił błąd: " + e.GetType().Name);
            Console.WriteLine(e.Message);

            log.LogException(e);
        }

        return result;
    }

    private static void LogStart(ILog log, string[] args)
    {
        log.LogMessage("*****START**********************************************************************");
        log.LogMessage("Parametry: " + string.Join(", ", args.Select(x => FormatArgForLog(x))));
    }

    private static string FormatArgForLog(string arg)
    {
        // For password or settings arguments, only the text before the first "=" is logged, so
        // "xPassword=abc" is logged as "xPassword".
        if (arg.Contains("Password") || arg.StartsWith(Args.SettingsParameter))
        {
            int separatorIndex = arg.IndexOf("=");
            return separatorIndex >= 0 ? arg[..separatorIndex] : arg;
        }
        else
        {
            return arg;
        }
    }
}
