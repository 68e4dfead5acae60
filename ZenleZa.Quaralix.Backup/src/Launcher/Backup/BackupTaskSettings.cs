using System;
using System.IO;

namespace ZenleZa.Quaralix.Launcher.Backup
{
	internal interface IBackupTaskSettings
	{
		IBackupSettings BackupSettings { get; }

		string ConnectionString { get; }

		string LogPath { get; }

		string ProductName { get; }
	}

	internal class BackupTaskSettings : IBackupTaskSettings
	{
		public static string DefaultLogDirectory
		{
			get
			{
				// Under the local application data folder. DoNotVerify returns the path even
				// before the folder exists.
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ZenleZa", "Backup", "Logs");
			}
		}

		public IBackupSettings BackupSettings { get; set; }

		public string ConnectionString { get; set; }

		public string LogPath { get; set; }

		public string ProductName { get; set; }
	}
}
