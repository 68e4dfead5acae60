/*
 * Declares the command-line options of the backup tool, registers them with defaults and help text
 * in a Parameters collection, and exposes each parsed value through a read-only property. Options
 * ending in "=" carry a value and are read as strings; the rest are switches read as booleans, so
 * an absent option yields an empty string or false. Validation runs on the first read of Errors
 * and its result is cached. Help output combines fixed usage lines with the collection's own
 * per-parameter help.
 */
using ZenleZa.Quaralix.Launcher;
using ZenleZa.Quaralix.Launcher.AutomaticBackup;
using System;
using System.Collections.Generic;
using System.Text;

namespace ZenleZa.Quaralix.Backup
{
	internal class Args
	{
		/// <summary>
		/// The only internal option name, so code outside this class can refer to it; like every
		/// name ending in "=", it expects a value after the sign.
		/// </summary>
		internal const string SettingsParameter = "/Settings=";

		/// <summary>
		/// Names without a trailing "=" are registered as switches in AddParameters, and names with
		/// one are registered as valued parameters.
		/// </summary>
		private const string ArchiveParameter = "/Archive";
		private const string ArchivePasswordParameter = "/ArchivePassword=";
		private const string BackupSettingsFileParameter = "/BackupSettingsFile=";
		private const string CopyFromServerParameter = "/CopyFromServer";
		private const string DatabaseParameter = "/Database=";
		private const string DeleteBackupAfterTransferParameter = "/DeleteBackupAfterTransfer";
		private const string DeleteFromServerParameter = "/DeleteFromServer";
		private const string DestinationDirectoryParameter = "/DestinationDirectory=";
		private const string HelpParameter = "/?";
		private const string LogParameter = "/Log=";
		private const string NamePatternParameter = "/NamePattern=";
		private const string NoWindowParameter = "/NoWindow";
		private const string OverwriteDestinationFileParameter = "/OverwriteDestinationFile";
		private const string ProductNameParameter = "/ProductName=";
		private const string ReadFromStandardInputParameter = "/ReadFromStandardInput";
		private const string ServerParameter = "/Server=";
		private const string ServerPasswordParameter = "/ServerPassword=";
		private const string ServerUserParameter = "/ServerUser=";
		private const string TransferBackupParameter = "/TransferBackup";

		/// <summary>
		/// Null until Errors is first read; Validate then fills it once, and the same list is
		/// returned afterwards.
		/// </summary>
		private IEnumerable<string> _errors;
		private readonly Parameters _parameters = new Parameters();

		/// <summary>
		/// Every option is registered before the raw arguments are parsed; the properties then read
		/// the parsed values on each access rather than copying them.
		/// </summary>
		public Args(string[] args)
		{
			AddParameters();
			_parameters.Parse(args);
		}

		public bool Archive
		{
			get
			{
				return GetBoolean(ArchiveParameter);
			}
		}

		public string ArchivePassword
		{
			get
			{
				return GetString(ArchivePasswordParameter);
			}
		}

		/// <summary>
		/// Backed by the /NamePattern= option despite the property's name.
		/// </summary>
		public string BackupPattern
		{
			get
			{
				return GetString(NamePatternParameter);
			}
		}

		public bool CopyFromServer
		{
			get
			{
				return GetBoolean(CopyFromServerParameter);
			}
		}

		public string Database
		{
			get
			{
				return GetString(DatabaseParameter);
			}
		}

		public bool DeleteBackupAfterTransfer
		{
			get
			{
				return GetBoolean(DeleteBackupAfterTransferParameter);
			}
		}

		public bool DeleteFromServer
		{
			get
			{
				return GetBoolean(DeleteFromServerParameter);
			}
		}

		public string DestinationDirectory
		{
			get
			{
				return GetString(DestinationDirectoryParameter);
			}
		}

		/// <summary>
		/// A valid argument set still caches an empty list, so Validate runs at most once per
		/// instance.
		/// </summary>
		public IEnumerable<string> Errors
		{
			get
			{
				if (_errors == null)
				{
					_errors = Validate();
				}

				return _errors;
			}
		}

