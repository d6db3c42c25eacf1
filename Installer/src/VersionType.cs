namespace Installer
{
	/// <summary>
	/// Kind of update, ordered from critical to major, with implicit numeric values 0 to 2.
	/// </summary>
	public enum VersionType
	{
		/// <summary>
		/// A critical update
		/// </summary>
		CriticalUpdate,

        /// <summary>
        /// Only a small non breaking change was made
        /// </summary>
		NormalUpdate,

        /// <summary>
        /// Indicates a major change with a lot of refactorings and breaking changes
        /// </summary>
		MajorUpdate
	}
}
