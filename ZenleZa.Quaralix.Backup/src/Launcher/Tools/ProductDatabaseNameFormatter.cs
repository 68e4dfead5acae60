using System;

namespace ZenleZa.Quaralix.Launcher.Tools
{
	internal static class ProductDatabaseNameFormatter
	{
		/// <summary>
		/// A product names its databases "&lt;product&gt;_&lt;name&gt;": "Nexo_Firma" is shown as "Firma".
		/// Other names are shown as they are.
		/// </summary>
		public static string GetDisplayName(string productName, string databaseName)
		{
			string prefix = productName + "_";

			return databaseName.Length > prefix.Length && databaseName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
				? databaseName.Substring(prefix.Length)
				: databaseName;
		}
	}
}
