/*
 * Adapts a RegistryKey to IRegistryKey, forwarding each call and wrapping any key it returns.
 */
namespace Foundation.OS.Implementation
{
    using Microsoft.Win32;

    internal class RegistryKeyWrapper : IRegistryKey
    {
        private readonly RegistryKey m_key;

        /// <summary>
        /// The constructor is private, so instances come only from Wrap, which never wraps null.
        /// </summary>
        private RegistryKeyWrapper(RegistryKey key)
        {
            m_key = key;
        }

        public IRegistryKey OpenSubKey(string path, bool writable)
        {
            RegistryKey subKey = m_key.OpenSubKey(path, writable);
            // OpenSubKey yields null for a missing subkey, and Wrap passes that null on to the
            // caller.
            return Wrap(subKey);
        }

        public void DeleteSubKeyTree(string path, bool throwOnMissingKey)
        {
            m_key.DeleteSubKeyTree(path, throwOnMissingKey);
        }

        public void DeleteSubKey(string path, bool throwOnMissingKey)
        {
            m_key.DeleteSubKey(path, throwOnMissingKey);
        }

        public IRegistryKey CreateSubKey(string path)
        {
            return Wrap(m_key.CreateSubKey(path));
        }

        public void SetValue(string name, string value)
        {
            m_key.SetValue(name, value);
        }

        public object GetValue(string name)
        {
            return m_key.GetValue(name);
        }

        public static IRegistryKey Wrap(RegistryKey key)
        {
            // Mapping null to null lets callers test the result rather than receive a wrapper
            // around nothing.
            return key == null ? null : new RegistryKeyWrapper(key);
        }

        public void Dispose()
        {
            // Disposing the wrapper closes the underlying key, so each wrapper owns its key.
            m_key.Dispose();
        }
    }
}
