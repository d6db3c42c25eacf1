/*
 * Plain pair of settable strings: a language's identifier and its display name.
 */
namespace Installer.InstallerClasses
{
    public class LanguageId
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
