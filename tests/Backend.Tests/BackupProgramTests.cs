/*
 * Drives the backup program from end to end against one shared SQL Server fixture. Many tests call
 * BackupServer.Run, which invokes the entry point in this process and captures what it prints; one
 * test starts a separate process so it can feed standard input. Where a test needs the program's
 * private state, such as the application log field or a workflow's progress object, it reaches it
 * by reflection. Each test makes its own temporary destination folder, so file names from
 * different runs don't collide.
 */
using System.Reflection;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using ZenleZa.Quaralix.Backup;
using ZenleZa.Quaralix.BackupTransfer;
using ZenleZa.Quaralix.Launcher.AutomaticBackup;
using ZenleZa.Quaralix.Launcher.Backup;
using ZenleZa.Quaralix.Launcher.Tools.Logging;

namespace Backend.Tests;

/// <summary>
/// Joining the BackupServer collection gives the class the one server fixture, and xUnit won't run
/// it in parallel with other tests in that collection.
/// </summary>
[Collection(nameof(BackupServer))]
public class BackupProgramTests(BackupServer server)
{
    /// <summary>
    /// The program prints this when a backup finishes; tests look for it as a substring of the
    /// captured output.
    /// </summary>
    private const string Success = "Archiwizacja zakończyła się sukcesem.";

    /// <summary>
    /// Each call makes a fresh, uniquely named folder under the system temp path and returns its
    /// full path; nothing here deletes it afterwards.
    /// </summary>
    private string NewFolder() => Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void HelpAndArgumentErrorsPrintTheUsage()
    {
        // /? prints the help and exits with 0; a run given only the password parameter must exit
        // with 1.
        var (exit, help) = BackupServer.Run("/?");
        var (errorExit, errors) = BackupServer.Run("/ServerPassword=x");

        Assert.Equal(0, exit);
        Assert.Contains("Lista parametrów:", help);
        Assert.Contains("/ReadFromStandardInput", help);
        Assert.Equal(1, errorExit);
        // The three missing required parameters are reported one per line, in this order; line
        // endings are normalized so the check holds on any platform.
        Assert.Contains("brakujący parametr: /Database=\nbrakujący parametr: /Server=\nbrakujący parametr: /ServerUser=", errors.ReplaceLineEndings("\n"));
        Assert.Contains("Użycie:", errors);
    }

    [Fact]
    public void ABackupIsArchivedWithItsPasswordAndLeavesTheServer()
    {
        var destination = NewFolder();
        // Listing taken before the run: with /DeleteFromServer, the backup this run makes must be
        // gone again, so the listing afterwards must equal this one.
        var serverFiles = Directory.GetFiles(server.Server.BackupDirectory);

        var (exit, output) = BackupServer.Run([.. server.Connection(), "/CopyFromServer", $"/DestinationDirectory={destination}", "/NamePattern={0}",
            "/Archive", "/ArchivePassword=tajne", "/DeleteFromServer", "/NoWindow"]);

        Assert.Equal(0, exit);
        Assert.Contains(Success, output);
        // The archive password must not be echoed in the output.
        Assert.DoesNotContain("tajne", output);
        // With /NamePattern={0}, files are named after the database's display name, so the archive
        // is Firma.zip and it holds Firma.bak.
        using var archive = new ZipFile(Path.Combine(destination, "Firma.zip"));
        // Reading an entry before the password is set must fail, which shows the archive is
        // encrypted.
        Assert.Throws<ZipException>(() => archive.GetInputStream(0).ReadByte());
        archive.Password = "tajne";
        Assert.Equal(BackupServer.Content, new StreamReader(archive.GetInputStream(archive.GetEntry("Firma.bak"))).ReadToEnd());
        Assert.Equal(serverFiles, Directory.GetFiles(server.Server.BackupDirectory));
    }

    [Fact]
    public void FailuresSayWhyAndExitWithOne()
    {
        var destination = NewFolder();
        // An empty file with the name the copy will take, so the third run finds its destination
        // already in place.
        File.WriteAllText(Path.Combine(destination, "Firma.bak"), "");
        string[] copy = ["/CopyFromServer", $"/DestinationDirectory={destination}", "/NamePattern={0}"];

        // The runs are, in order: an unknown database, a wrong password, an existing file without
        // overwrite, and the same with /OverwriteDestinationFile. They share one folder, so the
        // last run replaces the empty file.
        var missing = BackupServer.Run(server.Connection("Nexo_Brak"));
        var login = BackupServer.Run(server.Connection(password: "zle"));
        var existing = BackupServer.Run([.. server.Connection(), .. copy]);
        var overwritten = BackupServer.Run([.. server.Connection(), .. copy, "/OverwriteDestinationFile"]);

        Assert.Equal((1, true), (missing.Exit, missing.Output.Contains("Podana baza danych nie istnieje.")));
        Assert.Equal((1, true), (login.Exit, login.Output.Contains("Login failed for user 'sa'.")));
        Assert.Equal((1, true), (existing.Exit, existing.Output.Contains("już istnieje")));
        Assert.Equal(0, overwritten.Exit);
        // The overwrite worked: the empty file now holds the fixture's content.
        Assert.Equal(BackupServer.Content, File.ReadAllText(Path.Combine(destination, "Firma.bak")));
    }

