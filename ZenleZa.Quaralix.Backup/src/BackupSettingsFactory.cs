/*
 * Turns parsed arguments into the task settings for one backup run, choosing a source in fixed
 * precedence: standard input, then the /Settings= text, then a connection string built from the
 * individual options. In the last case it first confirms the database exists. It then takes backup
 * settings either from a settings file combined with database data or from the switches, sets a
 * display name for the database and passes everything to BackupTaskSettingsFactory.Create. The
 * first two paths return null when their text is empty.
 */
using ZenleZa.Quaralix.BackupTransfer;
using ZenleZa.Quaralix.Launcher;
using ZenleZa.Quaralix.Launcher.AutomaticBackup;
using ZenleZa.Quaralix.Launcher.Backup;
using ZenleZa.Quaralix.Launcher.Tools;
using ZenleZa.Quaralix.Launcher.Tools.Logging;
using Microsoft.Data.SqlClient;
using System;
using System.IO;

namespace ZenleZa.Quaralix.Backup
{
	internal static class BackupSettingsFactory
	{
		internal static IBackupTaskSettings GetTaskSettings(Args args, ILog log)
		{
			if (args.ReadFromStandardInput)
			{
				return ReadTaskSettingsFromStandardInput(log);
			}
			else if (!string.IsNullOrEmpty(args.Settings))
			{
				return LoadSettingsFromText(args.Settings, log);
			}

			// Reached only when neither standard input nor a settings text is used.
			SqlConnectionStringBuilder connectionStringBuilder = CreateConnectionString(args);

			if (!new SqlDatabase(connectionStringBuilder.ConnectionString).CheckIfDatabaseExists())
			{
				throw new BackupException("Podana baza danych nie istnieje.");
			}

			// A non-empty /BackupSettingsFile= wins over the individual archive switches, which
			// are then not read.
			IBackupSettings backupSettings = !string.IsNullOrEmpty(args.BackupSettingsFile)
				? ReadBackupSettingsFromFileAndDb(args.BackupSettingsFile, connectionStringBuilder.ConnectionString, log)
				: CreateBackupSettings(args);

			backupSettings.DatabaseDisplayName = ProductDatabaseNameFormatter.GetDisplayName(args.ProductName, args.Database);

			return BackupTaskSettingsFactory.Create(connectionStringBuilder.ConnectionString, backupSettings, args.ProductName, args.Log, connectionStringBuilder.InitialCatalog);
		}

		private static SqlConnectionStringBuilder CreateConnectionString(Args args)
		{
			SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder
			{
				InitialCatalog = args.Database,
				DataSource = args.Server,
				TrustServerCertificate = true
			};

			// Both credentials empty selects Windows authentication. A user selects SQL
			// authentication with the given password, even an empty one. A password alone sets
			// neither and leaves the builder's defaults.
			if (string.IsNullOrEmpty(args.ServerUser) && string.IsNullOrEmpty(args.ServerPassword))
			{
				connectionStringBuilder.IntegratedSecurity = true;
			}
			else if (!string.IsNullOrEmpty(args.ServerUser))
			{
				connectionStringBuilder.UserID = args.ServerUser;
				connectionStringBuilder.Password = args.ServerPassword;
			}

			return connectionStringBuilder;
		}

		/// <summary>
		/// Starts from AutomaticBackupSettings defaults and overrides only what was given.
		/// Destination, overwrite, transfer and archive options apply only with /CopyFromServer;
		/// without it the raw file stays on the server and those options are not read.
		/// </summary>
		private static IBackupSettings CreateBackupSettings(Args args)
		{
			AutomaticBackupSettings backupSettings = new AutomaticBackupSettings();

			if (!string.IsNullOrEmpty(args.BackupPattern))
			{
				backupSettings.BackupFileNamePattern = args.BackupPattern;
			}

			if (args.CopyFromServer)
			{
				backupSettings.CopyRawBackupFileFromServer = true;

				if (!string.IsNullOrEmpty(args.DestinationDirectory))
				{
					backupSettings.DestinationPath = args.DestinationDirectory;
				}

				backupSettings.LeaveRawBackupFileOnServer = !args.DeleteFromServer;
				backupSettings.OverwriteDestinationFileWithoutAsking = args.OverwriteDestinationFile;

				// Without /TransferBackup the retention property is not assigned here; Workflow
				// treats a null retention as no cloud transfer.
				if (args.TransferBackup)
				{
					backupSettings.TransferJobFileRetention = args.DeleteBackupAfterTransfer
						? BackupRetention.DeleteBackupAfterTransfer
						: BackupRetention.LeaveBackupAfterTransfer;
				}

				backupSettings.ArchiveBackup = args.Archive;
				// Encryption needs both /Archive and a non-empty password, so /ArchivePassword=x
				// without /Archive gives no encryption and the password is never stored.
				backupSettings.EncryptArchive = backupSettings.ArchiveBackup && !string.IsNullOrEmpty(args.ArchivePassword);

				if (backupSettings.EncryptArchive)
				{
					backupSettings.SetArchivePassword(args.ArchivePassword);
				}
			}
			else
			{
				backupSettings.CopyRawBackupFileFromServer = false;
				backupSettings.LeaveRawBackupFileOnServer = true;
			}

			return backupSettings;
		}

		/// <summary>
		/// Empty text yields null rather than an attempt to parse it, so callers must handle a null
		/// result.
		/// </summary>
		private static IBackupTaskSettings LoadSettingsFromText(string text, ILog log)
		{
			return string.IsNullOrEmpty(text)
				? null
				: BackupTaskSettingsFactory.LoadFrom(text, log);
		}

		private static IBackupSettings ReadBackupSettingsFromFileAndDb(string path, string connectionString, ILog log)
		{
			if (File.Exists(path))
			{
				return AutomaticBackupSettingsReader.ReadSettingsFromFileAndDb(path, connectionString, log);
			}

			throw new FileNotFoundException("Podany plik z ustawieniami nie istnieje", path);
		}

		private static IBackupTaskSettings ReadTaskSettingsFromStandardInput(ILog log)
		{
			// Console.IsInputRedirected jest true także w Control Center podczas uruchamiania aplikacji. Dlatego żeby sprawdzić
			// czy faktycznie podano dane przez standardowe wejście sprawdzamy właśnie to czy wystąpi wyjątek z Console.OpenStandardInput .
			Stream inputStream = Console.OpenStandardInput();
			try
			{
				using (StreamReader inputStreamReader = new StreamReader(inputStream))
				{
					// From here the reader owns the stream and disposes it. Clearing the local
					// keeps the finally block from disposing it a second time, while the finally
					// still disposes it if the reader constructor throws.
					inputStream = null;
					return LoadSettingsFromText(inputStreamReader.ReadToEnd(), log);
				}
			}
			catch (Exception ex)
			{
				log?.LogException(ex);
				return null;
			}
			finally
			{
				inputStream?.Dispose();
			}
		}
	}
}
