/*
 * Declares the installer's command-line switches for the CommandLine parser. Each property takes
 * the value of the option named in its attribute, or its Default when the switch is absent. Users
 * type the attribute name, not the property name; for example, "S" sets Silent and "Delay" sets
 * Userallowedtosetcachedelay.
 */
using CommandLine;

namespace Installer.InstallerClasses
{
    public class Options
    {
        /// <summary>
        /// Because the option is Required, parsing reports an error when it is missing, so the
        /// Default of false never applies.
        /// </summary>
        [Option("Start", Default = false, Required = true,
         HelpText = "Tells the installer to execute using the parms provied")]
        public bool Start { get; set; }

        [Option("Path", Default = "local",
         HelpText = "This is the installation path see the installer description for more details")]
        public string InstallerPath { get; set; }

        [Option("S", Default = false,
         HelpText = "True or false starts the installer in silent mode")]
        public bool Silent { get; set; }

        [Option("Help", Default = false,
         HelpText = "Display all available commands")]
        public bool ShowHelp { get; set; }

        [Option("Enablevdi", Default = false,
         HelpText = "True or false  will install the client as a VDI client and create a config file that contains the vdi settings")]
        public bool Enablevdi { get; set; }

        [Option("Delay", Default = false,
         HelpText = "True or false are the user allowed to change the cache delay")]
        public bool Userallowedtosetcachedelay { get; set; }

        /// <summary>
        /// The value must parse as an int, or parsing fails.
        /// </summary>
        [Option("Cachedelay", Default = 0,
         HelpText = "If the cachedelay is set to zero the client will delete the cache on exit")]
        public int Cachedelay { get; set; }

        [Option("Cachelocation", Default = "calculate",
         HelpText =
             "This is the location where the cached files are stored")]
        public string Cachefilelocation { get; set; }

        /// <summary>
        /// The default is lowercase "local" while the help text names "Local"; values are kept as
        /// typed and are not checked here.
        /// </summary>
        [Option("Metadatalocation", Default = "local",
         HelpText =
             "Metadata location. This is the location where the share metadata is stored (the database) Values are Local or Roaming")]
        public string Metadatalocation { get; set; }

        [Option("Setdriveletter", Default = false,
            HelpText = "True or false are the user allowed to select/change drive letter.")]
        public bool UserallowedtosetdriveLetter { get; set; }
        
        /// <summary>
        /// It is a plain string with no format check, so any value typed is passed on unchanged.
        /// </summary>
        [Option("Defaultdriveletter", Default = "u:",
            HelpText = "Sets the default driveletter could be j:")]
        public string DriveLetter { get; set; }

        [Option("Userdataencrypt", Default = false,
         HelpText = "True or false enable encryption on the userdata (localappdata) folder")]
        public bool UserDataEncrypt { get; set; }
    }
}
