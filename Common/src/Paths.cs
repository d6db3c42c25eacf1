/*
 * Supplies the program's folder paths under the common application data folder. Every read of
 * ProgramDataPath, including the one inside each subfolder lookup, creates the program folder if
 * needed and rewrites its access list. TempPath and SkinningPath then create their subfolder.
 * SkinningPath instead points beside the entry assembly when the configuration marks an MSI
 * deployment.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Common
{
    public class Paths
    {
        private const string SkinningSubfolderName = "Skinning";
        private const string TempSubfolderName = "Temp";

        public static string ProgramDataPath => SetupProgramDataFolder();

        public static string TempPath => EnsureSubfolder(TempSubfolderName);
        public static string SkinningPath => GetSkinningPath();

        private static string GetSkinningPath()
        {
	        // Builds a new ClientPcConfigurationManager on every read of SkinningPath and uses
	        // only its IsMsiDeployment flag.
	        bool isMsiDeployment = new ClientPcConfigurationManager(new WindowsCredentialManagerHelper(), null).ProgramConfiguration.IsMsiDeployment;
	        if (isMsiDeployment)
				// Temporary location until customer skins their application.
				return GetFirstTimeSkinning();

			return EnsureSubfolder(SkinningSubfolderName);
		}

        private static string GetFirstTimeSkinning()
        {
			var executingFolderPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			// This folder is not created here, unlike the ones from EnsureSubfolder.
			return Path.Combine(executingFolderPath, "FirstTime",SkinningSubfolderName);
        }

        private static string EnsureSubfolder(string subfolderName)
        {
            // Reading ProgramDataPath here also reapplies the access rules on each call.
            string path = Path.Combine(ProgramDataPath, subfolderName);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        private static string SetupProgramDataFolder()
        {
            string programFolder = "IxreVex";
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), programFolder);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            SetupAccess(path);

            return path;
        }
        private static void SetupAccess(string path)
        {
            SecurityIdentifier Users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            SecurityIdentifier Administrators = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            SecurityIdentifier LocalSystem = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            FileSystemAccessRule usersRule = new FileSystemAccessRule(Users,
                FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None, AccessControlType.Allow);

            FileSystemAccessRule administratorsRule = new FileSystemAccessRule(Administrators,
                FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None, AccessControlType.Allow);

            FileSystemAccessRule localSystemRule = new FileSystemAccessRule(LocalSystem,
                FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
                PropagationFlags.None, AccessControlType.Allow);

            DirectoryInfo DirInfo = new DirectoryInfo(path);
            DirectorySecurity DirSec = DirInfo.GetAccessControl();
            // Turns off inheritance, drops the inherited rules and applies that first, so only
            // rules set directly on the folder remain.
            DirSec.SetAccessRuleProtection(true, false);
            DirInfo.SetAccessControl(DirSec);


            // Users, Administrators and LocalSystem each get full control, inherited by files and
            // subfolders; the second SetAccessControl writes these rules.
            DirSec.AddAccessRule(usersRule);
            DirSec.AddAccessRule(administratorsRule);
            DirSec.AddAccessRule(localSystemRule);

            DirInfo.SetAccessControl(DirSec);
        }

    }
}
