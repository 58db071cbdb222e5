/*
 * Reads and writes the application's settings as string values in the Windows registry, converting
 * them to and from booleans, enums, integers, file extensions and a culture. Per-user settings
 * live under HKEY_CURRENT_USER and administrator policies under HKEY_LOCAL_MACHINE. Every property
 * goes through GetRegistryValue, which yields null for a missing key or a non-string value, and
 * SetRegistryValue, which creates the key if needed. Each getter has its own default for that null
 * case. SetRegistryLocation fills the shared static paths and must run before any member that uses
 * COURIER_PATH, LANGUAGE_PATH or COURIER_POLICY_PATH.
 */
using System;
using Microsoft.Win32;

using System.IO;
using System.Globalization;

namespace MiraTia.API
{
    public static class QuavoTorRegistry
    {
        private const string PRE_ROOT_PATH = "Software\\Bluefield Labs\\";
        private const string QUAVOTOR_DIRECTORIES_PATH = "Software\\Bluefield Labs\\QuavoTor\\directories";
        private const string QUAVOTOR_LICENSE_INFOMATION_PATH = "Software\\Bluefield Labs\\QuavoTor\\WinIni";

        /// <summary>
        /// Null until SetRegistryLocation runs; the root properties, several Policy members and
        /// Language all build their key from these three fields.
        /// </summary>
        private static string COURIER_PATH;
        private static string LANGUAGE_PATH;
        private static string COURIER_POLICY_PATH;

        #region ROOT

        /// <summary>
        /// registryLoc is appended under PRE_ROOT_PATH, so "X" gives the key Software\Bluefield
        /// Labs\X, with Langs and Policies as its subkeys. Calling it again switches every later
        /// read and write to the new location.
        /// </summary>
        public static void SetRegistryLocation(string registryLoc)
        {
            COURIER_PATH = PRE_ROOT_PATH + registryLoc;
            LANGUAGE_PATH = PRE_ROOT_PATH + registryLoc + "\\Langs";
            COURIER_POLICY_PATH = PRE_ROOT_PATH + registryLoc + "\\Policies";
        }

