#region Using
using System;
using Microsoft.Win32;
#endregion

namespace Welbeza
{
    /// <summary>Settings of the installation in the registry (HKEY_LOCAL_MACHINE).</summary>
    public class RegistrySettings
    {
        /// <summary>The value ValueName of HKEY_LOCAL_MACHINE\KeyName as text; null when the key or value is missing.</summary>
        public static string ReadValue(string KeyName, string ValueName)
        {
            using (RegistryKey objKey = Registry.LocalMachine.OpenSubKey(KeyName))
            {
                if (objKey == null)
                {
                    return null;
                }
                object objValue = objKey.GetValue(ValueName);
                return (objValue == null) ? null : objValue.ToString();
            }
        }
    }
}
