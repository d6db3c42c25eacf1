/*
 * Holds the VDI settings as a mutable struct with public fields, so ProgramConfiguration can
 * update single fields through ref parameters.
 */
namespace Common
{
	public struct VdiConfiguration
	{
		public bool UserAllowedToSetCacheDelay;

		public bool UserAllowedToSetDriveLetter;

		public string UserConfigDrive;

		public bool RoamingMetadataLocation;

		public string DefaultDriveLetter;

		public string CacheFileLocation;

		/// <summary>
		/// Builds a fresh value on each read: nothing allowed to the user, no user config drive,
		/// drive U: and the "calculate" cache location.
		/// </summary>
		public static VdiConfiguration Defaults => new VdiConfiguration(false, false, null, false, "U:", CACHE_FILE_LOCATION_MAGIC_VALUE);

		/// <summary>
		/// False for the default, whose UserConfigDrive is null.
		/// </summary>
		public bool HasUserConfigDrive => UserConfigDrive != null;

		public const string USER_DRIVE_CALCULATE_MAGIC_VALUE = "calculate";
		public const string CACHE_FILE_LOCATION_MAGIC_VALUE = "calculate";

		public VdiConfiguration(bool userAllowedToSetCacheDelay, bool userAllowedToSetDriveLetter, string userConfigDrive, bool roamingMetadataLocation, string defaultDriveLetter, string cacheFileLocation)
		{
			UserAllowedToSetCacheDelay = userAllowedToSetCacheDelay;
			UserAllowedToSetDriveLetter = userAllowedToSetDriveLetter;
			UserConfigDrive = userConfigDrive;
			RoamingMetadataLocation = roamingMetadataLocation;
			DefaultDriveLetter = defaultDriveLetter;
			CacheFileLocation = cacheFileLocation;
		}
	}
}
