using System;
using System.Diagnostics;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Data.SqlClient;
using ZenleZa.Quaralix.BackupTransfer;
using ZenleZa.Quaralix.Launcher.Backup;
using ZenleZa.Quaralix.Launcher.Tools.Logging;

namespace ZenleZa.Quaralix.Launcher.Workflow
{
	/// <summary>
	/// Backs a database up on its SQL Server and, as the settings ask, copies or archives the backup
	/// file here and leaves a transfer job for e-archiving.
	/// </summary>
	internal class BackupWorkflow
	{
		public const string StartupFileName = "BackupTransfer.startup";
		public const string WorkerFileName = "BackupTransferWorker.exe";

		private readonly string _binariesDirectory;
		private readonly string _configDirectory;
		private readonly string _connectionString;
		private readonly string _launcherLocation;
		private readonly ILog _log;

		public BackupWorkflow(string connectionString, string binariesDirectory, string configDirectory, string launcherLocation, ILog log)
		{
			_connectionString = connectionString;
			_binariesDirectory = binariesDirectory;
			_configDirectory = configDirectory;
			_launcherLocation = launcherLocation;
			_log = log;
		}

		/// <summary>
		/// True when the backup is done, false when it failed (after saying why), null when cancelled.
		/// </summary>
		public bool? Run(IBackupSettings settings, IProgress progress)
		{
			try
			{
				return Backup(settings, progress);
			}
			catch (Exception e) when (e is SqlException || e is IOException || e is UnauthorizedAccessException)
			{
				return Fail(progress, e.Message, e);
			}
		}

		private bool? Backup(IBackupSettings settings, IProgress progress)
		{
			string destination = settings.DestinationFilePath;

			// Checked before the server backup, so a long backup isn't made only to fail on an
			// existing file.
			if (settings.CopyRawBackupFileFromServer && File.Exists(destination) && !settings.OverwriteDestinationFileWithoutAsking)
			{
				return Fail(progress, $"Plik docelowy {destination} już istnieje.", null);
			}

			// This is the only cancellation point before the server backup, which itself can't be
			// interrupted.
			if (progress.IsCancelRequested)
			{
				return null;
			}

			string serverFile = BackupOnServer(progress);

			// Without a copy the backup stays on the server, and its path is the only result.
			if (!settings.CopyRawBackupFileFromServer)
			{
				progress.UpdateStatusText("Plik kopii zapasowej na serwerze: " + serverFile);
				return true;
			}

			progress.UpdateStatusText((settings.ArchiveBackup ? "Kompresja pliku kopii zapasowej do " : "Kopiowanie pliku kopii zapasowej do ") + destination);
			Directory.CreateDirectory(Path.GetDirectoryName(destination));

			// The server's path is opened from this machine, so it must be reachable here under
			// the same name.
			if (!CopyFromServer(serverFile, destination, settings, progress))
			{
				// Runs after the streams are closed and removes the partial copy. The server file
				// is kept.
				File.Delete(destination);
				return null;
			}

			if (!settings.LeaveRawBackupFileOnServer)
			{
				// Reached only after a complete copy.
				File.Delete(serverFile);
				progress.UpdateStatusText("Usunięto plik kopii zapasowej z serwera.");
			}

			if (settings.TransferJobFileRetention != null)
			{
				AddTransferJob(destination, settings, progress);
			}

			return true;
		}

		private string BackupOnServer(IProgress progress)
		{
			string database = new SqlConnectionStringBuilder(_connectionString).InitialCatalog;

			progress.UpdateStatusText($"Tworzenie kopii zapasowej bazy danych {database} na serwerze...");

			using (SqlConnection connection = new SqlConnection(_connectionString))
			using (SqlCommand directoryCommand = new SqlCommand("SELECT CAST(SERVERPROPERTY('InstanceDefaultBackupPath') AS nvarchar(4000))", connection))
			using (SqlCommand backupCommand = new SqlCommand("BACKUP DATABASE @database TO DISK = @path WITH INIT", connection) { CommandTimeout = 0 })
			{
				connection.Open();

				string serverFile = Path.Combine((string)directoryCommand.ExecuteScalar(), $"{database}_{Guid.NewGuid():N}.bak");

				backupCommand.Parameters.AddWithValue("@database", database);
				backupCommand.Parameters.AddWithValue("@path", serverFile);
				backupCommand.ExecuteNonQuery();
				_log.LogMessage("Kopia zapasowa na serwerze: " + serverFile);

				return serverFile;
			}
		}

