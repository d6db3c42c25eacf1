/*
 * Returns the string SID of the current Windows identity through the two-call GetTokenInformation
 * pattern. A sizing call comes first, then a call that fills an unmanaged buffer of that size; the
 * TOKEN_USER in the buffer is read, and ConvertSidToStringSid turns its SID pointer into text. The
 * result is null when the second call fails and "NoId" when anything throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Common
{
    public class WindowsSessionHelper
    {
        public static string GetSessionToken()
        {
            try
            {
                string stringSid = null;
                var bufLength = 0;
                // This first call passes no buffer, only to learn the required size in bufLength;
                // its false result is expected and overwritten.
                var ret = GetTokenInformation(WindowsIdentity.GetCurrent().Token, TokenInformationClass.TokenUser,
                    IntPtr.Zero, bufLength, out bufLength);
                var ptr = Marshal.AllocHGlobal(bufLength);
                ret = GetTokenInformation(WindowsIdentity.GetCurrent().Token, TokenInformationClass.TokenUser, ptr,
                    bufLength, out bufLength);
                if (ret)
                {
                    // The Sid in TOKEN_USER points into the same buffer, so ptr must stay
                    // allocated until the SID is converted, which is why FreeHGlobal comes
                    // afterwards.
                    var tokenUser = (TOKEN_USER) Marshal.PtrToStructure(ptr, typeof(TOKEN_USER));
                    var pstr = IntPtr.Zero;
                    ConvertSidToStringSid(tokenUser.User.Sid, out pstr);
                    stringSid = Marshal.PtrToStringAuto(pstr);
                    // The system allocates the string from ConvertSidToStringSid, so it is freed
                    // with LocalFree once copied into a managed string.
                    LocalFree(pstr);
                }

                Marshal.FreeHGlobal(ptr);
                return stringSid;
            }
            catch (Exception)
            {
                return "NoId";
            }
        }

        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ConvertSidToStringSid(IntPtr pSID, out IntPtr ptrSid);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr TokenHandle,
            TokenInformationClass TokenInformationClass, IntPtr TokenInformation, int TokenInformationLength,
            out int ReturnLength);

        private enum TokenInformationClass
        {
            /// <summary>
            /// Numbering starts at 1 to match the Windows TOKEN_INFORMATION_CLASS values, and later
            /// members follow by increment. Only TokenUser is passed.
            /// </summary>
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId,
            TokenGroupsAndPrivileges,
            TokenSessionReference,
            TokenSandBoxInert,
            TokenAuditPolicy,
            TokenOrigin
        }

        public struct TOKEN_USER
        {
            public SID_AND_ATTRIBUTES User;
        }

        public struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public int Attributes;
        }
    }
}
