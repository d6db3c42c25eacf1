namespace Localization
{
	/// <summary>
	/// Public instance of the generated resources, handed to the installer's bindings.
	/// </summary>
	public class ResourcesWrapper : Cultures.Resources
	{
	}
}
