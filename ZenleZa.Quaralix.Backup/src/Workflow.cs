/*
 * Drives one command-line backup run. It parses arguments and prints help or errors when asked or
 * needed; otherwise it resolves task settings, echoes them to console and log, validates them and
 * hands them to BackupWorkflow together with deployment directories and the launcher path. The
 * shared Progress object carries Ctrl+C cancellation into the running backup. Run's return value
 * is the process exit code.
 */
using ZenleZa.Quaralix.BackupTransfer;
using ZenleZa.Quaralix.Launcher;
using ZenleZa.Quaralix.Launcher.Backup;
using ZenleZa.Quaralix.Launcher.Tools;
using ZenleZa.Quaralix.Launcher.Tools.Logging;
using ZenleZa.Quaralix.Launcher.Workflow;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IProgress = ZenleZa.Quaralix.Launcher.IProgress;

namespace ZenleZa.Quaralix.Backup
{
	internal class Workflow
	{
		private readonly Progress _progress = new Progress();
		private readonly Args _args;
		private readonly WorkflowLogWrapper _log;
		/// <summary>
		/// Assigned in Run; the display and directory helpers read it, so they must run after that
		/// assignment.
		/// </summary>
		private IBackupTaskSettings _taskSettings;

		public Workflow(string[] args, WorkflowLogWrapper log)
		{
			_log = log;
			_args = GetArgs(args);

			// With a window allowed, output goes to the console of the parent process.
			if (!_args.NoWindow)
			{
				NativeMethods.AttachConsole(NativeMethods.ATTACH_PARENT_PROCESS);
			}

			// Cancelling the event keeps the process alive and only raises the flag, so the backup
			// can stop through its progress object and report a cancelled result.
			Console.CancelKeyPress += (s, e) =>
			{
				if (_progress != null)
				{
					_progress.IsCancelRequested = true;
					e.Cancel = true;
				}
			};
		}

		public int Run()
		{
			if (_args.IsHelpSet || _args.Errors.Any())
			{
				DisplayErrorsAndUsage();
				// Help alone exits with 0; any argument error exits with 1 after the errors and
				// usage are shown.
				return _args.Errors.Any() ? 1 : 0;
			}

			_taskSettings = BackupSettingsFactory.GetTaskSettings(_args, _log);

			// A log path from the task settings adds a second log destination before anything is
			// written.
			if (!string.IsNullOrEmpty(_taskSettings.LogPath))
			{
				_log.AddTaskLog(_taskSettings.LogPath);
			}

			WriteToLog(new string('-', 80));
			WriteToLog("*** Archiwizacja nexo ***");

			WriteToConsole(Environment.NewLine + "*** Archiwizacja nexo ***" + Environment.NewLine);

			DisplayAllSettings();
			// Throws before any backup starts when the backup settings report errors.
			ValidateSettings(_taskSettings.BackupSettings);

			GetBinariesAndConfigDirectory(_taskSettings.ConnectionString, _taskSettings.BackupSettings, out string binariesDirectory, out string configDirectory);

			BackupWorkflow backupWorkflow = new BackupWorkflow(_taskSettings.ConnectionString, binariesDirectory, configDirectory, GetLauncherLocation(), _log);
			// Null means the run was cancelled, which still exits with 0; false exits with 1
			// without an extra message.
			bool? result = backupWorkflow.Run(_taskSettings.BackupSettings, _progress);

			if (result == true)
			{
				WriteToConsoleAndLog("Archiwizacja zakończyła się sukcesem.");
			}
			else if (result == false)
			{
				return 1;
			}
			else
			{
				WriteToConsoleAndLog(string.Empty);
				WriteToConsoleAndLog("Archiwizacja została anulowana.");
			}

			return 0;
		}

		private void DisplayAllSettings()
		{
			DisplayConnectionProperties(new SqlConnectionStringBuilder(_taskSettings.ConnectionString));
			DisplayBackupSettings(_taskSettings.BackupSettings);
		}

		/// <summary>
		/// Without copying from the server, only the mechanism is shown; the other entries appear
		/// only in copy mode. Entries with empty values act as flags printed without a value
		/// column, and the password is always masked.
		/// </summary>
		private void DisplayBackupSettings(IBackupSettings settings)
		{
			var displaySettings = new Dictionary<string, string>();

			if (!settings.CopyRawBackupFileFromServer)
			{
				displaySettings.Add("mechanizm", "kopia zapasowa SQL Servera");
			}
			else
			{
				if (settings.LeaveRawBackupFileOnServer)
				{
					displaySettings.Add("mechanizm", "ZenleZa nexo z pozostawieniem pliku kopii zapasowej na serwerze");
				}
				else
				{
					displaySettings.Add("mechanizm", "ZenleZa nexo");
				}

				// A null retention means no cloud transfer was configured.
				if (settings.TransferJobFileRetention != null)
				{
					displaySettings.Add("e-archiwizacja", settings.TransferJobFileRetention == BackupRetention.DeleteBackupAfterTransfer
						? "wyślij archiwum, skasuj z dysku po wysłaniu"
						: "wyślij archiwum, pozostaw na dysku po wysłaniu");
				}
				else
				{
					displaySettings.Add("e-archiwizacja", "nie używaj");
				}

				displaySettings.Add("folder docelowy", settings.DestinationPath);
				displaySettings.Add("szablon nazwy pliku", settings.BackupFileNamePattern);

				if (settings.OverwriteDestinationFileWithoutAsking)
				{
					displaySettings.Add("nadpisz plik o tej samej nazwie", string.Empty);
				}

				if (settings.ArchiveBackup)
				{
					displaySettings.Add("kompresuj plik kopii zapasowej", string.Empty);

					if (settings.EncryptArchive)
					{
						displaySettings.Add("szyfruj archiwum", string.Empty);
						displaySettings.Add("hasło do archiwum", "********");
					}
				}

				displaySettings.Add("docelowy plik", settings.DestinationFilePath);
			}

			DisplaySettings("Parametry archiwizacji:", displaySettings);
		}

