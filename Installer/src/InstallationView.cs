using System.Windows;

namespace Installer
{
	/// <summary>
	/// Description: The view that is beighn shown to the user
	/// </summary>
	public enum InstallationView
	{
		/// <summary>
		/// Identifies which view is currently shown to the user.
		/// </summary>
		AlreadyInstalled,
		Installation,
		InstallationDone,
		Welcome,
		Uninstall,
		Uninstallation,
		UninstallationDone,
		Failed
	}
}
