/*
 * Tests QuavoTorRegistry and Misc against the registry, with each test under a fresh location key,
 * named with a new GUID, below a shared root. The constructor clears keys first and then sets the
 * location. Dispose removes that key along with the shared Common, QuavoTor and QuavoTor Courier
 * keys in both the current-user and machine hives. Settings are written through QuavoTorRegistry,
 * while policy, version and language values are planted in the machine hive directly through
 * SetMachineValue.
 */
using System;
using Microsoft.Win32;
using MiraTia.API;
using Xunit;

namespace MiraTia.API.Tests
{
    /// <summary>
    /// Runs against Mono's registry; the shared keys are removed before and after each test.
    /// </summary>
    public class QuavoTorRegistryTests : IDisposable
    {
        private const string Root = "Software\\Bluefield Labs";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own 32-hex-digit key
        /// name and none sees another's location values.
        /// </summary>
        private readonly string location = "CourierTest" + Guid.NewGuid().ToString("N");

        public QuavoTorRegistryTests()
        {
            // Cleanup runs first as well, because the shared Common and QuavoTor keys may hold
            // values left by an earlier run.
            Dispose();
            QuavoTorRegistry.SetRegistryLocation(location);
        }

        public void Dispose()
        {
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                foreach (string path in new[] { Root + "\\" + location, Root + "\\Common", Root + "\\QuavoTor", Root + "\\QuavoTor Courier" })
                    hive.DeleteSubKeyTree(path, false);
            }
        }

