using System.Collections.Generic;
using ZenleZa.Quaralix.BackupTransfer;

namespace ZenleZa.Quaralix.Launcher.Backup
{
	internal interface IBackupSettings
	{
		bool ArchiveBackup { get; }

		string BackupFileNamePattern { get; }

		bool CopyRawBackupFileFromServer { get; }

		string DatabaseDisplayName { get; set; }

		/// <summary>
		/// The file that the backup is copied into; null while the name pattern can't be formatted.
		/// </summary>
		string DestinationFilePath { get; }

		string DestinationPath { get; }

		bool EncryptArchive { get; }

		bool LeaveRawBackupFileOnServer { get; }

		bool OverwriteDestinationFileWithoutAsking { get; }

		/// <summary>
		/// Set when the copied backup is to be sent to the cloud by e-archiving.
		/// </summary>
		BackupRetention? TransferJobFileRetention { get; }

		string GetArchivePassword();

		IEnumerable<string> Validate();
	}
}
