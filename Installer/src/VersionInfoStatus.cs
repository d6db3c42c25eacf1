/*
 * Three version states; default(VersionInfoStatus) is Active, not Default.
 */
namespace Installer
{
	public enum VersionInfoStatus
	{
		Active,
		Deprecated,
        Default
	}
}
