using System;
using System.Globalization;
using Microsoft.Win32;

namespace Common.Tools
{
    public enum Hive
    {
        LocalMachine,
        CurrentUser
    }

    /// <summary>
    /// Reads and writes the values of one registry key through sessions.
    /// </summary>
    public class Regedit
    {
        private readonly Hive _hive;

        private readonly string _keyPath;

        public Regedit(Hive hive, string keyPath)
        {
            _hive = hive;
            _keyPath = keyPath.Trim('\\');
        }

        /// <summary>
        /// Opens the key for reading; a key that does not exist reads as having no values.
        /// </summary>
        public Session OpenReadonlySession()
        {
            return new Session(Root().OpenSubKey(_keyPath, false));
        }

        /// <summary>
        /// Opens the key for writing, creating it when it does not exist.
        /// </summary>
        public Session OpenSession()
        {
            return new Session(Root().CreateSubKey(_keyPath));
        }

        private RegistryKey Root()
        {
            return _hive == Hive.LocalMachine ? Registry.LocalMachine : Registry.CurrentUser;
        }

        /// <summary>
        /// An open key, or none when it does not exist; values are kept as invariant-culture strings.
        /// </summary>
        public class Session : IDisposable
        {
            private readonly RegistryKey _key;

            public Session(RegistryKey key)
            {
                _key = key;
            }

            public T GetValue<T>(string name, T defaultValue)
            {
                object value = _key == null ? null : _key.GetValue(name);
                if (value == null)
                    return defaultValue;
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }

            public void SetValue<T>(string name, T value)
            {
                _key.SetValue(name, Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            public void Dispose()
            {
                if (_key != null)
                    _key.Close();
            }
        }
    }
}
