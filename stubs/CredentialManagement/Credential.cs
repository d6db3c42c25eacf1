// Stand-in for the CredentialManagement package (the Windows Credential Manager), which no
// registry here serves. It keeps the credentials in a process-wide store keyed by Target.
using System.Collections.Generic;

namespace CredentialManagement
{
    public enum PersistanceType
    {
        Session = 1,
        LocalComputer = 2,
        Enterprise = 3
    }

    public class Credential
    {
        private static readonly Dictionary<string, Credential> Store = new Dictionary<string, Credential>();

        public Credential()
        {
        }

        public Credential(string username, string password, string target)
        {
            Username = username;
            Password = password;
            Target = target;
        }

        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public PersistanceType PersistanceType { get; set; }

        public bool Save()
        {
            lock (Store)
            {
                Store[Target] = new Credential(Username, Password, Target) { PersistanceType = PersistanceType };
            }
            return true;
        }

        /// <summary>
        /// Fills Username and Password from the stored credential; false when the target is not
        /// stored.
        /// </summary>
        public bool Load()
        {
            lock (Store)
            {
                if (!Store.TryGetValue(Target, out var stored))
                    return false;
                Username = stored.Username;
                Password = stored.Password;
                PersistanceType = stored.PersistanceType;
                return true;
            }
        }

        public bool Delete()
        {
            lock (Store)
            {
                return Store.Remove(Target);
            }
        }
    }
}