		public bool IsHelpSet
		{
			get
			{
				return GetBoolean(HelpParameter);
			}
		}

		public string Log
		{
			get
			{
				return GetString(LogParameter);
			}
		}

		public bool NoWindow
		{
			get
			{
				return GetBoolean(NoWindowParameter);
			}
		}

		public bool OverwriteDestinationFile
		{
			get
			{
				return GetBoolean(OverwriteDestinationFileParameter);
			}
		}

		public string ProductName
		{
			get
			{
				return GetString(ProductNameParameter);
			}
		}

		public bool ReadFromStandardInput
		{
			get
			{
				return GetBoolean(ReadFromStandardInputParameter);
			}
		}

		public string Server
		{
			get
			{
				return GetString(ServerParameter);
			}
		}

		public string ServerPassword
		{
			get
			{
				return GetString(ServerPasswordParameter);
			}
		}

		public string ServerUser
		{
			get
			{
				return GetString(ServerUserParameter);
			}
		}

		public string Settings
		{
			get
			{
				return GetString(SettingsParameter);
			}
		}

		public string BackupSettingsFile
		{
			get
			{
				return GetString(BackupSettingsFileParameter);
			}
		}

		public bool TransferBackup
		{
			get
			{
				return GetBoolean(TransferBackupParameter);
			}
		}

		/// <summary>
		/// Builds three usage lines with the running executable's friendly name, one per accepted
		/// combination: a settings text alone, database and server with a settings file, or
		/// database and server with optional parameters. The per-parameter help list is appended
		/// after them.
		/// </summary>
		public string GetHelpText()
		{
			StringBuilder helpText = new StringBuilder();

			helpText
				.AppendLine("Użycie:")
				.AppendLine($"{AppDomain.CurrentDomain.FriendlyName} {SettingsParameter}...")
				.AppendLine($"{AppDomain.CurrentDomain.FriendlyName} {DatabaseParameter}... {ServerParameter}... {BackupSettingsFileParameter}...")
				.AppendLine($"{AppDomain.CurrentDomain.FriendlyName} {DatabaseParameter}... {ServerParameter}... [opcjonalne parametry]")
				.AppendLine("\nLista parametrów:")
				.AppendLine(_parameters.GetHelpText());

			return helpText.ToString();
		}

