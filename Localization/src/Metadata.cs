/*
 * Holds compile-time constants for assembly identity and versioning, giving the version both as
 * strings and as integers; as const values they are copied into each referencing assembly when it
 * compiles.
 */
using System;

internal static class Metadata
{
	public const String COMPANY = "IxreVex A/S";
	public const String PRODUCT = "Ixrevex";
	public const String DESCRIPTION = "";
	public const String TITLE = "Ixrevex";
	public const String COPYRIGHT_NOTICE = "Copyright © IxreVex A/S 2024";
	public const String FILE_VERSION = "2.5.170.0";
	public const String ASSEMBLY_VERSION = "2.5.170.0";
	public const String ASSEMBLY_INFO_VERSION = "2.5.170.0 Custom;2.5.3.170";
	public const String ASSEMBLY_DESCRIPTION = " (Custom;2.5.3.170)";
	public const String BUILD_YEAR = "2024";
	
	/// <summary>
	/// These string parts repeat FILE_VERSION piece by piece and match the integers below; nothing
	/// derives one set from another, so all must be edited together.
	/// </summary>
	public const String PRODUCT_VERSION_MAJOR = "2";
	public const String PRODUCT_VERSION_MINOR = "5";
	public const String PRODUCT_VERSION_BUILD = "170";
	public const String PRODUCT_VERSION_REVISION = "0";
	
	public const Int32 VERSION_MAJOR = 2;
	public const Int32 VERSION_MINOR = 5;
	public const Int32 VERSION_BUILD = 170;
	public const Int32 VERSION_REVISION = 0;
	/// <summary>
	/// Equals the text after the space in ASSEMBLY_INFO_VERSION and the parenthesised text in
	/// ASSEMBLY_DESCRIPTION.
	/// </summary>
	public const String BUILD_INFO = "Custom;2.5.3.170";
}
