/*
 * Builds the client's settings from four layers, each overriding the one before: built-in
 * defaults, the machine registry hive, the user registry hive, then a key=value file. Registry
 * reads go through IRegistry and file access through IFileSystemHelper, so both can be replaced;
 * the one-argument ReadConfiguration takes them from the Foundation.OS factory. MSI deployment is
 * detected by a deployment.info file beside the application. The VDI settings gathered along the
 * way are kept only if VDI ends up enabled; otherwise the configuration holds none, and
 * VdiConfiguration returns the defaults.
 */
using Foundation.OS;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Common
{
	public class ProgramConfiguration
	{
		/// <summary>
		/// Matches braces and their content, such as "{USERNAME}" in "C:\{USERNAME}\cache"; the
		/// content may hold anything but ')'.
		/// </summary>
		private const string CustomPlaceHolderRegExp = "\\{([^)]*)\\}";

		/// <summary>
		/// Null means the client is not a VDI client, which is exactly what IsVdiClient tests.
		/// </summary>
		private readonly VdiConfiguration? m_vdiconfiguration;

		public ProgramConfiguration(int cacheDelay, bool isMsiDeployment)
		{
			CacheDeleay = cacheDelay;
			m_vdiconfiguration = null;
			IsMsiDeployment = isMsiDeployment;
		}

		public ProgramConfiguration(int cacheDelay, bool isMsiDeployment, VdiConfiguration vdiConfiguration)
		{
			CacheDeleay = cacheDelay;
			m_vdiconfiguration = vdiConfiguration;
			IsMsiDeployment = isMsiDeployment;
		}

		public static ProgramConfiguration DefaultConfiguration { get; } = new ProgramConfiguration(60, true);

		public bool IsVdiClient => m_vdiconfiguration.HasValue;

		public bool IsMsiDeployment { get; }
		public int CacheDeleay { get; }
		public VdiConfiguration VdiConfiguration => m_vdiconfiguration ?? VdiConfiguration.Defaults;

		public const string CONFIG_KEY_PATH = @"SOFTWARE\TalsaNix\Config";

		public const string KEY_CACHE_DELAY = "CacheDelay";
		public const string KEY_ENABLE_VDI = "EnableVDI";

		public const string KEY_USER_ALLOWED_TO_SET_CACHE_DELAY = "UserAllowedToSetCacheDelay";
		public const string KEY_USER_ALLOWED_TO_SET_DRIVE_LETTER = "UserAllowedToSetDriveLetter";

		public const string KEY_USER_CONFIG_DRIVE = "UserConfigDrive";
		public const string KEY_ROAMING_METADATA_LOCATION = "RoamingMetadataLocation";
		public const string KEY_DEFAULT_DRIVE_LETTER = "DefaultDriveLetter";
		public const string KEY_CACHE_FILE_LOCATION = "CacheFileLocation";

		public static ProgramConfiguration ReadConfiguration(string filePath)
		{
			return ReadConfiguration(filePath, Foundation.OS.Factory.Instance.GetRegistry(), Foundation.OS.Factory.Instance.FileSystemHelper);
		}

		private static void SafeReplaceEnvironmentVariables(ref string value)
		{
			if (string.IsNullOrEmpty(value))
				return;

			try
			{
				value = Environment.ExpandEnvironmentVariables(value);
			}
			catch (Exception)
			{
			}
		}

		public static ProgramConfiguration ReadConfiguration(string filePath, IRegistry registry, IFileSystemHelper fsHelper)
		{
			bool isVdiClient = false;
			int cacheDelay = 60;

			// BaseDirectory is the folder the application was loaded from, so an MSI deployment is
			// marked by a deployment.info file there.
			bool isMsiDeployment = fsHelper.FileExists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "deployment.info"));
			VdiConfiguration vdiconfig = VdiConfiguration.Defaults;

			using (IRegistryKey hklmIvdiKey = registry.OpenMachineHive(false))
			{
				ReadRegistryValues(hklmIvdiKey, ref isVdiClient, ref cacheDelay, ref vdiconfig);
			}
			using (IRegistryKey hkcuVdiKey = registry.OpenUserHive(false))
			{
				ReadRegistryValues(hkcuVdiKey, ref isVdiClient, ref cacheDelay, ref vdiconfig);
			}

			ReadConfigFileValues(filePath, fsHelper, ref isVdiClient, ref cacheDelay, ref vdiconfig);

			// Expansion runs after placeholder rewriting, so a registry path "{USERNAME}\x"
			// becomes "%USERNAME%\x" and then the actual user name.
			if (isVdiClient)
			{
				SafeReplaceEnvironmentVariables(ref vdiconfig.UserConfigDrive);
				SafeReplaceEnvironmentVariables(ref vdiconfig.CacheFileLocation);
				return new ProgramConfiguration(cacheDelay, isMsiDeployment, vdiconfig);
			}

			return new ProgramConfiguration(cacheDelay, isMsiDeployment);
		}

		private static object SafeGetValue(IRegistryKey key, string name)
		{
			object val;
			try
			{
				// The Update methods treat any of the caught failures as a missing value and keep
				// the current value.
				val = key.GetValue(name);
			}
			catch (IOException)
			{
				val = null;
			}
			catch (System.Security.SecurityException)
			{
				val = null;
			}
			catch (UnauthorizedAccessException)
			{
				val = null;
			}
			return val;
		}

		private static void UpdateBoolean(IRegistryKey key, string name, ref bool value)
		{
			// A value of another type, such as a string, is skipped like a missing one.
			if (!(SafeGetValue(key, name) is int val))
				return;

			// Only exactly 1 gives true; 0, 2 or any other integer gives false.
			value = val == 1;
		}

		private static void UpdateValue<T>(IRegistryKey key, string name, ref T value)
		{
			// The stored type must match T: the cache delay needs an integer (DWORD) value and the
			// drive letter a string; anything else keeps the current value.
			if (!(SafeGetValue(key, name) is T val))
				return;

			value = val;
		}

		private static void ReadRegistryValues(IRegistryKey rootKey, ref bool isVdiClient, ref int cacheDelay, ref VdiConfiguration vdiconfig)
		{
			// A SecurityException, such as being denied the key, stops reading this hive but keeps
			// what was read so far.
			try
			{
				// A missing Config key leaves all values as the earlier layers set them.
				using (IRegistryKey configKey = rootKey.OpenSubKey(CONFIG_KEY_PATH, false))
				{
					if (configKey == null)
					{
						return;
					}

					UpdateBoolean(configKey, KEY_ENABLE_VDI, ref isVdiClient);
					UpdateValue(configKey, KEY_CACHE_DELAY, ref cacheDelay);
					
					UpdateBoolean(configKey, KEY_USER_ALLOWED_TO_SET_CACHE_DELAY, ref vdiconfig.UserAllowedToSetCacheDelay);
					UpdateBoolean(configKey, KEY_USER_ALLOWED_TO_SET_DRIVE_LETTER, ref vdiconfig.UserAllowedToSetDriveLetter);
					UpdateBoolean(configKey, KEY_ROAMING_METADATA_LOCATION, ref vdiconfig.RoamingMetadataLocation);
					UpdateValue(configKey, KEY_DEFAULT_DRIVE_LETTER, ref vdiconfig.DefaultDriveLetter);

					UpdateCustomPaths(ref vdiconfig, configKey);
				}
			}
			catch (System.Security.SecurityException)
			{
			}
		}

		private static void UpdateCustomPaths(ref VdiConfiguration vdiconfig, IRegistryKey configKey)
		{
			// A missing value keeps the default or the machine hive's path.
			string cacheFileLocation = vdiconfig.CacheFileLocation;
			string userConfigDrive = vdiconfig.UserConfigDrive;

			UpdateValue(configKey, KEY_CACHE_FILE_LOCATION, ref cacheFileLocation);
			UpdateValue(configKey, KEY_USER_CONFIG_DRIVE, ref userConfigDrive);

			// Runs even when neither value is in this hive, so paths from the defaults or the
			// machine hive are rewritten too; "calculate" has no braces and stays as it is.
			vdiconfig.CacheFileLocation = ReplaceCustomPlaceHolder(cacheFileLocation);
			vdiconfig.UserConfigDrive = ReplaceCustomPlaceHolder(userConfigDrive);
		}

		private static string ReplaceCustomPlaceHolder(string rawPath)
		{
			try
			{
				var placeHolder = Regex.Match(rawPath, CustomPlaceHolderRegExp).Value;
				// With no match the placeholder is empty and Substring throws, so the catch
				// returns the path unchanged; a null path also ends up there.
				var variableName = placeHolder.Substring(1, placeHolder.Length - 2);
				string resultString = $"%{variableName}%";
				return rawPath.Replace(placeHolder, resultString);
			}
			catch
			{
				return rawPath;
			}
		}

		private static void ReadConfigFileValues(string filePath, IFileSystemHelper fsHelper, ref bool isVdiClient, ref int cacheDelay, ref VdiConfiguration vdiconfig)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return;
			}
			if (!fsHelper.FileExists(filePath))
			{
				return;
			}

			foreach (var currentLine in fsHelper.ReadLines(filePath))
			{
				// Lines are not trimmed, so keys and values must match exactly: "CacheDelay = 30"
				// is ignored, and only lowercase "true" counts as true.
				if (currentLine.StartsWith("#") || string.IsNullOrWhiteSpace(currentLine))
					continue;

				// Only the first '=' splits, so a value may hold one itself.
				var keyValue = currentLine.Split(new[] { '=' }, 2);
				if (keyValue.Length < 2)
					continue;
				switch (keyValue[0])
				{
					case KEY_ENABLE_VDI:
						isVdiClient = keyValue[1] == "true";
						break;
					case KEY_CACHE_DELAY:
						int newDelay;
						// A value that is not an integer keeps the delay from the earlier layers.
						if (int.TryParse(keyValue[1], out newDelay))
						{
							cacheDelay = newDelay;
						}
						break;
					case KEY_USER_ALLOWED_TO_SET_CACHE_DELAY:
						vdiconfig.UserAllowedToSetCacheDelay = keyValue[1] == "true";
						break;
					case KEY_USER_ALLOWED_TO_SET_DRIVE_LETTER:
						vdiconfig.UserAllowedToSetDriveLetter = keyValue[1] == "true";
						break;
					case KEY_USER_CONFIG_DRIVE:
						vdiconfig.UserConfigDrive = keyValue[1];
						break;
					// The file names this setting with its own key, and only the value "Roaming"
					// turns roaming metadata on.
					case "MetaDataLocaion":
						vdiconfig.RoamingMetadataLocation = keyValue[1] == "Roaming";
						break;
					case KEY_DEFAULT_DRIVE_LETTER:
						vdiconfig.DefaultDriveLetter = keyValue[1];
						break;
					case KEY_CACHE_FILE_LOCATION:
						vdiconfig.CacheFileLocation = keyValue[1];
						break;
				}
			}
		}
	}
}
