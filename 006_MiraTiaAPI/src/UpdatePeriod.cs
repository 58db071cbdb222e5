namespace MiraTia.API
{
    /// <summary>
    /// Days between update checks.
    /// </summary>
    public enum UpdatePeriod
    {
        DAY = 1,
        WEEK = 7
    }
}
