using System;

namespace MiraTia.API
{
    /// <summary>
    /// Encryption methods; the values are the ones the settings store, and they combine as flags
    /// in Misc.AllowedEncryptMethods.
    /// </summary>
    [Flags]
    public enum Encryption
    {
        CRYPT_NONE = 0,
        CRYPT_CLASSIC = 1,
        CRYPT_AES128 = 2,
        CRYPT_AES256 = 4
    }
}
