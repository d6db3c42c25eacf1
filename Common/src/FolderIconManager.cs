/*
 * Sets or clears the custom icon of a folder through the Windows shell function
 * SHGetSetFolderCustomSettings, called by P/Invoke with a struct laid out like the native settings
 * record. SetFolderIcon force-writes the icon file and index. DeleteFolderIcon deletes the
 * folder's desktop.ini and then force-writes an empty icon entry. Both methods catch any exception
 * and pass it to the optional log, with the running assembly's version as the message; when there
 * is no log, the failure is dropped.
 */
using Foundation.Logging;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Common
{
	/// <summary>
	/// This Class is used to set the Icon of the Sync Folder in Explorer (for this we need write access to pszPath)
	/// </summary>
	public class FolderIconManager
    {
	    /// <summary>
	    /// May be null, which is why every logging call is null-conditional.
	    /// </summary>
	    private readonly ILog _log;
        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        private static extern uint SHGetSetFolderCustomSettings(ref LPSHFOLDERCUSTOMSETTINGS pfcs, string pszPath, uint dwReadWrite);


        public FolderIconManager(ILog log = null)
        {
            _log = log;
        }
        public void SetFolderIcon(string icoFile, string FolderPath, int index)
        {
            try
            {
                // Only the icon-file bit is set in dwMask, so the shell uses pszIconFile and
                // iIconIndex and leaves the other members at their zero defaults unused.
                var customSetting = new LPSHFOLDERCUSTOMSETTINGS
                {
                    dwSize = (uint)Marshal.SizeOf(typeof(LPSHFOLDERCUSTOMSETTINGS)),
                    dwMask = 0x00000010,  // Bit mask value: FCSM_ICONFILE
                    pszIconFile = icoFile,
                    iIconIndex = index
                };

                uint FCS_READ = 0x00000001;
                uint FCS_FORCEWRITE = 0x00000002;
                uint FCS_WRITE = (FCS_READ | FCS_FORCEWRITE);

                // The result code is discarded, so only exceptions such as a failed P/Invoke reach
                // the catch.
                SHGetSetFolderCustomSettings(ref customSetting, FolderPath, FCS_FORCEWRITE);
            }
            catch (Exception ex)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), ex);
            }
        }
        /// <summary>
        /// This method is used to revert back to the Windows Defualt folder.
        /// </summary>
        /// <param name="FolderPath"></param>
        public void DeleteFolderIcon(string FolderPath)
        // Remove the Desktop.ini file
        {
            try
            {
                if (File.Exists(FolderPath + "\\desktop.ini"))
                    File.Delete(FolderPath + "\\desktop.ini");
                // Uses the same mask as SetFolderIcon, but pszIconFile is left null and iIconIndex
                // is zero.
                var customSetting = new LPSHFOLDERCUSTOMSETTINGS
                {
                    dwSize = (uint)Marshal.SizeOf(typeof(LPSHFOLDERCUSTOMSETTINGS)),
                    dwMask = 0x00000010,// Bit mask value: FCSM_ICONFILE
                };
                uint FCS_READ = 0x00000001;
                uint FCS_FORCEWRITE = 0x00000002;
                uint FCS_WRITE = (FCS_READ | FCS_FORCEWRITE);
                SHGetSetFolderCustomSettings(ref customSetting, FolderPath, FCS_FORCEWRITE);
            }
            catch (Exception ex)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), ex);
            }

        }
        /// <summary>
        /// Field order and types must match the native SHFOLDERCUSTOMSETTINGS record, because it is
        /// marshalled sequentially; the readonly members are never assigned and go out as zero or
        /// null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct LPSHFOLDERCUSTOMSETTINGS
        {
            //typedef struct {
            public uint dwSize;
            public uint dwMask;  //Bitwise OR of any of the initialized members. 
            public readonly IntPtr pvid;
            public readonly string pszWebViewTemplate;
            public readonly uint cchWebViewTemplate;
            public readonly string pszWebViewTemplateVersion;
            public readonly string pszInfoTip;
            public readonly uint cchInfoTip;
            public readonly IntPtr pclsid;
            public readonly uint dwFlags;
            public string pszIconFile;
            public readonly uint cchIconFile;
            public int iIconIndex;
            public readonly string pszLogo;
            public readonly uint cchLogo;
            //} SHFOLDERCUSTOMSETTINGS; 
        }
	}
}
