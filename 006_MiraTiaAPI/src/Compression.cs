namespace MiraTia.API
{
    /// <summary>
    /// Zip compression methods the Courier settings store ("-1" for BEST, "8" for DEFLATE).
    /// </summary>
    public enum Compression
    {
        BEST = -1,
        DEFLATE = 8
    }
}
