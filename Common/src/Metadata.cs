/// <summary>
/// Constants used as assembly attributes. The string and int version fields must be changed
/// together.
/// </summary>
internal static class Metadata
{
    public const string COMPANY = @"IxreVex A/S";

    public const string PRODUCT = @"Ixrevex";

    public const string DESCRIPTION = @"";

    public const string TITLE = @"Ixrevex";

    public const string COPYRIGHT_NOTICE = @"Copyright © IxreVex A/S 2024";

    public const string FILE_VERSION = @"2.5.170.0";
    public const string ASSEMBLY_VERSION = @"2.5.170.0";
    /// <summary>
    /// The informational version joins the file version and BUILD_INFO with a space.
    /// </summary>
    public const string ASSEMBLY_INFO_VERSION = @"2.5.170.0 Custom;2.5.3.170";
    /// <summary>
    /// This equals BUILD_INFO in parentheses with a leading space.
    /// </summary>
    public const string ASSEMBLY_DESCRIPTION = @" (Custom;2.5.3.170)";

    public const string BUILD_YEAR = @"2024";

    public const string PRODUCT_VERSION_MAJOR = @"2";

    public const string PRODUCT_VERSION_MINOR = @"5";

    public const string PRODUCT_VERSION_BUILD = @"170";

    public const string PRODUCT_VERSION_REVISION = @"0";

    /// <summary>
    /// These integers must match the PRODUCT_VERSION strings above.
    /// </summary>
    public const int VERSION_MAJOR = 2;

    public const int VERSION_MINOR = 5;

    public const int VERSION_BUILD = 170;

    public const int VERSION_REVISION = 0;

    public const string BUILD_INFO = "Custom;2.5.3.170";
}
