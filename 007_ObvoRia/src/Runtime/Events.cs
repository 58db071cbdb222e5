namespace ObvoRia
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Raises an event if anyone listens.
    /// </summary>
    internal static class Events
    {
        public static void Raise<T>(object sender, T args, EventHandler<T> handler)
        {
            if (handler != null) handler(sender, args);
        }

        public static void Raise(object sender, ProgressChangedEventArgs args, ProgressChangedEventHandler handler)
        {
            if (handler != null) handler(sender, args);
        }

        public static void Raise(object sender, EventArgs args, EventHandler handler)
        {
            if (handler != null) handler(sender, args);
        }

        public static void Raise(string eventId, int percentage, ProgressDelegate handler)
        {
            if (handler != null) handler(eventId, percentage);
        }

        public static void Raise(string eventId, CompletionDelegate handler)
        {
            if (handler != null) handler(eventId);
        }
    }
}

namespace ObvoRia.Util
{
    using System;
    using ObvoRia.Comm;

    internal static class Events
    {
        public static void Raise(WebCallRunner sender, WebCallResult result, EventHandler<WebCallResult> handler)
        {
            if (handler != null) handler(sender, result);
        }

        public static void Raise(IWebCallStatus sender, long bytes, WebCallTransmit handler)
        {
            if (handler != null) handler(sender, bytes);
        }
    }
}