		/// <summary>
		/// Copies the server's file, as it is or into a zip archive (AES-encrypted with the archive
		/// password); false when cancelled.
		/// </summary>
		private static bool CopyFromServer(string serverFile, string destination, IBackupSettings settings, IProgress progress)
		{
			using (FileStream source = File.OpenRead(serverFile))
			using (FileStream target = File.Create(destination))
			{
				if (!settings.ArchiveBackup)
				{
					return CopyWithProgress(source, target, progress);
				}

				using (ZipOutputStream archive = new ZipOutputStream(target))
				{
					// The entry takes the archive's name with .bak: "Firma_x.zip" holds
					// "Firma_x.bak".
					ZipEntry entry = new ZipEntry(Path.GetFileNameWithoutExtension(destination) + ".bak") { DateTime = DateTime.Now };

					if (settings.EncryptArchive)
					{
						archive.Password = settings.GetArchivePassword();
						// Setting a key size makes SharpZipLib use AES rather than ZipCrypto.
						entry.AESKeySize = 256;
					}

					archive.PutNextEntry(entry);

					return CopyWithProgress(source, archive, progress);
				}
			}
		}

		private static bool CopyWithProgress(Stream source, Stream target, IProgress progress)
		{
			byte[] buffer = new byte[1 << 20];
			long copied = 0;
			int read;

			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				// Checked after a read and before its write, so a cancelled copy leaves a partial
				// file for the caller to delete.
				if (progress.IsCancelRequested)
				{
					return false;
				}

				target.Write(buffer, 0, read);
				copied += read;
				progress.UpdateProgress(0, source.Length, copied);
			}

			progress.ClearProgress();

			return true;
		}

		/// <summary>
		/// Leaves the job that e-archiving's monitor picks up, for the worker of this deployment.
		/// </summary>
		private void AddTransferJob(string backupPath, IBackupSettings settings, IProgress progress)
		{
			TransferJobDefinition definition = new TransferJobDefinition(
				backupPath,
				settings.OverwriteDestinationFileWithoutAsking,
				settings.TransferJobFileRetention.Value,
				Path.Combine(_binariesDirectory, WorkerFileName),
				File.ReadAllBytes(Path.Combine(_configDirectory, StartupFileName)),
				Path.Combine(LaunchWorkflow.LauncherDirectory, "endpoints.txt"));
			// Named after the backup file, so saving overwrites any job left for the same backup.
			string jobFile = Path.Combine(TransferJobDefinition.DefaultJobsDirectory, Path.GetFileName(backupPath) + "." + TransferJobDefinition.JobFileExtension);

			Directory.CreateDirectory(TransferJobDefinition.DefaultJobsDirectory);
			definition.ToXElement().Save(jobFile);
			_log.LogMessage("Zadanie e-archiwizacji: " + jobFile);
			progress.UpdateStatusText("Kopia zapasowa zostanie wysłana do chmury przez e-archiwizację.");

			if (!string.IsNullOrEmpty(_launcherLocation))
			{
				Process.Start(_launcherLocation);
			}
		}

		private bool Fail(IProgress progress, string reason, Exception exception)
		{
			progress.UpdateStatusText("Archiwizacja nie powiodła się: " + reason);

			if (exception != null)
			{
				_log.LogException(exception, reason);
			}
			else
			{
				_log.LogError(reason);
			}

			return false;
		}
	}
}
