namespace Installer
{
	/// <summary>
	/// Description: Tells you if the installer was successful
    /// </summary>
	public enum InstallResult
	{
		/// <summary>
		/// Success the installation was successfull
		/// </summary>
		Successful = 0,

		/// <summary>
		/// Someting went wrong and a reboot is necessary
		/// </summary>
		RestartRequired,

		/// <summary>
		/// Something went wrong and the installer couldnt finish the installation
		/// </summary>
		Failed
	}
}
