/*
 * Reads, writes and deletes string values under HKEY_LOCAL_MACHINE. Each method logs any failure
 * and returns null or does nothing instead of throwing, and GetRegKey gives the default key path.
 * Writing under this hive usually needs administrator rights, so a failed write shows up only in
 * the log.
 */
using System;
using Microsoft.Win32;

namespace GarmeRo.Utils
{
    class RegistryUtil
    {
        #region GetRegKey
        public static string GetRegKey()
        {
            return @"SOFTWARE\Evsavo\EvsavoWindowsAgent";
        }
        #endregion

        #region ReadReg
        public static string ReadReg(string key, string name)
        {
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    // A missing key, a missing value and any exception all give null.
                    object value = regKey == null ? null : regKey.GetValue(name);
                    return value == null ? null : value.ToString();
                }
            }
            catch (Exception e)
            {
                Util.LogPrint("ReadReg::" + e.ToString());
                return null;
            }
        }
        #endregion

        #region WriteReg
        public static void WriteReg(string key, string name, string value)
        {
            try
            {
                // CreateSubKey opens the key if it exists and otherwise creates it along with any
                // missing parent keys.
                using (RegistryKey regKey = Registry.LocalMachine.CreateSubKey(key))
                {
                    regKey.SetValue(name, value);
                }
            }
            catch (Exception e)
            {
                Util.LogPrint("WriteReg::" + e.ToString());
            }
        }
        #endregion

        #region DeleteReg
        public static void DeleteReg(string key, string name)
        {
            try
            {
                // A null key falls back to GetRegKey. The true argument opens the key for writing,
                // and passing false to DeleteValue makes a missing value a no-op.
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key ?? GetRegKey(), true))
                {
                    if (regKey != null)
                    {
                        regKey.DeleteValue(name, false);
                    }
                }
            }
            catch (Exception e)
            {
                Util.LogPrint("DeleteReg::" + e.ToString());
            }
        }
        #endregion
    }
}
