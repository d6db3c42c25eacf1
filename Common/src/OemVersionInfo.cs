/*
 * Pairs an application version with an integer OEM version number; both can be set after
 * construction.
 */
using System;

namespace Common
{
	public class OemVersionInfo
	{
		public OemVersionInfo(Version applicationVersion, int oemVersion)
		{
			ApplicationVersion = applicationVersion;
			OemVersion = oemVersion;
		}

		public Version ApplicationVersion { get; set; }
		public int OemVersion { get; set; }

	}
}
