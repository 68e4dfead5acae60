using System;
using System.IO;

namespace ZenleZa.Quaralix.Launcher.Workflow
{
	/// <summary>
	/// The launcher's view of this machine: where it keeps its files and the product deployments.
	/// It holds nothing that needs releasing here.
	/// </summary>
	internal class LaunchWorkflow : IDisposable
	{
		/// <summary>
		/// The launcher's folder, which also holds the endpoints file that e-archiving reads.
		/// </summary>
		public static string LauncherDirectory
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ZenleZa", "InsLauncherNet");
			}
		}

		public string ActualDeploymentsDirectory
		{
			get
			{
				return Path.Combine(LauncherDirectory, "Deployments");
			}
		}

		public void Dispose()
		{
		}
	}
}
