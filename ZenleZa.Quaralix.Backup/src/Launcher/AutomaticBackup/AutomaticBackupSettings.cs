using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ZenleZa.Quaralix.BackupTransfer;
using ZenleZa.Quaralix.Launcher.Backup;

namespace ZenleZa.Quaralix.Launcher.AutomaticBackup
{
	/// <summary>
	/// Backup settings read from a BackupSettings element. By default nothing is copied from the
	/// server, the raw file stays there, and copies go to DefaultDestinationPath.
	/// </summary>
	internal class AutomaticBackupSettings : IBackupSettings
	{
		/// <summary>
		/// {0} is the database display name and {1} the backup time. For "Firma" this gives
		/// "Firma_" plus twelve digits, from year to minute.
		/// </summary>
		public const string DefaultBackupFileNamePattern = "{0}_{1:yyyyMMddHHmm}";

		/// <summary>
		/// The time that the name pattern formats, fixed once so the shown and the written name agree.
		/// </summary>
		private readonly DateTime _backupTime = DateTime.Now;
		private string _archivePassword;

		public static string DefaultDestinationPath
		{
			get
			{
				// DoNotVerify yields the path even when the folder doesn't exist. The workflow
				// creates the folder before writing.
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify), "ZenleZa", "Kopie zapasowe");
			}
		}

		public bool ArchiveBackup { get; set; }

		public string BackupFileNamePattern { get; set; } = DefaultBackupFileNamePattern;

		public bool CopyRawBackupFileFromServer { get; set; }

		public string DatabaseDisplayName { get; set; }

		public string DestinationFilePath
		{
			get
			{
				string fileName = FormatFileName();

				return fileName == null ? null : Path.Combine(DestinationPath, fileName + (ArchiveBackup ? ".zip" : ".bak"));
			}
		}

		public string DestinationPath { get; set; } = DefaultDestinationPath;

		public bool EncryptArchive { get; set; }

		public bool LeaveRawBackupFileOnServer { get; set; } = true;

		public bool OverwriteDestinationFileWithoutAsking { get; set; }

		public BackupRetention? TransferJobFileRetention { get; set; }

		/// <summary>
		/// Reads the attributes of a BackupSettings element, each named as the property it sets, and
		/// ArchivePassword; what is missing keeps its default.
		/// </summary>
		public static AutomaticBackupSettings FromXElement(XElement element)
		{
			AutomaticBackupSettings settings = new AutomaticBackupSettings
			{
				ArchiveBackup = (bool?)element.Attribute(nameof(ArchiveBackup)) ?? false,
				BackupFileNamePattern = (string)element.Attribute(nameof(BackupFileNamePattern)) ?? DefaultBackupFileNamePattern,
				CopyRawBackupFileFromServer = (bool?)element.Attribute(nameof(CopyRawBackupFileFromServer)) ?? false,
				DestinationPath = (string)element.Attribute(nameof(DestinationPath)) ?? DefaultDestinationPath,
				LeaveRawBackupFileOnServer = (bool?)element.Attribute(nameof(LeaveRawBackupFileOnServer)) ?? true,
				OverwriteDestinationFileWithoutAsking = (bool?)element.Attribute(nameof(OverwriteDestinationFileWithoutAsking)) ?? false
			};

			XAttribute retention = element.Attribute(nameof(TransferJobFileRetention));

			if (retention != null)
			{
				// Enum.Parse throws on a name that isn't a BackupRetention member. An absent
				// attribute leaves e-archiving off.
				settings.TransferJobFileRetention = (BackupRetention)Enum.Parse(typeof(BackupRetention), retention.Value);
			}

			string password = (string)element.Attribute("ArchivePassword");
			// A password counts only when archiving, so a password given without ArchiveBackup is
			// ignored.
			settings.EncryptArchive = settings.ArchiveBackup && !string.IsNullOrEmpty(password);

			if (settings.EncryptArchive)
			{
				settings.SetArchivePassword(password);
			}

			return settings;
		}

		public string GetArchivePassword()
		{
			return _archivePassword;
		}

		public void SetArchivePassword(string password)
		{
			_archivePassword = password;
		}

		public IEnumerable<string> Validate()
		{
			List<string> errors = new List<string>();

			// Without a copy there is no local file. The destination checks are skipped, and
			// e-archiving can't be asked for.
			if (!CopyRawBackupFileFromServer)
			{
				if (TransferJobFileRetention != null)
				{
					errors.Add("e-archiwizacja wymaga pobrania pliku kopii zapasowej z serwera");
				}

				return errors;
			}

			if (string.IsNullOrWhiteSpace(DestinationPath))
			{
				errors.Add("nie podano folderu docelowego");
			}

			string fileName = FormatFileName();

			// The invalid file-name characters include the path separators, so the pattern can't
			// place the file in a subfolder.
			if (string.IsNullOrWhiteSpace(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				errors.Add("niepoprawny szablon nazwy pliku: " + BackupFileNamePattern);
			}

			if (EncryptArchive && string.IsNullOrEmpty(_archivePassword))
			{
				errors.Add("nie podano hasła do archiwum");
			}

			return errors;
		}

		private string FormatFileName()
		{
			try
			{
				return string.Format(BackupFileNamePattern, DatabaseDisplayName, _backupTime);
			}
			catch (FormatException)
			{
				return null;
			}
		}
	}
}