		private void DisplayConnectionProperties(SqlConnectionStringBuilder connectionStringBuilder)
		{
			var displaySettings = new Dictionary<string, string>()
			{
				{ "serwer", connectionStringBuilder.DataSource },
				{ "baza danych", connectionStringBuilder.InitialCatalog }
			};

			// Integrated security shows just a flag; otherwise the user name and a masked password
			// are shown.
			if (connectionStringBuilder.IntegratedSecurity)
			{
				displaySettings.Add("uwierzytelnienie kontem Windows", string.Empty);
			}
			else
			{
				displaySettings.Add("użytkownik", connectionStringBuilder.UserID);
				displaySettings.Add("hasło", "********");
			}

			DisplaySettings("Parametry połączenia:", displaySettings);
		}

		private void DisplayErrorsAndUsage()
		{
			WriteToConsole(Environment.NewLine + "*** Archiwizacja nexo ***" + Environment.NewLine);

			foreach (var error in _args.Errors)
			{
				WriteToConsoleAndLog(error);
			}

			WriteToConsole(Environment.NewLine + _args.GetHelpText());
		}

		private void DisplaySettings(string header, Dictionary<string, string> settings)
		{
			WriteToConsoleAndLog(header);

			// The padding width is the longest key among entries that have a value, so flag
			// entries do not widen the column; for example, "serwer" and "baza danych" pad to 11
			// characters.
			int maxKeyLength = settings
				.Where(s => !string.IsNullOrEmpty(s.Value))
				.OrderByDescending(s => s.Key.Length)
				.FirstOrDefault().Key.Length;

			foreach (var setting in settings)
			{
				if (string.IsNullOrEmpty(setting.Value))
				{
					WriteToConsoleAndLog("\t" + setting.Key);
				}
				else
				{
					WriteToConsoleAndLog("\t" + setting.Key.PadRight(maxKeyLength, ' ') + "\t" + setting.Value);
				}
			}

			WriteToConsoleAndLog(string.Empty);
		}

		private Args GetArgs(string[] args)
		{
			return new Args(args);
		}

		private void GetBinariesAndConfigDirectory(string connectionString, IBackupSettings settings,
			out string binariesDirectory, out string configDirectory)
		{
			// Kopie plików katalogu Binaries i Config, które mogły być użyte w e-archiwizacji.
			// Mogą być używane do odtwarzania kopii zapasowej w chmurze.
			if (settings.TransferJobFileRetention != null)
			{
				// Deployment directories are resolved only when cloud transfer is configured;
				// otherwise both outputs are empty strings.
				string mainDirectory;

				using (LaunchWorkflow launchWorkflow = new LaunchWorkflow())
				{
					mainDirectory = launchWorkflow.ActualDeploymentsDirectory;
				}

				LocalDeployments localDeployments = new LocalDeployments(mainDirectory, _log);
				SqlDatabase sqlDatabase = new SqlDatabase(connectionString);

				// Resolves the local deployment for the task's product and the deployment name
				// read from the database, so it depends on _taskSettings already being set by Run.
				LocalDeployment localDeployment = localDeployments.GetOrAdd(_taskSettings.ProductName, sqlDatabase.GetDeploymentName(_taskSettings.ProductName));

				binariesDirectory = localDeployment.BinariesDirectory;
				configDirectory = localDeployment.ConfigDirectory;
			}
			else
			{
				binariesDirectory = string.Empty;
				configDirectory = string.Empty;
			}
		}

		/// <summary>
		/// Zwraca ścieżkę do launchera lub pusty ciąg znaków, gdy plik nie istnieje.
		/// </summary>
		private string GetLauncherLocation()
		{
			// The launcher is looked for beside the executing assembly.
			string launcherLocation = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "InsLauncher.exe");

			return !File.Exists(launcherLocation)
				? string.Empty
				: launcherLocation;
		}

		private void ValidateSettings(IBackupSettings settings)
		{
			IEnumerable<string> errors = settings.Validate();

			if (errors.Any())
			{
				// All messages are joined with line breaks into one exception.
				throw new BackupException(string.Join(Environment.NewLine, errors));
			}
		}

		private void WriteToConsole(string message)
		{
			Console.WriteLine(message);
		}

		private void WriteToConsoleAndLog(string message)
		{
			WriteToConsole(message);
			WriteToLog(message);
		}

		private void WriteToLog(string message)
		{
			_log.LogMessage(message);
		}

		private void WriteToLog(Exception exception)
		{
			_log.LogException(exception);
		}
	}
}
