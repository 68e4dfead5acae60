using System.IO;
using ZenleZa.Quaralix.Launcher.Tools.Logging;

namespace ZenleZa.Quaralix.Launcher.Workflow
{
	/// <summary>
	/// A product deployment on this machine: &lt;deployments&gt;/&lt;product&gt;/&lt;deployment&gt; with its
	/// Binaries and Config folders.
	/// </summary>
	internal class LocalDeployment
	{
		private readonly string _directory;

		public LocalDeployment(string directory)
		{
			_directory = directory;
		}

		public string BinariesDirectory
		{
			get
			{
				return Path.Combine(_directory, "Binaries");
			}
		}

		public string ConfigDirectory
		{
			get
			{
				return Path.Combine(_directory, "Config");
			}
		}
	}

	internal class LocalDeployments
	{
		private readonly string _directory;
		private readonly ILog _log;

		public LocalDeployments(string directory, ILog log)
		{
			_directory = directory;
			_log = log;
		}

		/// <summary>
		/// The deployment's folders, made when they are not there yet.
		/// </summary>
		public LocalDeployment GetOrAdd(string productName, string deploymentName)
		{
			string directory = Path.Combine(_directory, productName, deploymentName);
			LocalDeployment deployment = new LocalDeployment(directory);

			if (!Directory.Exists(directory))
			{
				_log.LogMessage("Nowe wdrożenie: " + directory);
			}

			Directory.CreateDirectory(deployment.BinariesDirectory);
			Directory.CreateDirectory(deployment.ConfigDirectory);

			return deployment;
		}
	}
}
