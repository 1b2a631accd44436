/*
 * Defines the store that settings live in, as named numbers and string lists, and implements it in
 * the local machine registry. Each call opens the key, works on it and closes it, with nothing
 * cached between calls. Reads open the key read-only and return 0 or an empty list when the key or
 * value is absent. Writes create the key when it is missing. Every registry exception is wrapped
 * in ConfigurationSourceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Intel.DigitalFence
{
    /// <summary>
    /// Thrown when the configuration store cannot be read or written.
    /// </summary>
    public class ConfigurationSourceException : Exception
    {
        public ConfigurationSourceException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Where the settings live: numbers and lists of strings by name.
    /// </summary>
    public interface IConfigurationSource
    {
        int GetNumber(string name);
        void SetNumber(string name, int value);
        List<string> GetList(string name);
        void SetList(string name, IEnumerable<string> values);
        void ClearAll();
    }

    /// <summary>
    /// Settings in HKLM\SOFTWARE\company\product: DWORD values for numbers, multi-string values for lists.
    /// </summary>
    public class RegistryConfigurationSource : IConfigurationSource
    {
        private readonly string keyPath;

        public RegistryConfigurationSource(string company, string product)
        {
            // For example, company "Intel" and product "DigitalFence" give the key path
            // SOFTWARE\Intel\DigitalFence under HKEY_LOCAL_MACHINE.
            keyPath = @"SOFTWARE\" + company + @"\" + product;
        }

        public int GetNumber(string name)
        {
            return Access(() =>
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    // A missing key or value yields 0. A stored value that Convert.ToInt32 cannot
                    // turn into an int throws, and the exception is wrapped by Access.
                    return key == null ? 0 : Convert.ToInt32(key.GetValue(name, 0));
                }
            });
        }

        public void SetNumber(string name, int value)
        {
            // Numbers are stored as DWORD values; CreateSubKey in Write makes the key if it is
            // absent.
            Write(key => key.SetValue(name, value, RegistryValueKind.DWord));
        }

        public List<string> GetList(string name)
        {
            return Access(() =>
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    // A value that is not a multi-string fails the "as" cast, reads as null and is
                    // returned as an empty list.
                    string[] values = key == null ? null : key.GetValue(name) as string[];
                    return values == null ? new List<string>() : values.ToList();
                }
            });
        }

        public void SetList(string name, IEnumerable<string> values)
        {
            // The values are turned into an array first, and the whole list is stored as a single
            // multi-string value that replaces any previous one.
            Write(key => key.SetValue(name, values.ToArray(), RegistryValueKind.MultiString));
        }

        public void ClearAll()
        {
            Access(() =>
            {
                // Passing false means a missing key is not an error, so clearing twice succeeds.
                Registry.LocalMachine.DeleteSubKeyTree(keyPath, false);
                return true;
            });
        }

        /// <summary>
        /// Opens the key for writing and disposes it right after the single write.
        /// </summary>
        private void Write(Action<RegistryKey> write)
        {
            Access(() =>
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    write(key);
                }
                return true;
            });
        }

        /// <summary>
        /// Catches every exception, including access denial for a process without rights to HKLM,
        /// and wraps it with the key path in the message.
        /// </summary>
        private T Access<T>(Func<T> access)
        {
            try
            {
                return access();
            }
            catch (Exception e)
            {
                throw new ConfigurationSourceException("Cannot access HKLM\\" + keyPath, e);
            }
        }
    }
}
