using System;
using Microsoft.Win32;

namespace MiraTia.API
{
    /// <summary>
    /// File name checks and what the installed archiver leaves in the registry. With no archiver
    /// installed the version reads 0 and no encryption method is allowed.
    /// </summary>
    public static class Misc
    {
        private const string QUAVOTOR_PATH = "Software\\Bluefield Labs\\QuavoTor";

        // Archiver versions the express edition works with, packed as by GetQuavoTorVersion.
        private const uint EXPRESS_MIN_VERSION = 12u << 24;
        private const uint EXPRESS_MAX_VERSION = (99u << 24) | 0xFFFFFF;

        // Windows rules, whatever the platform this runs on.
        private const string InvalidChars = "<>:\"|?*";

        /// <summary>
        /// 0 for a valid file specification; 1 empty, 2 a character Windows refuses, 3 a path
        /// where VFNF_NO_PATH asks for a bare name, 4 a name that is only dots or ends in a dot
        /// or space.
        /// </summary>
        public static int ValidateFilespec(string filespec, ValidateFileFlag flags)
        {
            if (string.IsNullOrEmpty(filespec) || filespec.Trim().Length == 0)
                return 1;

            // A drive ("c:") and folders ("a\\b", "a/b") make a path.
            int drive = filespec.Length > 1 && filespec[1] == ':' ? 2 : 0;
            int nameStart = Math.Max(drive, filespec.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            if (nameStart > 0 && (flags & ValidateFileFlag.VFNF_NO_PATH) != 0)
                return 3;

            string name = filespec.Substring(nameStart);
            foreach (char c in filespec.Substring(drive))
            {
                if (c < ' ' || InvalidChars.IndexOf(c) >= 0)
                    return 2;
            }
            if (name.Trim('.').Length == 0 || name.EndsWith(".") || name.EndsWith(" "))
                return 4;
            return 0;
        }

        /// <summary>
        /// The range of archiver versions that the express edition accepts.
        /// </summary>
        public static void GetWZVerRangeForExpress(out uint minVersion, out uint maxVersion)
        {
            minVersion = EXPRESS_MIN_VERSION;
            maxVersion = EXPRESS_MAX_VERSION;
        }

        /// <summary>
        /// The installed archiver's "Version" value ("major.minor.build"), packed as major in the
        /// high byte, minor in the next and build in the low 16 bits; 0 when it is not installed.
        /// </summary>
        public static uint GetQuavoTorVersion()
        {
            string version = ReadInstallValue("Version");
            if (version == null)
                return 0;

            string[] parts = version.Split('.');
            uint major, minor = 0, build = 0;
            if (!uint.TryParse(parts[0], out major)
                || (parts.Length > 1 && !uint.TryParse(parts[1], out minor))
                || (parts.Length > 2 && !uint.TryParse(parts[2], out build)))
                return 0;
            return (Math.Min(major, 0xFF) << 24) | (Math.Min(minor, 0xFF) << 16) | Math.Min(build, 0xFFFF);
        }

        /// <summary>
        /// Every method when the archiver is installed, none when it is not.
        /// </summary>
        public static Encryption AllowedEncryptMethods()
        {
            return GetQuavoTorVersion() == 0 ? Encryption.CRYPT_NONE
                : Encryption.CRYPT_CLASSIC | Encryption.CRYPT_AES128 | Encryption.CRYPT_AES256;
        }

        private static string ReadInstallValue(string name)
        {
            foreach (RegistryKey root in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                using (RegistryKey key = root.OpenSubKey(QUAVOTOR_PATH))
                {
                    string value = key != null ? key.GetValue(name) as string : null;
                    if (value != null)
                        return value;
                }
            }
            return null;
        }
    }
}
