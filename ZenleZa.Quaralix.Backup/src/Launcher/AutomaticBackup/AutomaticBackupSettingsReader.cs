using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Data.SqlClient;
using ZenleZa.Quaralix.Launcher.Backup;
using ZenleZa.Quaralix.Launcher.Tools.Logging;

namespace ZenleZa.Quaralix.Launcher.AutomaticBackup
{
	internal static class AutomaticBackupSettingsReader
	{
		/// <summary>
		/// The file holds a BackupSettings element for each database it sets, named by its Database
		/// attribute; one without that attribute serves every other database. The connection string
		/// names the database whose settings are read.
		/// </summary>
		public static IBackupSettings ReadSettingsFromFileAndDb(string path, string connectionString, ILog log)
		{
			string database = new SqlConnectionStringBuilder(connectionString).InitialCatalog;
			XElement[] entries = XElement.Load(path).DescendantsAndSelf("BackupSettings").ToArray();
			XElement entry = entries.FirstOrDefault(e => (string)e.Attribute("Database") == database)
				?? entries.FirstOrDefault(e => e.Attribute("Database") == null)
				?? throw new InvalidDataException($"Plik {path} nie zawiera ustawień archiwizacji bazy danych {database}.");

			log?.LogMessage($"Ustawienia archiwizacji bazy danych {database} z pliku {path}.");

			return AutomaticBackupSettings.FromXElement(entry);
		}
	}
}
