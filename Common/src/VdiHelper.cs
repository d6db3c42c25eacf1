/*
 * Keeps a per-user id, stored as JSON in RfUserData/ClientVdiGuidConfig.cfg under the roaming or
 * the local application-data folder, chosen by the RoamingMetadataLocation setting. Reading
 * VdiGuid calls EnsureVdiGuidExists, which loads the file. If the file is missing, unreadable or
 * holds an empty id, it creates "Ixrevex-" plus a new GUID and writes it back. Load and save
 * errors are logged, not thrown, so while saving keeps failing each read produces a fresh id.
 */
using System;
using System.IO;
using System.Reflection;
using Foundation.Logging;
using Newtonsoft.Json;

namespace Common
{
    public class VdiHelper
    {
        private readonly ILog _log;
        private readonly ProgramConfiguration _programConfiguration;
        private string _vdiGuid;

        public VdiHelper(ProgramConfiguration programConfiguration, ILog log = null)
        {
            _programConfiguration = programConfiguration;
            _log = log;
        }

        /// <summary>
        /// Every read goes through EnsureVdiGuidExists and re-reads the file, so each access
        /// touches the disk.
        /// </summary>
        public string VdiGuid
        {
            get
            {
                EnsureVdiGuidExists();
                return _vdiGuid;
            }
        }

        public void EnsureVdiGuidExists()
        {
            var clientVdiUserId = LoadVdiGuid();

            if (clientVdiUserId == null || string.IsNullOrEmpty(clientVdiUserId.UserGuid))
            {
                // The id is "Ixrevex-" followed by the default hyphenated GUID form of 8-4-4-4-12
                // hex digits.
                var vdiGuid = "Ixrevex-" + Guid.NewGuid();
                clientVdiUserId = new ClientVdiUserId(vdiGuid);
                SaveVdiGuid(clientVdiUserId);
            }

            _vdiGuid = clientVdiUserId.UserGuid;
        }

        private ClientVdiUserId LoadVdiGuid()
        {
            ClientVdiUserId clientVdiUserId = null;

            try
            {
                var basePath = GetVdiEnvironmentPath();

                if (!string.IsNullOrEmpty(basePath))
                {
                    var vdiUserGuidPath = Path.Combine(basePath, "RfUserData", "ClientVdiGuidConfig.cfg");


                    if (File.Exists(vdiUserGuidPath))
                    {
                        var json = File.ReadAllText(vdiUserGuidPath);

                        // Malformed JSON throws here; the catch below logs it and leaves null, so
                        // the caller replaces a corrupt file with a new id.
                        clientVdiUserId = JsonConvert.DeserializeObject<ClientVdiUserId>(json);

                    }
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }
            return clientVdiUserId;

        }

        private void LogException(Exception e)
        {
            _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "SSV101 Can't load VdiGuid");

        }

        private void SaveVdiGuid(ClientVdiUserId clientVdiUserId)
        {
            var basePath = GetVdiEnvironmentPath();

            if (!string.IsNullOrEmpty(basePath))
            {
                // These paths must match the ones in LoadVdiGuid, or a saved id would never be
                // found again.
                var vdiDirectory = Path.Combine(basePath, "RfUserData");
                var vdiGuidPath = Path.Combine(vdiDirectory, "ClientVdiGuidConfig.cfg");
                var json = JsonConvert.SerializeObject(clientVdiUserId);

                try
                {
                    // CreateDirectory also creates any missing parent folders.
                    if (!Directory.Exists(vdiDirectory))
                        Directory.CreateDirectory(vdiDirectory);
                    
                    File.WriteAllText(vdiGuidPath, json);
                    
                }
                catch (Exception e)
                {
                    _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "SSV101 Save clientVdiUserId failed.");
                }
                
            }
        }

        /// <summary>
        /// The method returns an empty string, which makes load and save skip the file, only when
        /// the configuration throws InvalidOperationException. Other exceptions propagate: the
        /// catch in LoadVdiGuid takes them, but they escape SaveVdiGuid.
        /// </summary>
        private string GetVdiEnvironmentPath()
        {
            var basePath = "";
            try
            {
                if (_programConfiguration.VdiConfiguration.RoamingMetadataLocation)
                    basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                else
                    basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            }
            catch (InvalidOperationException e)
            {
                _log?.LogException(Assembly.GetExecutingAssembly().GetName().Version.ToString(), e, "SSV101 Get VDI environment path failed because client is not VDI.");
            }
            return basePath;

        }
    }
}
