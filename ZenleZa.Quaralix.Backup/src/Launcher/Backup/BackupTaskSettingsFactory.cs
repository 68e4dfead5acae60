using System.IO;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;
using ZenleZa.Quaralix.Launcher.AutomaticBackup;
using ZenleZa.Quaralix.Launcher.Tools;
using ZenleZa.Quaralix.Launcher.Tools.Logging;

namespace ZenleZa.Quaralix.Launcher.Backup
{
	internal static class BackupTaskSettingsFactory
	{
		/// <summary>
		/// Fills the display name only when the settings lack one. This changes the settings object
		/// passed in.
		/// </summary>
		public static IBackupTaskSettings Create(string connectionString, IBackupSettings backupSettings, string productName, string logPath, string databaseName)
		{
			if (string.IsNullOrEmpty(backupSettings.DatabaseDisplayName))
			{
				backupSettings.DatabaseDisplayName = ProductDatabaseNameFormatter.GetDisplayName(productName, databaseName);
			}

			return new BackupTaskSettings
			{
				BackupSettings = backupSettings,
				ConnectionString = connectionString,
				LogPath = logPath,
				ProductName = productName
			};
		}

		/// <summary>
		/// Reads a BackupTask element: the attributes ConnectionString, ProductName (default Nexo) and
		/// LogPath, and a BackupSettings element as AutomaticBackupSettings reads it.
		/// </summary>
		public static IBackupTaskSettings LoadFrom(string text, ILog log)
		{
			XElement task = XElement.Parse(text);
			// There's nothing to back up without a connection string, so this is the one required
			// attribute.
			string connectionString = (string)task.Attribute("ConnectionString")
				?? throw new InvalidDataException("Ustawienia nie zawierają atrybutu ConnectionString.");
			string productName = (string)task.Attribute("ProductName") ?? "Nexo";
			string databaseName = new SqlConnectionStringBuilder(connectionString).InitialCatalog;

			log?.LogMessage($"Ustawienia archiwizacji z tekstu: produkt {productName}, baza danych {databaseName}.");

			// A missing BackupSettings element means all defaults, so nothing is copied from the
			// server. LogPath stays null when absent.
			return Create(connectionString, AutomaticBackupSettings.FromXElement(task.Element("BackupSettings") ?? new XElement("BackupSettings")),
				productName, (string)task.Attribute("LogPath"), databaseName);
		}
	}
}
