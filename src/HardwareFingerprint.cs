using System;
using Microsoft.Win32;

namespace DomainRegister
{
    /// <summary>
    /// Machine IDs and license keys both come from a SHA-256 hex string cut to its first 16
    /// characters in four groups of four. Any change to the payload fields, their order, the
    /// separator, the encoding or the trimming gives a different ID, and so a different key, for
    /// the same machine.
    /// </summary>
    public static class HardwareFingerprint
    {
        public const string SecretSalt = "YOUR_SECRET_SALT";

        /// <summary>
        /// The ID is computed once per process. Later registry or name changes are not seen until
        /// restart.
        /// </summary>
        private static string _cachedMachineId = null;

        /// <summary>
        /// Gets the target computer's Machine ID, derived from a SHA256 hash of registry hardware values
        /// and the machine name, formatted as four dashed groups of four characters.
        /// </summary>
        public static string GetMachineId()
        {
            if (!string.IsNullOrEmpty(_cachedMachineId)) return _cachedMachineId;

            // Missing values fall back to fixed tokens, so the ID stays deterministic on machines
            // that lack one of these entries.
            string machineGuid = ReadRegistryValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Cryptography", "MachineGuid") ?? "UNKNOWN-GUID";
            string boardProduct = ReadRegistryValue(RegistryHive.LocalMachine, "HARDWARE\\DESCRIPTION\\System\\BIOS", "BaseBoardProduct") ?? "UNKNOWN-BOARD";
            string biosVendor = ReadRegistryValue(RegistryHive.LocalMachine, "HARDWARE\\DESCRIPTION\\System\\BIOS", "BIOSVendor") ?? "UNKNOWN-BIOS";
            string processorName = ReadRegistryValue(RegistryHive.LocalMachine, "HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0", "ProcessorNameString") ?? "UNKNOWN-CPU";
            string machineName = System.Environment.MachineName ?? "UNKNOWN-MACHINE";

            // Fields are trimmed and joined with '|' in this fixed order. Reordering them changes
            // the ID for the same hardware.
            string payload = $"{machineGuid.Trim()}|{boardProduct.Trim()}|{biosVendor.Trim()}|{processorName.Trim()}|{machineName.Trim()}";

            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(payload);
                byte[] hash = sha.ComputeHash(bytes);

                // BitConverter yields "3F-9A-..." for 32 bytes. Removing dashes leaves 64
                // uppercase hex characters, of which only the first 16 are used.
                string pool = BitConverter.ToString(hash).Replace("-", "").ToUpperInvariant();
                _cachedMachineId = $"{pool.Substring(0, 4)}-{pool.Substring(4, 4)}-{pool.Substring(8, 4)}-{pool.Substring(12, 4)}";
            }

            return _cachedMachineId;
        }

        /// <summary>
        /// Removes separators (dashes, spaces) and converts to uppercase alphanumeric.
        /// </summary>
        public static string Sanitize(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            // This drops every character outside ASCII letters and digits, so "ab12-cd34 ef56"
            // becomes "AB12CD34EF56".
            return System.Text.RegularExpressions.Regex.Replace(input, "[^a-zA-Z0-9]", "").ToUpperInvariant();
        }

        /// <summary>
        /// Groups sanitized alphanumeric text into chunks of 4 separated by dashes.
        /// </summary>
        public static string FormatKey(string sanitized)
        {
            // Input shorter than 16 characters is returned unchanged, and characters past the
            // sixteenth are dropped.
            if (string.IsNullOrEmpty(sanitized) || sanitized.Length < 16)
            {
                return sanitized;
            }

            return $"{sanitized.Substring(0, 4)}-{sanitized.Substring(4, 4)}-{sanitized.Substring(8, 4)}-{sanitized.Substring(12, 4)}";
        }

