namespace MiraTia.API
{
    /// <summary>
    /// When attachments go through ObvoRia: never, always, or above the minimum size.
    /// </summary>
    public enum SendSetting
    {
        OBVORIA_NEVER = 0,
        OBVORIA_ALWAYS = 1,
        OBVORIA_LIMIT = 2
    }
}
