using Microsoft.Data.SqlClient;

namespace ZenleZa.Quaralix.Launcher.Tools
{
	internal class SqlDatabase
	{
		private readonly string _connectionString;

		public SqlDatabase(string connectionString)
		{
			_connectionString = connectionString;
		}

		/// <summary>
		/// Asks the server through its master database, since a login into a missing database fails.
		/// </summary>
		public bool CheckIfDatabaseExists()
		{
			SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(_connectionString);
			string database = builder.InitialCatalog;
			builder.InitialCatalog = "master";

			using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
			using (SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name = @name", connection))
			{
				command.Parameters.AddWithValue("@name", database);
				connection.Open();

				return (int)command.ExecuteScalar() > 0;
			}
		}

		/// <summary>
		/// The product's deployment that serves this database: the product with the version that the
		/// database keeps in its extended property "&lt;product&gt;Version", or the product alone.
		/// </summary>
		public string GetDeploymentName(string productName)
		{
			using (SqlConnection connection = new SqlConnection(_connectionString))
			using (SqlCommand command = new SqlCommand("SELECT CAST(value AS nvarchar(128)) FROM sys.extended_properties WHERE class = 0 AND name = @name", connection))
			{
				command.Parameters.AddWithValue("@name", productName + "Version");
				connection.Open();
				string version = command.ExecuteScalar() as string;

				return string.IsNullOrEmpty(version) ? productName : productName + "_" + version;
			}
		}
	}
}