    [Fact]
    public void BackupSettingsComeFromTheFileEntryOfTheDatabase()
    {
        var destination = NewFolder();
        var file = Path.Combine(destination, "ustawienia.xml");
        // Of the two entries, the one for another database points at a path that doesn't exist, so
        // the run succeeds only if the entry whose Database matches is picked; its pattern
        // plik_{0} gives plik_Firma.bak.
        new XElement("AutomaticBackupSettings",
            new XElement("BackupSettings", new XAttribute("Database", "Nexo_Inna"), new XAttribute("DestinationPath", "/nonexistent")),
            new XElement("BackupSettings", new XAttribute("Database", "Nexo_Firma"), new XAttribute("CopyRawBackupFileFromServer", true),
                new XAttribute("DestinationPath", destination), new XAttribute("BackupFileNamePattern", "plik_{0}"))).Save(file);

        var (exit, output) = BackupServer.Run([.. server.Connection(), $"/BackupSettingsFile={file}"]);
        // A settings file path that doesn't exist must be reported as an error.
        var missing = BackupServer.Run([.. server.Connection(), "/BackupSettingsFile=/nonexistent.xml"]);

        Assert.Equal((0, true), (exit, output.Contains(Success)));
        Assert.True(File.Exists(Path.Combine(destination, "plik_Firma.bak")));
        Assert.Equal((1, true), (missing.Exit, missing.Output.Contains("Podany plik z ustawieniami nie istnieje")));
    }

    [Fact]
    public void SettingsTextComesFromTheParameterOrStandardInput()
    {
        var destination = NewFolder();
        // A whole BackupTask as XML text, with the connection string and log path inside it, so
        // neither run passes connection parameters.
        var settings = new XElement("BackupTask", new XAttribute("ConnectionString", server.ConnectionString), new XAttribute("LogPath", Path.Combine(destination, "zadanie.log")),
            new XElement("BackupSettings", new XAttribute("CopyRawBackupFileFromServer", true), new XAttribute("DestinationPath", destination),
                new XAttribute("BackupFileNamePattern", "{0}"), new XAttribute("OverwriteDestinationFileWithoutAsking", true))).ToString();

        var fromParameter = BackupServer.Run("/Settings=" + settings, "/NoWindow");
        // Removes the first run's file, so the file checked afterwards comes from the second run.
        File.Delete(Path.Combine(destination, "Firma.bak"));
        // Standard input can only be fed to a separate process, so this run goes through
        // RunProcess.
        var fromInput = BackupServer.RunProcess(settings, "/ReadFromStandardInput");

        Assert.Equal((0, true), (fromParameter.Exit, fromParameter.Output.Contains(Success)));
        Assert.Equal((0, true), (fromInput.Exit, fromInput.Output.Contains(Success)));
        Assert.Equal(BackupServer.Content, File.ReadAllText(Path.Combine(destination, "Firma.bak")));
        Assert.Contains("Archiwizacja nexo", File.ReadAllText(Path.Combine(destination, "zadanie.log")));
        // A BackupTask with no attributes or children is rejected with InvalidDataException.
        Assert.Throws<InvalidDataException>(() => BackupTaskSettingsFactory.LoadFrom("<BackupTask/>", null));
    }

