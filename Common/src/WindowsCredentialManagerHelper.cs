/*
 * Saves, loads and deletes a username and password in the Windows Credential Manager through the
 * CredentialManagement library, keyed by a target name that defaults to the same constant in all
 * three methods.
 */
using CredentialManagement;

namespace Common
{
    public class WindowsCredentialManagerHelper
    {
        private const string DefaultKey = "IxreVex";

        public void SaveCredentials(string userName, string password, string key = DefaultKey)
        {
            // The third constructor argument is the target name that GetCredentials and
            // DeleteCredentials look up. Enterprise persistence lets the credential roam with a
            // domain user's profile.
            var cred = new Credential(userName, password, key);

            //save it
            cred.PersistanceType = PersistanceType.Enterprise;
            cred.Save();

        }

        public CredentialsDto GetCredentials(string key = DefaultKey)
        {

            var cred = new Credential() { Target = key };

            // Load returns false when no credential exists for the target, and the method then
            // returns null.
            if (cred.Load())
            {
                return new CredentialsDto()
                {
                    UserName = cred.Username,
                    Password = cred.Password
                };
            }
            else
                return null;
        }

        public void DeleteCredentials(string key = DefaultKey)
        {
            var cred = new Credential() { Target = key };
            cred.Delete();

        }
    }
}
