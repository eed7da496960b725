/*
 * Reads, writes and checks Windows registry values under one of five root hives chosen by
 * RegistryRootKeyNameEnum. Each method maps the enum to a root key with the same switch, opens the
 * subkey read-only for reads or creates it writable for writes, acts on one value, and closes the
 * key in a finally block. Stored values are converted to the caller's type through FromType, which
 * uses Convert.ChangeType with the invariant culture and yields default or null instead of
 * throwing. CheckItem lists expected values: CheckRegistryValue only compares them, while
 * CheckAndSetRegistryValue also writes any value that is missing or differs.
 */
using Microsoft.Win32;
using System;
using System.Globalization;

namespace quaravel.IntegratedMarketing.Core.Util
{
    public static class ConfigRegistry
    {
        /// <summary>
        /// One expected registry value. The runtime type of Value decides what the stored data is
        /// converted to before comparing. Both check methods skip an item whose KeyName or
        /// ValueName is blank or whose Value is null.
        /// </summary>
        public class CheckItem
        {
            public RegistryRootKeyNameEnum RootKeyName;
            public string KeyName;
            public string ValueName;
            public object Value;
        }

        /// <summary>
        /// Selects the root hive: HKCC is Registry.CurrentConfig, HKCR is ClassesRoot, HKCU is
        /// CurrentUser, HKLM is LocalMachine and HKU is Users.
        /// </summary>
        public enum RegistryRootKeyNameEnum
        {
            HKCC,
            HKCR,
            HKCU,
            HKLM,
            HKU,
        }