		/// <summary>
		/// Only ProductName has a non-empty default, so it reads as "Nexo" when not given, while
		/// every other string option reads as empty.
		/// </summary>
		private void AddParameters()
		{
			_parameters.Add(new Parameter(DatabaseParameter, string.Empty) { Help = "pełna nazwa bazy danych" });
			_parameters.Add(new Parameter(ServerParameter, string.Empty) { Help = "nazwa instancji SQL Servera" });
			_parameters.Add(new Parameter(ServerUserParameter, string.Empty) { Help = "nazwa użytkownika SQL Servera (opcjonalnie; domyślnie: uwierzytelnienie kontem Windows)" });
			_parameters.Add(new Parameter(ServerPasswordParameter, string.Empty) { Help = "hasło użytkownika SQL Servera (opcjonalnie; domyślnie: uwierzytelnienie kontem Windows)" });
			_parameters.Add(Parameters.CreateSwitch(CopyFromServerParameter, false, "pobierz plik kopii zapasowej z serwera (opcjonalnie; domyślnie: nie pobieraj)"));
			_parameters.Add(Parameters.CreateSwitch(DeleteFromServerParameter, false, "usuń plik kopii zapasowej z serwera po skopiowaniu go (opcjonalnie; domyślnie: nie usuwaj)"));
			_parameters.Add(new Parameter(DestinationDirectoryParameter, string.Empty) { Help = $"folder docelowy (opcjonalnie; domyślnie: {AutomaticBackupSettings.DefaultDestinationPath})" });
			_parameters.Add(new Parameter(NamePatternParameter, string.Empty) { Help = "szablon nazwy pliku (opcjonalnie; domyślnie: {0}_{1:yyyyMMddHHmm})" });
			_parameters.Add(Parameters.CreateSwitch(OverwriteDestinationFileParameter, false, "nadpisz plik docelowy o tej samej nazwie (opcjonalnie; domyślnie: nie nadpisuj)"));
			_parameters.Add(Parameters.CreateSwitch(ArchiveParameter, false, "kompresuj plik kopii zapasowej (opcjonalnie; domyślnie: nie kompresuj)"));
			_parameters.Add(new Parameter(ArchivePasswordParameter, string.Empty) { Help = "hasło do archiwum (opcjonalnie; brak hasła = brak szyfrowania)" });
			_parameters.Add(Parameters.CreateSwitch(TransferBackupParameter, false, "wyślij archiwum do chmury (opcjonalnie; domyślnie: nie wysyłaj)"));
			_parameters.Add(Parameters.CreateSwitch(DeleteBackupAfterTransferParameter, false, "usuń archiwum po wysłaniu go do chmury (opcjonalnie; domyślnie: nie usuwaj)"));
			_parameters.Add(new Parameter(ProductNameParameter, "Nexo") { Help = "nazwa produktu (opcjonalnie; domyślnie: nexo)" });
			_parameters.Add(new Parameter(BackupSettingsFileParameter, string.Empty) { Help = "ścieżka do pliku z parametrami archiwizacji" });
			_parameters.Add(new Parameter(SettingsParameter, string.Empty) { Help = "dane do połączenia z serwerem SQL i parametry archiwizacji" });
			_parameters.Add(Parameters.CreateSwitch(ReadFromStandardInputParameter, false, "wczytaj dane do połączenia z serwerem SQL i parametry archiwizacji ze standardowego wejścia"));
			_parameters.Add(new Parameter(LogParameter, string.Empty) { Help = "ścieżka do pliku logu (opcjonalnie; brak ścieżki = brak zapisów do logu)" });
			_parameters.Add(Parameters.CreateSwitch(NoWindowParameter, false, "nie pokazuj okna tej aplikacji (domyślnie: pokazuj)"));
			_parameters.Add(Parameters.CreateSwitch(HelpParameter, false, "wyświetl pomoc"));
		}

		/// <summary>
		/// A switch missing from the parsed values comes back as null and is treated as false; any
		/// non-null value must be a bool or the cast throws.
		/// </summary>
		private bool GetBoolean(string name)
		{
			object value = _parameters.GetValue(name);

			if (value == null)
			{
				return false;
			}

			return (bool)value;
		}

		/// <summary>
		/// Maps a null value to an empty string so callers can rely on string.IsNullOrEmpty checks;
		/// a non-string value would make the cast throw.
		/// </summary>
		private string GetString(string name)
		{
			object value = _parameters.GetValue(name);

			if (value == null)
			{
				return string.Empty;
			}

			return (string)value;
		}

		/// <summary>
		/// Help, standard-input mode and a non-empty /Settings= each skip all further checks.
		/// Otherwise database and server are required, and a password without a user is rejected.
		/// For example, "/Server=S /ServerPassword=P" yields two errors: one for /Database= and one
		/// for /ServerUser=.
		/// </summary>
		private IEnumerable<string> Validate()
		{
			List<string> errors = new List<string>();

			if (IsHelpSet)
			{
				return errors;
			}

			if (ReadFromStandardInput)
			{
				return errors;
			}

			if (!string.IsNullOrEmpty(Settings))
			{
				return errors;
			}

			if (string.IsNullOrEmpty(Database))
			{
				errors.Add("brakujący parametr: " + DatabaseParameter);
			}

			if (string.IsNullOrEmpty(Server))
			{
				errors.Add("brakujący parametr: " + ServerParameter);
			}

			// A user without a password passes, as does leaving both empty, which later selects
			// Windows authentication.
			if (string.IsNullOrEmpty(ServerUser) && !string.IsNullOrEmpty(ServerPassword))
			{
				errors.Add("brakujący parametr: " + ServerUserParameter);
			}

			return errors;
		}
	}
}
