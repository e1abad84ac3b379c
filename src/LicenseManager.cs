/*
 * Holds the license state for the whole process. A single lazily created LicenseManager
 * fingerprints the machine and reads a JSON license file from a folder under local application
 * data. It accepts that file only when both its stored machine ID and its key match this computer.
 * Activate checks a typed key before writing the file, and Deactivate deletes the file. Every
 * change to IsLicensed, CurrentKey and ActivatedAt happens under one lock, and Activate and
 * Deactivate raise LicenseStateChanged.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace DomainRegister
{
    /// <summary>
    /// Represents a structured local offline license file.
    /// </summary>
    public class LicenseData
    {
        /// <summary>
        /// The machine ID this file was issued for; LoadAndValidate rejects the file when this is
        /// blank or, after removing dashes and spaces and ignoring case, differs from the current
        /// computer's ID.
        /// </summary>
        public string MachineId { get; set; } = string.Empty;
        public string LicenseKey { get; set; } = string.Empty;
        public DateTime ActivatedAt { get; set; }
        /// <summary>
        /// Written on activation but never read back by LoadAndValidate; the displayed status comes
        /// from LicenseManager.StatusText instead.
        /// </summary>
        public string Status { get; set; } = "Licensed Pro";
    }

    /// <summary>
    /// Central authority for license loading, validation, local storage, and tier unlocking.
    /// </summary>
    public class LicenseManager
    {
        // singleton thread-safe setup
        private static readonly Lazy<LicenseManager> _instance = new Lazy<LicenseManager>(() => new LicenseManager());
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the instance on first access, so
        /// the fingerprint and the file load in the constructor run once per process.
        /// </summary>
        public static LicenseManager Instance => _instance.Value;

        /// <summary>
        /// Serializes LoadAndValidate, Activate and Deactivate so IsLicensed, CurrentKey and
        /// ActivatedAt always change together.
        /// </summary>
        private readonly object _lock = new object();

        public string MachineId { get; }
        public bool IsLicensed { get; private set; }
        public string CurrentKey { get; private set; } = null;
        public DateTime? ActivatedAt { get; private set; } = null;

        public string StatusText => IsLicensed ? "Licensed Pro" : "Free Evaluation Mode";

        private readonly string _licenseDirectory;
        private readonly string _licenseFilePath;

        public event Action LicenseStateChanged;

        private LicenseManager()
        {
            // GetMachineId caches its result, so this ID stays the same for the life of the
            // process.
            MachineId = HardwareFingerprint.GetMachineId();

            // Local Storage path: %LOCALAPPDATA%\DomCatchGoDad\license.json
            string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            _licenseDirectory = Path.Combine(localAppData, "DomCatchGoDad");
            _licenseFilePath = Path.Combine(_licenseDirectory, "license.json");

            // Loading here means IsLicensed reflects the stored file as soon as Instance is first
            // read; this initial load raises no LicenseStateChanged.
            LoadAndValidate();
        }

        /// <summary>
        /// Loads local license file and automatically validates HWID match.
        /// </summary>
        public void LoadAndValidate()
        {
            lock (_lock)
            {
                // State is cleared first so that every early return below leaves the manager
                // unlicensed.
                IsLicensed = false;
                CurrentKey = null;
                ActivatedAt = null;

                try
                {
                    if (!File.Exists(_licenseFilePath))
                    {
                        return;
                    }

                    string json = File.ReadAllText(_licenseFilePath);
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        return;
                    }

                    LicenseData data = JsonConvert.DeserializeObject<LicenseData>(json);
                    if (data == null || string.IsNullOrWhiteSpace(data.MachineId) || string.IsNullOrWhiteSpace(data.LicenseKey))
                    {
                        return;
                    }

                    // Verify that license file MachineId matches this PC's computed ID
                    if (!string.Equals(HardwareFingerprint.Sanitize(data.MachineId), HardwareFingerprint.Sanitize(MachineId), StringComparison.OrdinalIgnoreCase))
                    {
                        // Reached when the stored ID belongs to another computer; comparing
                        // sanitized forms lets a stored "abcd-1234" match a computed "ABCD1234".
                        return;
                    }

                    // Validate key checksum
                    if (HardwareFingerprint.ValidateLicenseKey(MachineId, data.LicenseKey))
                    {
                        // The key is checked against this computer's ID rather than taken from the
                        // file as is; ValidateLicenseKey accepts either the SHA-256 form or the
                        // HMAC form.
                        IsLicensed = true;
                        CurrentKey = data.LicenseKey;
                        ActivatedAt = data.ActivatedAt;
                    }
                }
                catch
                {
                    // Deserialization failure or file corruption -> downgrade safely
                    IsLicensed = false;
                    CurrentKey = null;
                    ActivatedAt = null;
                }
            }
        }

        /// <summary>
        /// Activates local license using a user-entered key. Stores to disk if valid.
        /// </summary>
        public bool Activate(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            lock (_lock)
            {
                // Validation comes before any disk write, so a wrong key leaves both the file and
                // the in-memory state untouched.
                bool valid = HardwareFingerprint.ValidateLicenseKey(MachineId, key);
                if (!valid)
                {
                    return false;
                }

                try
                {
                    if (!Directory.Exists(_licenseDirectory))
                    {
                        Directory.CreateDirectory(_licenseDirectory);
                    }

                    // The key is stored normalized, so an entry of "abcd efgh-ijkl-mnop" is saved
                    // as "ABCD-EFGH-IJKL-MNOP". A key that passed validation equals a 16-character
                    // generated key once sanitized, so FormatKey always produces four groups here.
                    // ActivatedAt is recorded in UTC.
                    var data = new LicenseData
                    {
                        MachineId = MachineId,
                        LicenseKey = HardwareFingerprint.FormatKey(HardwareFingerprint.Sanitize(key)),
                        ActivatedAt = DateTime.UtcNow,
                        Status = "Licensed Pro"
                    };

                    string serialized = JsonConvert.SerializeObject(data, Formatting.Indented);
                    File.WriteAllText(_licenseFilePath, serialized);

                    // State changes only after the file write succeeds; if creating the folder or
                    // writing the file throws, the catch returns false and the previous state is
                    // kept.
                    IsLicensed = true;
                    CurrentKey = data.LicenseKey;
                    ActivatedAt = data.ActivatedAt;

                    // Handlers run synchronously on the calling thread while _lock is still held.
                    LicenseStateChanged?.Invoke();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Clears activation and deletes local license file. Safe reversion to Free Evaluation mode.
        /// </summary>
        public void Deactivate()
        {
            lock (_lock)
            {
                try
                {
                    if (File.Exists(_licenseFilePath))
                    {
                        File.Delete(_licenseFilePath);
                    }
                }
                catch
                {
                    // Ignore deletion errors
                }

                // The in-memory state is reset even when deletion failed, so a file left behind
                // would license the machine again on the next LoadAndValidate.
                IsLicensed = false;
                CurrentKey = null;
                ActivatedAt = null;

                LicenseStateChanged?.Invoke();
            }
        }
    }
}