        /// <summary>
        /// Generates a deterministic license key for a given Machine ID and internal Secret Salt.
        /// Returns a 16-character dashed alphanumeric string.
        /// </summary>
        public static string GenerateLicenseKey(string machineId)
        {
            // Sanitizing first makes "ABCD-1234-..." and "abcd 1234..." produce the same key.
            string sanitized = Sanitize(machineId);
            // The salt is appended as a plain suffix. The HMAC variant uses it as the key instead,
            // so the two methods give different keys for the same ID.
            string payload = sanitized + SecretSalt;

            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(payload);
                byte[] hash = sha.ComputeHash(bytes);

                string pool = BitConverter.ToString(hash).Replace("-", "").ToUpperInvariant();
                return $"{pool.Substring(0, 4)}-{pool.Substring(4, 4)}-{pool.Substring(8, 4)}-{pool.Substring(12, 4)}";
            }
        }

        /// <summary>
        /// Generates a deterministic license key for a given Machine ID and internal Secret Salt
        /// using a cryptographic HMAC-SHA256 integrity bond.
        /// </summary>
        public static string GenerateHmacLicenseKey(string machineId)
        {
            string sanitized = Sanitize(machineId);

            using (var hmac = new System.Security.Cryptography.HMACSHA256(System.Text.Encoding.UTF8.GetBytes(SecretSalt)))
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(sanitized);
                byte[] hashBytes = hmac.ComputeHash(inputBytes);

                string pool = BitConverter.ToString(hashBytes).Replace("-", "").ToUpperInvariant();
                return $"{pool.Substring(0, 4)}-{pool.Substring(4, 4)}-{pool.Substring(8, 4)}-{pool.Substring(12, 4)}";
            }
        }

        /// <summary>
        /// Validates whether the entered key exactly matches the deterministic key 
        /// for the given Machine ID (accepts both standard SHA256 and HMAC-SHA256 keys).
        /// Ignores dashes and case-sensitivity in entered key.
        /// </summary>
        public static bool ValidateLicenseKey(string machineId, string enteredKey)
        {
            if (string.IsNullOrWhiteSpace(machineId) || string.IsNullOrWhiteSpace(enteredKey))
            {
                return false;
            }

            string sanitizedEntered = Sanitize(enteredKey);
            // Lengths from 15 to 64 pass this gate. The length checks below then require an exact
            // match with the 16-character expected keys.
            if (sanitizedEntered.Length < 15 || sanitizedEntered.Length > 64)
            {
                return false;
            }

            // Expected keys are sanitized to 16 characters, so dashes and case in the entered key
            // do not matter.
            string standardKey = Sanitize(GenerateLicenseKey(machineId));
            string hmacKey = Sanitize(GenerateHmacLicenseKey(machineId));

            byte[] enteredBytes = System.Text.Encoding.UTF8.GetBytes(sanitizedEntered);
            byte[] standardBytes = System.Text.Encoding.UTF8.GetBytes(standardKey);
            byte[] hmacBytes = System.Text.Encoding.UTF8.GetBytes(hmacKey);

            // Timing-safe match against standard SHA256 key
            if (enteredBytes.Length == standardBytes.Length)
            {
                if (System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(enteredBytes, standardBytes))
                {
                    return true;
                }
            }

            // Timing-safe match against HMAC key as backup compatibility
            if (enteredBytes.Length == hmacBytes.Length)
            {
                if (System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(enteredBytes, hmacBytes))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads a registry value from the 64-bit view, falling back to the 32-bit view. Returns null when absent.
        /// </summary>
        private static string ReadRegistryValue(RegistryHive hive, string subKeyPath, string valueName)
        {
            // Any registry error is swallowed and treated as an absent value, so fingerprinting
            // never throws from here.
            try
            {
                // The 64-bit view is tried first so a 32-bit process still reads the native hive.
                // The 32-bit view is only the fallback.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey(subKeyPath))
                    {
                        // A missing subkey leaves subKey null, and the conditional access turns
                        // that into a null value.
                        object value = subKey?.GetValue(valueName);
                        if (value != null)
                        {
                            return value.ToString();
                        }
                    }
                }

                using (RegistryKey baseKey32 = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                {
                    using (RegistryKey subKey32 = baseKey32.OpenSubKey(subKeyPath))
                    {
                        object value32 = subKey32?.GetValue(valueName);
                        if (value32 != null)
                        {
                            return value32.ToString();
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }
    }
}