        /// <summary>
        /// Returns true only when the subkey can be opened for reading. Any exception, such as
        /// denied access or an invalid path, gives false, and so does an enum value outside the
        /// five cases, because regKey stays null.
        /// </summary>
        public static bool ExtRegistryKey(RegistryRootKeyNameEnum RootKeyName, string KeyName)
        {
            try
            {
                RegistryKey regKey = null;
                switch (RootKeyName)
                {
                    case RegistryRootKeyNameEnum.HKCC:
                        regKey = Registry.CurrentConfig.OpenSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKCR:
                        regKey = Registry.ClassesRoot.OpenSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKCU:
                        regKey = Registry.CurrentUser.OpenSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKLM:
                        regKey = Registry.LocalMachine.OpenSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKU:
                        regKey = Registry.Users.OpenSubKey(KeyName);
                        break;
                }
                // The key is opened only to test that it exists, so it is released at once.
                if (regKey != null)
                {
                    regKey.Close();
                    regKey.Dispose();
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Opens the key read-only, reads the value and converts it to T. A missing key or any
        /// exception returns DefaultValue. A missing value also comes back as DefaultValue, because
        /// DefaultValue is passed to GetValue and then converted. A conversion that fails returns
        /// default(T), not DefaultValue: a stored "abc" read as int gives 0.
        /// </summary>
        public static T GetRegistryValue<T>(RegistryRootKeyNameEnum RootKeyName, string KeyName, string ValueName, T DefaultValue)
        {
            RegistryKey regKey = null;
            try
            {
                switch (RootKeyName)
                {
                    case RegistryRootKeyNameEnum.HKCC:
                        regKey = Registry.CurrentConfig.OpenSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKCR:
                        regKey = Registry.ClassesRoot.OpenSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKCU:
                        regKey = Registry.CurrentUser.OpenSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKLM:
                        regKey = Registry.LocalMachine.OpenSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKU:
                        regKey = Registry.Users.OpenSubKey(KeyName);
                        break;
                }
                if (regKey != null)
                {
                    // Conversion uses the invariant culture. A DWORD 5 read as string gives "5",
                    // and a stored string "12" read as int gives 12.
                    return ConfigRegistry.FromType<T,object>(regKey.GetValue(ValueName, DefaultValue));
                }
            }
            catch { }
            finally
            {
                // Runs on every path, including the early return above, so the handle is never
                // left open.
                if (regKey != null)
                {
                    regKey.Close();
                    regKey.Dispose();
                }
            }
            return DefaultValue;
        }

        /// <summary>
        /// CreateSubKey opens the path writable and creates any missing part of it. Returns true
        /// only when the write completes without an exception. A null Value makes SetValue throw;
        /// that is caught and returns false.
        /// </summary>
        public static bool SetRegistryValue(RegistryRootKeyNameEnum RootKeyName, string KeyName, string ValueName, object Value)
        {
            RegistryKey regKey = null;
            try
            {
                switch (RootKeyName)
                {
                    case RegistryRootKeyNameEnum.HKCC:
                        regKey = Registry.CurrentConfig.CreateSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKCR:
                        regKey = Registry.ClassesRoot.CreateSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKCU:
                        regKey = Registry.CurrentUser.CreateSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKLM:
                        regKey = Registry.LocalMachine.CreateSubKey(KeyName);
                        break;
                    case RegistryRootKeyNameEnum.HKU:
                        regKey = Registry.Users.CreateSubKey(KeyName);
                        break;
                    default:
                        return false;
                }
                if (regKey != null)
                {
                    // The registry value kind is inferred from Value's runtime type; for example,
                    // an int becomes a DWORD and a string becomes a string value.
                    regKey.SetValue(ValueName, Value);
                    return true;
                }
            }
            catch { }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                    regKey.Dispose();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when every usable item matches what is stored. A null or empty array counts
        /// as a match. Items with blank names, a null Value or an unknown root are skipped. The
        /// first missing key, missing value or mismatch returns false at once. Unlike the
        /// single-value methods, this method catches no exceptions, so a failure to open a key
        /// reaches the caller.
        /// </summary>
        public static bool CheckRegistryValue(CheckItem[] CheckItems)
        {
            if (CheckItems == null || CheckItems.Length < 1)
                return true;

            RegistryKey subkey;
            object objValue, oTrueValue;

            foreach (CheckItem item in CheckItems)
            {
                if (!string.IsNullOrWhiteSpace(item.KeyName)
                        && !string.IsNullOrWhiteSpace(item.ValueName)
                        && item.Value != null)
                {
                    subkey = null;
                    switch (item.RootKeyName)
                    {
                        case RegistryRootKeyNameEnum.HKCC:
                            subkey = Registry.CurrentConfig.OpenSubKey(item.KeyName);
                            break;
                        case RegistryRootKeyNameEnum.HKCR:
                            subkey = Registry.ClassesRoot.OpenSubKey(item.KeyName);
                            break;
                        case RegistryRootKeyNameEnum.HKCU:
                            subkey = Registry.CurrentUser.OpenSubKey(item.KeyName);
                            break;
                        case RegistryRootKeyNameEnum.HKLM:
                            subkey = Registry.LocalMachine.OpenSubKey(item.KeyName);
                            break;
                        case RegistryRootKeyNameEnum.HKU:
                            subkey = Registry.Users.OpenSubKey(item.KeyName);
                            break;
                        default:
                            continue;
                    }

                    // A key that does not exist fails the whole check without looking at the
                    // remaining items.
                    if (subkey == null)
                        return false;

                    if (subkey != null)
                    {
                        try
                        {
                            objValue = subkey.GetValue(item.ValueName, null);
                            oTrueValue = ConfigRegistry.FromType(item.Value.GetType(), objValue);
                            // The stored value is converted to the expected value's type before
                            // Equals is called. An expected int 1 matches a stored string "1". A
                            // stored "yes" converts to null and fails the check.
                            if (objValue == null || oTrueValue == null || !(oTrueValue).Equals(item.Value))
                            {
                                return false;
                            }
                        }
                        finally
                        {
                            subkey.Close();
                            subkey.Dispose();
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Ensures each usable item is stored with its expected value. Missing keys are created,
        /// and the value is written only when it is absent, cannot be converted, or differs. An
        /// exception while creating a key is caught and that item is skipped. An exception while
        /// reading or writing the value closes the key and then propagates, so later items are not
        /// processed.
        /// </summary>
        public static void CheckAndSetRegistryValue(CheckItem[] CheckItems)
        {
            if (CheckItems == null || CheckItems.Length < 1)
                return;

            RegistryKey subkey;
            object objValue, oTrueValue;

            foreach (CheckItem item in CheckItems)
            {
                if (!string.IsNullOrWhiteSpace(item.KeyName)
                        && !string.IsNullOrWhiteSpace(item.ValueName)
                        && item.Value != null)
                {
                    subkey = null;
                    try
                    {
                        switch (item.RootKeyName)
                        {
                            case RegistryRootKeyNameEnum.HKCC:
                                subkey = Registry.CurrentConfig.CreateSubKey(item.KeyName);
                                break;
                            case RegistryRootKeyNameEnum.HKCR:
                                subkey = Registry.ClassesRoot.CreateSubKey(item.KeyName);
                                break;
                            case RegistryRootKeyNameEnum.HKCU:
                                subkey = Registry.CurrentUser.CreateSubKey(item.KeyName);
                                break;
                            case RegistryRootKeyNameEnum.HKLM:
                                subkey = Registry.LocalMachine.CreateSubKey(item.KeyName);
                                break;
                            case RegistryRootKeyNameEnum.HKU:
                                subkey = Registry.Users.CreateSubKey(item.KeyName);
                                break;
                            default:
                                continue;
                        }
                    }
                    catch
                    {
                        // Treats a key that cannot be created like an unknown root: the item is
                        // skipped.
                        subkey = null;
                    }

                    if (subkey != null)
                    {
                        try
                        {
                            objValue = subkey.GetValue(item.ValueName, null);
                            oTrueValue = ConfigRegistry.FromType(item.Value.GetType(), objValue);

                            // String comparison is case-sensitive. An expected "on" against a
                            // stored "ON" counts as different, and "on" is written back.
                            if (objValue == null || oTrueValue == null || !(oTrueValue).Equals(item.Value))
                            {
                                subkey.SetValue(item.ValueName, item.Value);
                            }
                        }
                        finally
                        {
                            subkey.Close();
                            subkey.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        public static T FromType<T,TK>(TK text)
        {
            // Converts with the invariant culture, so "1.5" parses the same under any locale. Any
            // failure gives default(T); this covers an incompatible type, a bad format, or null
            // converted to a value type. For int the result is 0.
            try
            {
                return (T)Convert.ChangeType((object)text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// 类型转换
        /// </summary>
        public static object FromType(Type type,object obj)
        {
            // Returns null on failure. A failed conversion therefore looks the same as a null
            // input, and the check methods treat both as a mismatch.
            try
            {
                return Convert.ChangeType(obj, type, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }
    }
}
