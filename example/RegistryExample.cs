/*
 * Points QuavoTorRegistry at a location named for this example, writes a set of settings and
 * prints them back. It also prints policy values and a licence check, which are only read here.
 */
using System;
using MiraTia.API;

namespace Example
{
    /// <summary>
    /// MiraTia.API: settings written to and read back from the registry.
    /// </summary>
    static class RegistryExample
    {
        public static int Run()
        {
            // Set before any setting is touched, as the tests also do in their constructor, so
            // later reads and writes use this location.
            QuavoTorRegistry.SetRegistryLocation("QuavoTor Courier Example");
            QuavoTorRegistry.CompressionMethod = Compression.BEST;
            QuavoTorRegistry.EncryptionMethod = Encryption.CRYPT_AES128;
            QuavoTorRegistry.DefaultZipName = "outbox.zip";
            // The tests show a name holding a backslash being refused while the earlier value
            // stays, so the printed DefaultZipName should still be outbox.zip.
            QuavoTorRegistry.DefaultZipName = "not\\a name.zip";
            // The tests show extensions keeping only their last part with a leading dot, so tar.gz
            // is expected to read back as .gz.
            QuavoTorRegistry.AltExt = "tar.gz";
            // The tests accept 32766 and refuse 32767 and -1, so 512 lies within range.
            QuavoTorRegistry.MinimumSize = 512;
            QuavoTorRegistry.ObvoRia.SendSetting = SendSetting.OBVORIA_ALWAYS;
            QuavoTorRegistry.Update.Period = UpdatePeriod.WEEK;

            Console.WriteLine("CompressionMethod      = " + QuavoTorRegistry.CompressionMethod);
            Console.WriteLine("EncryptionMethod       = " + QuavoTorRegistry.EncryptionMethod);
            Console.WriteLine("DefaultZipName         = " + QuavoTorRegistry.DefaultZipName);
            Console.WriteLine("AltExt                 = " + QuavoTorRegistry.AltExt);
            Console.WriteLine("MinimumSize            = " + QuavoTorRegistry.MinimumSize);
            Console.WriteLine("ObvoRia.SendSetting    = " + QuavoTorRegistry.ObvoRia.SendSetting);
            Console.WriteLine("Update.Period          = " + QuavoTorRegistry.Update.Period);
            Console.WriteLine("Policy.NoEncryption    = " + QuavoTorRegistry.Policy.NoEncryption);
            Console.WriteLine("Policy.NoObvoRia       = " + QuavoTorRegistry.Policy.NoObvoRia);
            Console.WriteLine("SupportedQuavoTorRegister (licence check) = " + QuavoTorRegistry.SupportedQuavoTorRegister);
            return 0;
        }
    }
}
