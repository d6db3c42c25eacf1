/// <summary>
/// Version strings and numbers are repeated here; the string and int forms must stay the same when
/// the version changes.
/// </summary>
internal static class Metadata
{
	public const string COMPANY = "IxreVex A/S";
	public const string PRODUCT = "IxreVex";
	public const string DESCRIPTION = "IxreVex";
	public const string TITLE = "IxreVex";
	public const string COPYRIGHT_NOTICE = "Copyright © IxreVex A/S 2024";
	public const string FILE_VERSION = "2.5.170.0";
	public const string ASSEMBLY_VERSION = "2.5.170.0";
	/// <summary>
	/// Assembly version followed by the build info string.
	/// </summary>
	public const string ASSEMBLY_INFO_VERSION = "2.5.170.0 Custom;2.5.3.170";
	public const string ASSEMBLY_DESCRIPTION = "IxreVex (Custom;2.5.3.170)";
	public const string BUILD_YEAR = "2024";
	public const string PRODUCT_VERSION_MAJOR = "2";
	public const string PRODUCT_VERSION_MINOR = "5";
	public const string PRODUCT_VERSION_BUILD = "170";
	public const string PRODUCT_VERSION_REVISION = "0";
	public const int VERSION_MAJOR = 2;
	public const int VERSION_MINOR = 5;
	public const int VERSION_BUILD = 170;
	public const int VERSION_REVISION = 0;
	public const string BUILD_INFO = "Custom;2.5.3.170";
}
