using System.Diagnostics;
using System.Reflection;
using SqlServerStandIn;
using Xunit;

namespace Backend.Tests;

/// <summary>
/// The SQL Server stand-in with the database Nexo_Firma, and a home folder of the tests' own for the
/// program's logs, deployments and transfer jobs.
/// </summary>
public sealed class BackupServer
{
    public const string Content = "dane firmy";

    public BackupServer()
    {
        Directory.CreateDirectory(Path.Combine(Root, "data"));
        Directory.CreateDirectory(Path.Combine(Root, "home"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "home"));
        File.WriteAllText(Path.Combine(Root, "data", "Nexo_Firma.mdf"), Content);
        File.WriteAllText(Path.Combine(Root, "data", "Nexo_Firma.properties"), "NexoVersion=52.1");
        Server = new TdsServer(0, Path.Combine(Root, "data"), new Dictionary<string, string> { ["sa"] = "Secret1" });
        Server.Start();
    }

    public string Root { get; } = Directory.CreateTempSubdirectory("backup-tests").FullName;

    public TdsServer Server { get; }

    public string[] Connection(string database = "Nexo_Firma", string password = "Secret1") =>
        [$"/Database={database}", $"/Server=127.0.0.1,{Server.Port}", "/ServerUser=sa", $"/ServerPassword={password}"];

    public string ConnectionString => $"Data Source=127.0.0.1,{Server.Port};Initial Catalog=Nexo_Firma;User ID=sa;Password=Secret1;Trust Server Certificate=true";

    /// <summary>
    /// Runs the program's Main as it is started, and returns its exit code and what it printed.
    /// </summary>
    public static (int Exit, string Output) Run(params string[] args)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        var main = typeof(ZenleZa.Quaralix.Backup.Args).Assembly.EntryPoint;
        var exit = (int)main.Invoke(null, [args]);

        return (exit, output.ToString());
    }

    /// <summary>
    /// Starts the program in a process of its own, with text on its standard input.
    /// </summary>
    public static (int Exit, string Output) RunProcess(string input, params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ZenleZa.Quaralix.Backup.dll"));
        args.ToList().ForEach(start.ArgumentList.Add);
        using var process = Process.Start(start);
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        return (process.ExitCode, output);
    }
}

[CollectionDefinition(nameof(BackupServer))]
public class BackupServerCollection : ICollectionFixture<BackupServer>;
