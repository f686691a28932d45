/*
 * Reads locally stored licence records and asks a licence server whether a serial key is valid on
 * this machine. LoadStoredLicenses decrypts each "*.key" file in LicenseStorageDir with
 * machine-scope DPAPI and parses it into a LicenseData. It deletes files whose key fails the
 * format check. CheckLicenseAsync checks the format, then sends the key and the hash from
 * Fingerprint.GetMachineIdentifier to the server and reads the reply into a LicenseResponse. Both
 * share ValidateSerialKey and report errors in a message box instead of throwing.
 */
using System;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BELDAVIO
{
    internal static class LicenseCheck
    {
        /// <summary>
        /// This is the same folder as LicenseCache.CacheDir, so ".key" licence files and ".cache"
        /// files sit side by side and only the extension separates them.
        /// </summary>
        public static readonly string LicenseStorageDir =
         Path.Combine(
              Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
              "GalririoLicenseClient",
              "Licenses"
              );

        /// <summary>
        /// One client is shared by all checks. Relative queries such as "check/?..." resolve
        /// against the base address, which ends in a slash so its last path segment is kept.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { BaseAddress = new Uri("https://license-server.example/licenses/") };

        
        /// <summary>
        /// Returns each file that decrypted and parsed, in the order Directory.GetFiles gives. A
        /// missing folder or an empty one yields an empty list.
        /// </summary>
        public static List<LicenseData> LoadStoredLicenses()
        {
            var licenses = new List<LicenseData>();
            try
            {
                if (Directory.Exists(LicenseStorageDir))
                {
                    var files = Directory.GetFiles(LicenseStorageDir, "*.key");
                    if (files.Length > 0)
                    {
                        string foundl = "Found licenses:\n\n";
                        foreach (var file in files)
                        {
                            // A file that cannot be read, decrypted or parsed is skipped by the
                            // empty catch, so one bad file does not stop the others.
                            try
                            {
                                var encryptedBytes = File.ReadAllBytes(file);
                                var decryptedBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.LocalMachine);
                                var json = Encoding.UTF8.GetString(decryptedBytes);
                                var license = JsonConvert.DeserializeObject<LicenseData>(json);

                                // FilePath always comes from the real file and overwrites any
                                // value carried in the JSON.
                                license.FilePath = file;
                                licenses.Add(license);
                                // The record was added to the list above, so a key that fails the
                                // format check is still returned even though its file is removed
                                // from disk.
                                if (ValidateSerialKey(license.Key) == true)
                                {
                                    foundl += $"Product: {license.Product}\n";
                                    foundl += $"Key: {license.Key}\n";
                                    foundl += $"Expiry: {license.ExpiryDate}\n\n";
                                }
                                else
                                {
                                    File.Delete(file);
                                }
                            }
                            catch { }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to load licenses: {ex.Message}");
            }

            return licenses;
        }

        public static async Task<bool> CheckLicenseAsync(string key)
        {
            if (!ValidateSerialKey(key)) { MessageBox.Show($"Invalid serial key format: {key}"); return false; }
            // Get a unique machine identifier
            string fingerprint = Fingerprint.GetMachineIdentifier();

            // Build query: check activation and machine match
            string query = $"check/?serial_key={Uri.EscapeDataString(key)}&fingerprint={Uri.EscapeDataString(fingerprint)}";

            try
            {
                // This sets the process-wide TLS protocol before each request. The reply body is
                // parsed whatever the status, and a body that is not JSON throws into the catch
                // below.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                HttpResponseMessage response = await client.GetAsync(query).ConfigureAwait(false);
                string result = await response.Content.ReadAsStringAsync();
                LicenseResponse data = JsonConvert.DeserializeObject<LicenseResponse>(result);

                // An error status returns false even when valid is true. A missing or null "valid"
                // field also returns false.
                if (response.IsSuccessStatusCode && data?.valid == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error during license check: {ex.Message}");
                return false;
            }
        }
        private static bool ValidateSerialKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return false;
            // The key must be seven groups of four uppercase letters or digits joined by hyphens,
            // 34 characters in all, e.g. "AB12-CD34-EF56-GH78-IJ90-KL12-MN34". Lowercase letters
            // or a different group count fail.
            return Regex.IsMatch(key, @"^[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$");
        }
    }

    public class LicenseResponse
    {
        public bool? activated { get; set; }
        public bool? valid { get; set; }
        public bool? deactivated { get; set; }
        public string expiry_date { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public string product  { get; set; }
    }

    public class LicenseData
    {
        public string Key { get; set; }
        public string ExpiryDate { get; set; }
        public string Product { get; set; }
        public string FilePath { get; set; }
    }
}
