/*
 * Derives a per-machine identifier and stores small encrypted cache records. Fingerprint hashes
 * the user name, machine name and the first active network adapter's address into a hex string,
 * which LicenseCheck.CheckLicenseAsync sends to the server. LicenseCache writes and reads
 * CachedLicenseInfo as user-scope DPAPI-protected JSON in the licence folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

using System.Net.NetworkInformation;

namespace BELDAVIO
{
    public static class Fingerprint
    {
        /// <summary>
        /// The same user, machine and adapter always give the same value. A change to any of them,
        /// or a different adapter coming first and up, gives a new identifier.
        /// </summary>
        public static string GetMachineIdentifier()
        {
            // 1. Collect stable local identifiers
            string user = Environment.UserName;
            string machine = Environment.MachineName;

            // If you want MAC address:
            string mac = GetMacAddress();  // Optional, but helps detect hardware changes

            // 2. Combine them
            string combined = $"{user}:{machine}:{mac}";

            // 3. Hash them
            return Sha256Hash(combined);
        }

        private static string GetMacAddress()
        {
            // Takes the first adapter, in enumeration order, whose status is Up. When none is up,
            // a fixed fallback string is hashed in its place.
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up);

            return nic?.GetPhysicalAddress().ToString() ?? "00:00:00:00:00:00";
        }

        private static string Sha256Hash(string input)
        {
            using (var sha = SHA256.Create())
            {
                byte[] bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
                // Produces 64 uppercase hex characters, with the dashes that BitConverter inserts
                // removed.
                return BitConverter.ToString(bytes).Replace("-", "");
            }
        }
    }

    public class CachedLicenseInfo
    {
        public DateTime LastCheck { get; set; }
    }

    public static class LicenseCache
    {
        private static readonly string CacheDir =
        Path.Combine(
              Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
              "GalririoLicenseClient",
              "Licenses"
              );

        /// <summary>
        /// Normalizes any input string into a valid .cache filename.
        /// </summary>
        public static string NormalizeFileName(string fileName)
        {
            // Null or blank input becomes "cache", and any extension is dropped, so "abc.key"
            // gives "abc.cache" inside CacheDir. The result is a full path; Path.Combine in Save
            // and Load returns a rooted second argument unchanged, so it can be passed to them
            // directly.
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = "cache";

            // Remove any existing extension
            string nameOnly = Path.GetFileNameWithoutExtension(fileName);

            // Append .cache extension
            return Path.Combine(CacheDir, nameOnly + ".cache");
        }

        /// <summary>
        /// Saves the cached license info to a file in the cache directory.
        /// </summary>
        public static void Save(CachedLicenseInfo data, string fileName)
        {
            try
            {
                string json = JsonConvert.SerializeObject(data);
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                // CurrentUser scope means only the same Windows user can decrypt the file, unlike
                // licence files, which use LocalMachine. Any failure, including the write, is
                // swallowed, so callers get no signal.
                byte[] encrypted = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);

                Directory.CreateDirectory(CacheDir);
                string filePath = Path.Combine(CacheDir, fileName);
                File.WriteAllBytes(filePath, encrypted);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads cached license info from a file in the cache directory.
        /// </summary>
        public static CachedLicenseInfo Load(string fileName)
        {
            try
            {
                string filePath = Path.Combine(CacheDir, fileName);
                if (!File.Exists(filePath))
                    return null;

                byte[] encrypted = File.ReadAllBytes(filePath);
                byte[] decrypted = ProtectedData.Unprotect(encrypted, null, DataProtectionScope.CurrentUser);
                string json = Encoding.UTF8.GetString(decrypted);

                return JsonConvert.DeserializeObject<CachedLicenseInfo>(json);
            }
            catch
            {
                // A missing file, a decryption failure and unreadable JSON all return null, so
                // callers cannot tell them apart.
                return null;
            }
        }
    }
}