        public static Compression CompressionMethod
        {
            // Only "-1" maps to BEST; a missing value or any other text, including "8", reads as
            // DEFLATE.
            get { return StringToCompressionMethod(GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "CompressionMethod")); }
            set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "CompressionMethod", CompressionMethodToString(value)); }
        }

        public static Encryption EncryptionMethod
        {
            // Unrecognised or missing values read as CRYPT_NONE, and the setter writes "0" for
            // anything not in the three known methods, so the two mappings round-trip.
            get { return StringToEncryptionMethod(GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "EncryptionMethod")); }
            set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "EncryptionMethod", EncryptionMethodToString(value)); }
        }

        public static string DefaultCloudService
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "DefaultCloudService"); }
            set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "DefaultCloudService", value); }
        }

        public static string DefaultZipName
        {
            get 
            { 
                // A stored name that Misc.ValidateFilespec rejects (non-zero result) is reported
                // as null rather than returned.
                string name = GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "DefaultZipName"); 
                return Misc.ValidateFilespec(name, ValidateFileFlag.VFNF_NO_PATH) == 0? name : null; 
            }
            set
            {
                // An invalid name is dropped silently, leaving the previous value in place.
                if (Misc.ValidateFilespec(value, ValidateFileFlag.VFNF_NO_PATH) == 0)
                {
                    SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "DefaultZipName", value);
                }
            }
        }

        public static bool SingleAttachFileName
        {
            // Compared with != "0", so a missing value reads as true; only an explicit "0" turns
            // it off.
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "SingleAttachFileName") != "0"; }
            set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "SingleAttachFileName", value? "1" : "0"); }
        }

        public static bool NameFromDate
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "NameFromDate") != "0"; }
            set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "NameFromDate", value? "1" : "0"); }
        }

        public static bool UseAltExt
        {
            // Compared with == "1", so a missing value reads as false, unlike the two properties
            // above.
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "UseAltExt") == "1"; }
            set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "UseAltExt", value ? "1" : "0"); }
        }

        public static string AltExt
        {
            // The stored text has no leading dot; ReadExtension adds one and returns null for
            // empty, invalid or zip extensions.
            get { return ReadExtension(GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AltExt")); }
            set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AltExt", WriteExtension(value)); }
        }

        public static string ExcludedExt
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "ExcludedExt"); }
            set { SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "ExcludedExt", value); }
        }

        public static int MinimumSize
        {
            get 
            {
                try
                {
                    // int.Parse throws on a missing (null) or non-numeric value; the catch turns
                    // that into the default of 0.
                    int size = int.Parse(GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "MinimumSize"));
                    if (size >= 0 && size <= 32766)
                    {
                        return size;
                    }                    
                }
                catch { /* ignore */ }

                return 0;
            }
            set
            {
                // Values outside 0 to 32766 are ignored without any error, so the stored value
                // always stays in the range the getter accepts.
                if (value >= 0 && value <= 32766)
                {
                    SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "MinimumSize", value.ToString());
                }
            }
        }

        public static bool AutoZip
        {
            get
            { 
                // Read-only, and backed by the value name SendItem rather than AutoZip; missing
                // reads as true.
                return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "SendItem") != "0";
            }
        }

        public static bool AutoEncrypt
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoEncrypt") == "1"; }
            set
            {
                SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoEncrypt", value? "1" : "0");
            }
        }

        public static bool AutoResizeImage
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoResizeImages") == "1"; }
            set
            {
                SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoResizeImages", value ? "1" : "0");
            }
        }

        public static bool AutoWatermark
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoWatermark") == "1"; }
            set
            {
                SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoWatermark", value ? "1" : "0");
            }
        }

        public static bool AutoConvertToPDF
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoConvertPDF") == "1"; }
            set
            {
                SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "AutoConvertPDF", value ? "1" : "0");
            }
        }

        public static string ZipTemp
        {
            // Uses a fixed directories key, so it does not depend on SetRegistryLocation.
            get { return GetRegistryValue(Registry.CurrentUser, QUAVOTOR_DIRECTORIES_PATH, "ZipTemp"); }
        }

        public static bool IncludeIRMCheck
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "IncludeIRMCheck") == "1"; }
        }

        public static bool ShowALF
        {
            get { return GetRegistryValue(Registry.CurrentUser, COURIER_PATH, "ShowOversizedAttachmentDialog") != "0";  }
            set
            {
                SetRegistryValue(Registry.CurrentUser, COURIER_PATH, "ShowOversizedAttachmentDialog", value? "1" : "0");
            }
        }

        public static bool SupportedQuavoTorRegister
        {
            // The per-user key is checked first; the machine key is only consulted when that check
            // fails.
            get { return CheckQuavoTorRegister(Registry.CurrentUser) || CheckQuavoTorRegister(Registry.LocalMachine); }
        }

        /// <summary>
        /// Returns true only if the WinIni key exists, the current version lies within the range
        /// from Misc, and the UZQF string passes the check below. Opening the key read-only is
        /// enough, and the using block closes it on every return path.
        /// </summary>
        private static bool CheckQuavoTorRegister(RegistryKey root)
        {
            using (RegistryKey winIni = root.OpenSubKey(QUAVOTOR_LICENSE_INFOMATION_PATH))
            {
                if (winIni == null)
                    return false;

                uint versioni, versionn;
                Misc.GetWZVerRangeForExpress(out versioni, out versionn);
                uint version = Misc.GetQuavoTorVersion();
                if (version < versioni || version > versionn)
                    return false;

                // UZQF must be a REG_SZ of exactly four characters; a DWORD or missing value gives
                // null and fails.
                string uzqfValue = winIni.GetValue("UZQF") as string;
                if (uzqfValue == null || uzqfValue.Length != 4)
                    return false;

                int fingerPrint;
                // The first character is skipped and the remaining three are parsed as a number,
                // so the usable range is roughly -99 to 999.
                if (!int.TryParse(uzqfValue.Substring(1), out fingerPrint))
                    return false;

                // The low byte of that number is taken as a character and compared
                // case-insensitively. For example "X083" parses 83, 83 & 0xFF is 83, which is 'S',
                // giving true; "X112" gives 'p', upper-cased to 'P', also true.
                char license = Char.ToUpper((char)(fingerPrint & 0xFF));
                return license == 'S' || license == 'P';
            }
        }

        private static Compression StringToCompressionMethod(string method)
        {
            return method == "-1" ? Compression.BEST : Compression.DEFLATE;
        }

        private static string CompressionMethodToString(Compression method)
        {
            return method == Compression.BEST ? "-1" : "8";
        }

        private static Encryption StringToEncryptionMethod(string method)
        {
            return method == "1" ? Encryption.CRYPT_CLASSIC : 
                method == "2" ? Encryption.CRYPT_AES128 :
                method == "4" ? Encryption.CRYPT_AES256 : Encryption.CRYPT_NONE;
        }

        private static string EncryptionMethodToString(Encryption method)
        {
            return method == Encryption.CRYPT_CLASSIC ? "1" :
                method == Encryption.CRYPT_AES128 ? "2" :
                method == Encryption.CRYPT_AES256 ? "4" : "0";
        }

        private static SendSetting StringToSendSetting(string setting)
        {
            // A missing value falls through to OBVORIA_LIMIT, as does any text other than "0" or
            // "1".
            return setting == "0" ? SendSetting.OBVORIA_NEVER :
                setting == "1" ? SendSetting.OBVORIA_ALWAYS : SendSetting.OBVORIA_LIMIT;
        }

        private static string SendSettingToString(SendSetting setting)
        {
            return setting == SendSetting.OBVORIA_NEVER ? "0" :
                setting == SendSetting.OBVORIA_ALWAYS ? "1" : "2";
        }


        private static string GetRegistryValue(RegistryKey root, string path, string name)
        {
            using (RegistryKey key = root.OpenSubKey(path)) 
            {
                // The as cast yields null for non-string registry types such as DWORD, so callers
                // see those the same as a missing value.
                return key != null? key.GetValue(name) as string : null;
            }
        }

        private static void SetRegistryValue(RegistryKey root, string path, string name, string value)
        {
            // CreateSubKey creates any missing parent keys and opens the key writable; the value
            // is always stored as a string.
            using (RegistryKey key = root.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }
        
        /// <summary>
        /// Normalises a bare extension into ".ext" form. The text is trimmed, a dot is prefixed,
        /// and Path.GetExtension keeps only the last segment: " pdf " becomes ".pdf", "tar.gz"
        /// becomes ".gz", and an empty string becomes "." which yields "" and therefore null. The
        /// original letter case is kept in the result.
        /// </summary>
        public static string ReadExtension(string ext, bool filterZip = true)
        {
            // The invalid-character check runs before trimming, on the raw stored text.
            if (ext == null || ext.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return null;
            }

            ext = Path.GetExtension('.' + ext.Trim());

            // length of our extension can't be 0
            if (ext.Length == 0)
            {
                return null;
            }

            string lowerExt = ext.ToLower();
            // Passing false lets ".zip" and ".zipx" through; DefaultExt.ZipFiles relies on that.
            if (filterZip)
            {
                // we won't return .zip or .zipx
                if (lowerExt == ".zip" || lowerExt == ".zipx")
                {
                    return null;
                }
            }

            return ext;
        }

        /// <summary>
        /// Mirrors ReadExtension for storage: the same normalisation, but failures give an empty
        /// string and success drops the leading dot, so " .PDF" is stored as "PDF".
        /// </summary>
        public static string WriteExtension(string ext, bool filterZip = true)
        {
            if (ext == null || ext.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return String.Empty;
            }

            ext = Path.GetExtension('.' + ext.Trim());

            // length of our extension can't be 0
            if (ext.Length == 0)
            {
                return String.Empty;
            }

            string lowerExt = ext.ToLower();
            if (filterZip)
            {
                // we won't return .zip or .zipx
                if (lowerExt == ".zip" || lowerExt == ".zipx")
                {
                    return String.Empty;
                }
            }

            // ext always starts with '.' here, so Substring(1) removes exactly the dot.
            return ext.Substring(1);
        }

        #endregion

        #region Policy

        /// <summary>
        /// Policy values are read only from HKEY_LOCAL_MACHINE and have no setters; a missing value
        /// means the policy is off.
        /// </summary>
        public static class Policy
        {
            private const string QUAVOTOR_POLICY_PATH = "Software\\Bluefield Labs\\QuavoTor\\Policies";

            public static bool AlwaysZipAttachments
            {
                get { return GetRegistryValue(Registry.LocalMachine, COURIER_POLICY_PATH, "AlwaysZipAttachments") == "1"; }
            }

            public static bool AlwaysEncrypt
            {
                // Reads the fixed QuavoTor policy key, unlike its siblings, which read the
                // location chosen by SetRegistryLocation.
                get { return GetRegistryValue(Registry.LocalMachine, QUAVOTOR_POLICY_PATH, "AlwaysEncrypt") == "1"; }
            }

            public static bool NoEncryption
            {
                get 
                { 
                    // Encryption also counts as disabled when Misc reports that no encryption
                    // method is allowed, even if the policy value is absent.
                    return GetRegistryValue(Registry.LocalMachine, COURIER_POLICY_PATH, "NoEncryption") == "1" 
                        || Misc.AllowedEncryptMethods() == Encryption.CRYPT_NONE; 
                }
            }

            public static bool NoUpdateChecking
            {
                get { return GetRegistryValue(Registry.LocalMachine, COURIER_POLICY_PATH, "NoUpdateChecking") == "1"; }
            }

            public static bool NoObvoRia
            {
                get 
                {
                    // An explicit "1" wins before the cloud service list is examined.
                    if (GetRegistryValue(Registry.LocalMachine, COURIER_POLICY_PATH, "NoObvoRia") == "1")
                    {
                        return true;
                    }
                    // The list is comma-separated, and entries are trimmed and compared
                    // case-insensitively. Either "ALL" or "OBVORIA" disables this feature.
                    string[] cloudServices = DisableCloudServices;
                    if (cloudServices != null)
                    {
                        foreach (string s in cloudServices)
                        {
                            // For example " obVoria" trims and upper-cases to "OBVORIA" and
                            // matches; an empty entry from a trailing comma matches nothing.
                            string upper = s.Trim().ToUpper();
                            if (upper == "ALL" || upper == "OBVORIA")
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }

            private static String[] DisableCloudServices
            {
                get
                {
                    string s = GetRegistryValue(Registry.LocalMachine, COURIER_POLICY_PATH, "DisableCloudServices");
                    // No trimming or empty-entry removal happens here; NoObvoRia trims each entry
                    // itself.
                    return s != null ? s.Split(',') : null;
                }
            }
        }

        #endregion

        #region ObvoRia

        /// <summary>
        /// Stored under a Common key shared outside the configurable location, so these values do
        /// not depend on SetRegistryLocation.
        /// </summary>
        public static class ObvoRia
        {
            private const string COMMON_OBVORIA_PATH = "Software\\Bluefield Labs\\Common\\ObvoRia";

            public static SendSetting SendSetting
            {
                get { return StringToSendSetting(GetRegistryValue(Registry.CurrentUser, COMMON_OBVORIA_PATH, "SendSetting")); }
                set { SetRegistryValue(Registry.CurrentUser, COMMON_OBVORIA_PATH, "SendSetting", SendSettingToString(value)); }
            }

            public static int MimimumSize
            {
                get
                {
                    try
                    {
                        int size = int.Parse(GetRegistryValue(Registry.CurrentUser, COMMON_OBVORIA_PATH, "MinimumSize"));
                        // Negative stored numbers fall back to 5, the same default used when the
                        // value is missing or unparsable.
                        return size >= 0 ? size : 5;
                    }
                    catch (Exception)
                    {
                        return 5;
                    }
                }
                set
                {
                    // Negative values are ignored, so the getter never sees one written through
                    // this setter.
                    if (value >= 0)
                        SetRegistryValue(Registry.CurrentUser, COMMON_OBVORIA_PATH, "MinimumSize", value.ToString());
                }
            }

            public static bool Certified
            {
                get { return GetRegistryValue(Registry.CurrentUser, COMMON_OBVORIA_PATH, "Certified") == "1"; }
                set { SetRegistryValue(Registry.CurrentUser, COMMON_OBVORIA_PATH, "Certified", value ? "1" : "0"); }
            }
        }

        #endregion

        #region Update

        public static class Update
        {
            private const string COURIER_UPDATE_PATH = "Software\\Bluefield Labs\\QuavoTor Courier\\UpdateCheck";
            
            public static bool AutoMode
            {
                // Missing reads as true; only "0" switches automatic checking off.
                get { return GetRegistryValue(Registry.CurrentUser, COURIER_UPDATE_PATH, "AutoMode") != "0"; }
                set { SetRegistryValue(Registry.CurrentUser, COURIER_UPDATE_PATH, "AutoMode", value ? "1" : "0"); }
            }

            public static UpdatePeriod Period
            {
                // Only "7" means weekly; anything else, including a missing value, reads as daily,
                // and the setter writes "1" for DAY.
                get { return GetRegistryValue(Registry.CurrentUser, COURIER_UPDATE_PATH, "Period") == "7" ? UpdatePeriod.WEEK : UpdatePeriod.DAY; }
                set { SetRegistryValue(Registry.CurrentUser, COURIER_UPDATE_PATH, "Period", value == UpdatePeriod.WEEK ? "7" : "1"); }
            }
        }

        #endregion

        #region DefaultExt

        public static class DefaultExt
        {
            private const string COMMON_DEFAULTEXT_PATH = "Software\\Bluefield Labs\\Common\\DefaultExt";

            public static string ZipFiles
            {
                // Write-only. filterZip is false here, so "zip" or ".zip" is stored as "zip"
                // instead of being rejected; invalid input stores an empty string.
                set { SetRegistryValue(Registry.CurrentUser, COMMON_DEFAULTEXT_PATH, "ZipFiles", WriteExtension(value, false)); }
            }
        }

        #endregion

        #region Lang

        public static class Language
        {
            public static CultureInfo InstalledUILanguage
            {
                get
                {
                    try
                    {
                        // InstalledUILangID is parsed as a numeric culture identifier. A missing
                        // key or value, non-numeric text, an unknown identifier, or an unset
                        // LANGUAGE_PATH all throw inside the try and are reported as null.
                        return CultureInfo.GetCultureInfo(int.Parse(GetRegistryValue(Registry.LocalMachine, LANGUAGE_PATH, "InstalledUILangID")));
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
        }

        #endregion
    }
}