        /// <summary>
        /// Creates the key path if it is missing and stores the value as a string, numbers
        /// included.
        /// </summary>
        private static void SetMachineValue(string path, string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Root + "\\" + path))
                key.SetValue(name, value);
        }

        [Fact]
        public void CourierSettingsReadBackWhatWasWritten()
        {
            QuavoTorRegistry.CompressionMethod = Compression.BEST;
            QuavoTorRegistry.EncryptionMethod = Encryption.CRYPT_AES256;
            QuavoTorRegistry.DefaultCloudService = "obvoria";
            QuavoTorRegistry.DefaultZipName = "archive.zip";
            QuavoTorRegistry.SingleAttachFileName = false;
            QuavoTorRegistry.UseAltExt = true;
            // Given with spaces and no dot, it reads back as .7z: trimmed and given a leading dot.
            QuavoTorRegistry.AltExt = " 7z ";
            QuavoTorRegistry.MinimumSize = 250;
            QuavoTorRegistry.AutoEncrypt = true;
            QuavoTorRegistry.ShowALF = false;

            Assert.Equal(Compression.BEST, QuavoTorRegistry.CompressionMethod);
            Assert.Equal(Encryption.CRYPT_AES256, QuavoTorRegistry.EncryptionMethod);
            Assert.Equal("obvoria", QuavoTorRegistry.DefaultCloudService);
            Assert.Equal("archive.zip", QuavoTorRegistry.DefaultZipName);
            Assert.False(QuavoTorRegistry.SingleAttachFileName);
            Assert.True(QuavoTorRegistry.UseAltExt);
            Assert.Equal(".7z", QuavoTorRegistry.AltExt);
            Assert.Equal(250, QuavoTorRegistry.MinimumSize);
            Assert.True(QuavoTorRegistry.AutoEncrypt);
            Assert.False(QuavoTorRegistry.ShowALF);
        }

        [Fact]
        public void MissingValuesReadAsTheStatedDefaults()
        {
            // Nothing is stored under the fresh location, so every getter falls back to its
            // default; DefaultZipName and InstalledUILanguage come back null.
            Assert.Equal(Compression.DEFLATE, QuavoTorRegistry.CompressionMethod);
            Assert.Equal(Encryption.CRYPT_NONE, QuavoTorRegistry.EncryptionMethod);
            Assert.Null(QuavoTorRegistry.DefaultZipName);
            Assert.True(QuavoTorRegistry.SingleAttachFileName);
            Assert.True(QuavoTorRegistry.NameFromDate);
            Assert.False(QuavoTorRegistry.UseAltExt);
            Assert.Equal(0, QuavoTorRegistry.MinimumSize);
            Assert.True(QuavoTorRegistry.AutoZip);
            Assert.False(QuavoTorRegistry.AutoWatermark);
            Assert.True(QuavoTorRegistry.ShowALF);
            Assert.Equal(SendSetting.OBVORIA_LIMIT, QuavoTorRegistry.ObvoRia.SendSetting);
            // ObvoRia.MimimumSize defaults to 5, while the main MinimumSize defaults to 0.
            Assert.Equal(5, QuavoTorRegistry.ObvoRia.MimimumSize);
            Assert.True(QuavoTorRegistry.Update.AutoMode);
            Assert.Equal(UpdatePeriod.DAY, QuavoTorRegistry.Update.Period);
            Assert.Null(QuavoTorRegistry.Language.InstalledUILanguage);
        }

        [Fact]
        public void InvalidValuesAreRefusedAndTheOldValueStays()
        {
            // A path, a drive prefix, a question mark and an empty string are each refused,
            // leaving good.zip stored.
            QuavoTorRegistry.DefaultZipName = "good.zip";
            QuavoTorRegistry.DefaultZipName = "folder\\bad.zip";
            QuavoTorRegistry.DefaultZipName = "c:bad.zip";
            QuavoTorRegistry.DefaultZipName = "bad?.zip";
            QuavoTorRegistry.DefaultZipName = "";
            Assert.Equal("good.zip", QuavoTorRegistry.DefaultZipName);

            // 32766 is accepted, while 32767 and -1 are refused and leave it in place.
            QuavoTorRegistry.MinimumSize = 32766;
            QuavoTorRegistry.MinimumSize = 32767;
            QuavoTorRegistry.MinimumSize = -1;
            Assert.Equal(32766, QuavoTorRegistry.MinimumSize);

            // 0 is accepted here and -3 is refused.
            QuavoTorRegistry.ObvoRia.MimimumSize = 0;
            QuavoTorRegistry.ObvoRia.MimimumSize = -3;
            Assert.Equal(0, QuavoTorRegistry.ObvoRia.MimimumSize);
        }

        [Fact]
        public void ValidateFilespecRefusesWhatWindowsRefuses()
        {
            // 0 means accepted. The other cases give distinct codes: 3 for a slash under
            // VFNF_NO_PATH, 2 for a bar, 4 for a trailing dot, and nonzero for null. Inner dots,
            // as in notes.v2.zip, are accepted.
            Assert.Equal(0, Misc.ValidateFilespec("notes.v2.zip", ValidateFileFlag.VFNF_NO_PATH));
            // Without VFNF_NO_PATH, a full path with a drive and backslashes is accepted.
            Assert.Equal(0, Misc.ValidateFilespec("c:\\temp\\a.zip", 0));
            Assert.Equal(3, Misc.ValidateFilespec("temp/a.zip", ValidateFileFlag.VFNF_NO_PATH));
            Assert.Equal(2, Misc.ValidateFilespec("a|b.zip", 0));
            Assert.Equal(4, Misc.ValidateFilespec("name.", 0));
            Assert.NotEqual(0, Misc.ValidateFilespec(null, 0));
        }

        [Fact]
        public void StoredValuesOutsideTheRulesReadAsDefaults()
        {
            // Raw strings go straight into the location key without passing through the setters. A
            // path name reads as null, 40000 reads as 0 and encryption method 3 reads as
            // CRYPT_NONE. SendItem 0 turns AutoZip off, so AutoZip is read from the SendItem
            // value.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Root + "\\" + location))
            {
                key.SetValue("DefaultZipName", "dir\\x.zip");
                key.SetValue("MinimumSize", "40000");
                key.SetValue("EncryptionMethod", "3");
                key.SetValue("SendItem", "0");
            }
            Assert.Null(QuavoTorRegistry.DefaultZipName);
            Assert.Equal(0, QuavoTorRegistry.MinimumSize);
            Assert.Equal(Encryption.CRYPT_NONE, QuavoTorRegistry.EncryptionMethod);
            Assert.False(QuavoTorRegistry.AutoZip);
        }

        [Fact]
        public void PolicyValuesComeFromTheMachineHive()
        {
            // Policies sit under the location's Policies key in the machine hive. AlwaysEncrypt is
            // planted under QuavoTor\Policies instead and is still read, so that key is consulted
            // too.
            string policies = location + "\\Policies";
            SetMachineValue(policies, "AlwaysZipAttachments", "1");
            SetMachineValue(policies, "NoUpdateChecking", "0");
            // The entry " ObvoRia " carries spaces yet still turns NoObvoRia on, so list entries
            // are matched after trimming.
            SetMachineValue(policies, "DisableCloudServices", "dropbox, ObvoRia ");
            SetMachineValue("QuavoTor\\Policies", "AlwaysEncrypt", "1");

            Assert.True(QuavoTorRegistry.Policy.AlwaysZipAttachments);
            Assert.False(QuavoTorRegistry.Policy.NoUpdateChecking);
            Assert.True(QuavoTorRegistry.Policy.NoObvoRia);
            Assert.True(QuavoTorRegistry.Policy.AlwaysEncrypt);
        }

        [Fact]
        public void NoObvoRiaParsesTheDisabledServiceList()
        {
            string policies = location + "\\Policies";
            // With no list the flag is false, and a list without ObvoRia keeps it false. " all"
            // turns it on, and with an empty list a NoObvoRia value of 1 turns it on as well.
            Assert.False(QuavoTorRegistry.Policy.NoObvoRia);
            SetMachineValue(policies, "DisableCloudServices", "dropbox,box");
            Assert.False(QuavoTorRegistry.Policy.NoObvoRia);
            SetMachineValue(policies, "DisableCloudServices", " all");
            Assert.True(QuavoTorRegistry.Policy.NoObvoRia);
            SetMachineValue(policies, "DisableCloudServices", "");
            SetMachineValue(policies, "NoObvoRia", "1");
            Assert.True(QuavoTorRegistry.Policy.NoObvoRia);
        }

        [Fact]
        public void EncryptionIsOffWithoutAnInstalledArchiverOrByPolicy()
        {
            // Without a QuavoTor Version value the version is 0 and NoEncryption is true.
            Assert.Equal(0u, Misc.GetQuavoTorVersion());
            Assert.True(QuavoTorRegistry.Policy.NoEncryption);

            SetMachineValue("QuavoTor", "Version", "24.1.3");
            // 24.1.3 packs into one uint as (24 << 24) | (1 << 16) | 3 = 0x18010003 = 402718723,
            // with major in the top byte, minor in the next and build in the low 16 bits.
            Assert.Equal((24u << 24) | (1u << 16) | 3u, Misc.GetQuavoTorVersion());
            Assert.False(QuavoTorRegistry.Policy.NoEncryption);

            // Once a version exists, the NoEncryption policy under the location is what turns
            // encryption off.
            SetMachineValue(location + "\\Policies", "NoEncryption", "1");
            Assert.True(QuavoTorRegistry.Policy.NoEncryption);
        }

        [Fact]
        public void ObvoRiaUpdateDefaultExtAndLanguageSettings()
        {
            QuavoTorRegistry.ObvoRia.SendSetting = SendSetting.OBVORIA_ALWAYS;
            QuavoTorRegistry.ObvoRia.Certified = true;
            QuavoTorRegistry.Update.AutoMode = false;
            QuavoTorRegistry.Update.Period = UpdatePeriod.WEEK;
            // ".ZIP" is stored as "ZIP" under Common\DefaultExt in the current-user hive: the dot
            // is dropped and the case kept.
            QuavoTorRegistry.DefaultExt.ZipFiles = ".ZIP";
            // InstalledUILangID is read from the machine hive, and the test expects 1033 to give
            // the culture en-US.
            SetMachineValue(location + "\\Langs", "InstalledUILangID", "1033");

            Assert.Equal(SendSetting.OBVORIA_ALWAYS, QuavoTorRegistry.ObvoRia.SendSetting);
            Assert.True(QuavoTorRegistry.ObvoRia.Certified);
            Assert.False(QuavoTorRegistry.Update.AutoMode);
            Assert.Equal(UpdatePeriod.WEEK, QuavoTorRegistry.Update.Period);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Root + "\\Common\\DefaultExt"))
                Assert.Equal("ZIP", key.GetValue("ZipFiles"));
            Assert.Equal("en-US", QuavoTorRegistry.Language.InstalledUILanguage.Name);
        }

        [Fact]
        public void ExtensionsKeepTheLastPartAndRefuseZip()
        {
            // ReadExtension keeps the last dot-separated part with a leading dot. It gives null
            // for .Zipx, for blanks and for a slash; passing false lets zip through as .zip.
            // WriteExtension trims and drops the dot, and gives an empty string for ZIP and for
            // null.
            Assert.Equal(".gz", QuavoTorRegistry.ReadExtension("tar.gz"));
            Assert.Null(QuavoTorRegistry.ReadExtension(".Zipx"));
            Assert.Equal(".zip", QuavoTorRegistry.ReadExtension("zip", false));
            Assert.Null(QuavoTorRegistry.ReadExtension("  "));
            Assert.Null(QuavoTorRegistry.ReadExtension("a/b"));
            Assert.Equal("7z", QuavoTorRegistry.WriteExtension(" .7z "));
            Assert.Equal("", QuavoTorRegistry.WriteExtension("ZIP"));
            Assert.Equal("", QuavoTorRegistry.WriteExtension(null));

            // The zip refusal also applies through the AltExt property, which then reads null.
            QuavoTorRegistry.AltExt = "zip";
            Assert.Null(QuavoTorRegistry.AltExt);
        }

        [Fact]
        public void LicenceCheckAnswersFalseWithoutItsValue()
        {
            // A version value and empty WinIni keys exist in both hives, but with no value inside
            // them the licence check answers false.
            SetMachineValue("QuavoTor", "Version", "24.0");
            Registry.CurrentUser.CreateSubKey(Root + "\\QuavoTor\\WinIni").Dispose();
            Registry.LocalMachine.CreateSubKey(Root + "\\QuavoTor\\WinIni").Dispose();

            Assert.False(QuavoTorRegistry.SupportedQuavoTorRegister);
        }
    }
}
