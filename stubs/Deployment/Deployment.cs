// Stand-in for System.Deployment.Application (ClickOnce), which Mono ships as an empty assembly: the members
// 001 and 005 name, answering as Windows does for a program that ClickOnce did not install.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Deployment.Application
{
	public sealed class ApplicationDeployment
	{
		private ApplicationDeployment() { }

		/// <summary>False: this program was not installed by ClickOnce.</summary>
		public static bool IsNetworkDeployed => false;

		/// <summary>Throws, as Windows does when the program was not installed by ClickOnce.</summary>
		public static ApplicationDeployment CurrentDeployment => throw new InvalidDeploymentException("Application identity is not set.");

		public Version CurrentVersion => throw new InvalidDeploymentException("Application identity is not set.");

		public string UpdatedApplicationFullName => throw new InvalidDeploymentException("Application identity is not set.");

		public UpdateCheckInfo CheckForDetailedUpdate(bool persistUpdateCheckResult) => throw new InvalidDeploymentException("Application identity is not set.");
	}

	public class UpdateCheckInfo
	{
		internal UpdateCheckInfo() { }

		public bool UpdateAvailable => false;

		/// <summary>Throws when there is no update, as Windows does.</summary>
		public Version AvailableVersion => throw new InvalidOperationException("There is no update available.");
	}

	public class DeploymentException : SystemException
	{
		public DeploymentException(string message) : base(message) { }
	}

	public class DeploymentDownloadException : DeploymentException
	{
		public DeploymentDownloadException(string message) : base(message) { }
	}

	public class InvalidDeploymentException : DeploymentException
	{
		public InvalidDeploymentException(string message) : base(message) { }
	}
}