    [Fact]
    public void LogsKeepNoPasswordsAndLoseExpiredEntries()
    {
        var taskLog = Path.Combine(NewFolder(), "zadanie.log");
        var applicationLog = Path.Combine(BackupTaskSettings.DefaultLogDirectory, "BackupLog.txt");
        Directory.CreateDirectory(BackupTaskSettings.DefaultLogDirectory);
        // Seeds the application log with an entry dated 31 days back plus a continuation line;
        // both lines contain "wygasł", so the check below fails if either survives the removal of
        // expired entries.
        File.WriteAllText(applicationLog, $"{DateTime.Now.AddDays(-31):yyyy-MM-dd HH:mm:ss}\tINFO\twygasły wpis\nślad wygasłego wpisu\n");
        // As in a new process, where the log is not made yet.
        typeof(ApplicationLog).GetField("_log", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        // The exit code isn't checked, only what the two logs hold afterwards. The parameters
        // carry both the server password and the archive password.
        BackupServer.Run([.. server.Connection(), $"/Log={taskLog}", "/ArchivePassword=tajne", "/Settings="]);

        var log = File.ReadAllText(applicationLog);
        Assert.DoesNotContain("wygasł", log);
        // The log names the /ServerPassword parameter, followed by a comma, while its value must
        // be absent.
        Assert.Contains("/ServerPassword, ", log);
        Assert.DoesNotContain("Secret1", log + File.ReadAllText(taskLog));
        Assert.DoesNotContain("tajne", log + File.ReadAllText(taskLog));
        Assert.Contains("Parametry połączenia:", File.ReadAllText(taskLog));
    }

    [Fact]
    public void ACancelledBackupSaysSo()
    {
        // Builds the workflow directly rather than through Main, so its private progress object
        // can be reached and cancelled before Run starts.
        var workflow = new Workflow([.. server.Connection(), "/NoWindow"], new WorkflowLogWrapper(ApplicationLog.Get()));
        var progress = (Progress)typeof(Workflow).GetField("_progress", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(workflow);
        var output = new StringWriter();
        // Output is redirected here because Run is called directly, not through BackupServer.Run.
        Console.SetOut(output);
        progress.IsCancelRequested = true;

        // A cancelled run still exits with 0 and says it was cancelled.
        Assert.Equal(0, workflow.Run());
        Assert.Contains("Archiwizacja została anulowana.", output.ToString());
    }

    [Fact]
    public void TransferBackupLeavesAJobForTheDeploymentsWorker()
    {
        var destination = NewFolder();
        // The deployment folder lies under the launcher directory, and its version matches the
        // NexoVersion that the fixture's properties file gives; the job must point at this
        // deployment's Binaries folder.
        var deployment = Path.Combine(ZenleZa.Quaralix.Launcher.Workflow.LaunchWorkflow.LauncherDirectory, "Deployments", "Nexo", "Nexo_52.1");
        Directory.CreateDirectory(Path.Combine(deployment, "Config"));
        // Gives the deployment a startup file in Config; its content isn't checked.
        File.WriteAllText(Path.Combine(deployment, "Config", "BackupTransfer.startup"), "start");

        // The pattern {0}_zadanie gives Firma_zadanie.bak, and the job file read below is named
        // after that backup file in the default jobs folder.
        var (exit, _) = BackupServer.Run([.. server.Connection(), "/CopyFromServer", $"/DestinationDirectory={destination}", "/NamePattern={0}_zadanie", "/TransferBackup", "/DeleteBackupAfterTransfer"]);

        var job = TransferJobDefinition.FromXElement(XElement.Load(Path.Combine(TransferJobDefinition.DefaultJobsDirectory, "Firma_zadanie.bak.AwCjob-nexo")));
        Assert.Equal(0, exit);
        Assert.Equal(Path.Combine(destination, "Firma_zadanie.bak"), job.BackupPath);
        Assert.Equal(BackupRetention.DeleteBackupAfterTransfer, job.BackupRetention);
        Assert.Equal(Path.Combine(deployment, "Binaries", "BackupTransferWorker.exe"), job.WorkerPath);
    }

    [Theory]
    [InlineData(true, "", "{0}", false, "", "nie podano folderu docelowego")]
    [InlineData(true, "/tmp", "{0}_{2}", false, "", "niepoprawny szablon nazwy pliku: {0}_{2}")]
    [InlineData(true, "/tmp", "a/{0}", false, "", "niepoprawny szablon nazwy pliku: a/{0}")]
    [InlineData(true, "/tmp", "{0}", true, "", "nie podano hasła do archiwum")]
    [InlineData(false, "/tmp", "{0}", false, "LeaveBackupAfterTransfer", "e-archiwizacja wymaga pobrania pliku kopii zapasowej z serwera")]
    [InlineData(true, "/tmp", "{0}", true, "DeleteBackupAfterTransfer", null)]
    public void ValidateNamesEachBadSetting(bool copy, string destination, string pattern, bool encrypt, string retention, string error)
    {
        // encrypt sets both ArchiveBackup and EncryptArchive; an empty retention leaves
        // TransferJobFileRetention null.
        var settings = new AutomaticBackupSettings
        {
            CopyRawBackupFileFromServer = copy, DestinationPath = destination, BackupFileNamePattern = pattern, ArchiveBackup = encrypt, EncryptArchive = encrypt,
            TransferJobFileRetention = retention == "" ? null : Enum.Parse<BackupRetention>(retention), DatabaseDisplayName = "Firma"
        };

        // Only the last row, which expects no errors, gets a password; the encrypting row before
        // it has none and must report the missing password.
        if (retention == "DeleteBackupAfterTransfer")
        {
            settings.SetArchivePassword("x");
        }

        // Validate returns the list of messages, so a null error means an empty list.
        Assert.Equal(error is null ? [] : [error], settings.Validate());
    }

    [Fact]
    public void ParametersMatchWithoutCaseAndKeepDefaults()
    {
        // Parameters match regardless of case, an unknown one is ignored, and a value is split at
        // the first '=' only, so /NamePattern=a=b yields a=b.
        var args = new Args(["/database=Baza", "/COPYFROMSERVER", "/Nieznany", "/NamePattern=a=b"]);

        Assert.Equal("Baza", args.Database);
        Assert.True(args.CopyFromServer);
        Assert.False(args.Archive);
        Assert.Equal("a=b", args.BackupPattern);
        // Parameters that aren't given keep their defaults: a product name, and an empty string
        // for Server.
        Assert.Equal("Nexo", args.ProductName);
        Assert.Equal(string.Empty, args.Server);
    }
}
