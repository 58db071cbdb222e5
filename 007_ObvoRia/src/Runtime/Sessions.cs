namespace ObvoRia
{
    using System;
    using System.Collections.Generic;
    using ObvoRia.Util;

    /// <summary>
    /// A command that runs inside a session: it gets the session cookie and reports when the
    /// service refused the session.
    /// </summary>
    internal interface ISessionBoundCommand
    {
        event EventHandler Done;
        bool WasErrorBadSession { get; }
        void Invoke(string sessionCookie);
        void RepresentOtherResponse(IWZCApiResult result);
    }

    /// <summary>
    /// One session per user name.
    /// </summary>
    internal class SessionContainer
    {
        private readonly Dictionary<string, SessionInfo> _sessions = new Dictionary<string, SessionInfo>();

        internal SessionInfo GetSessionInfo(string userName)
        {
            lock (_sessions)
            {
                SessionInfo si;
                if (!_sessions.TryGetValue(userName, out si))
                {
                    si = new SessionInfo(userName);
                    _sessions.Add(userName, si);
                }
                return si;
            }
        }
    }

    /// <summary>
    /// A user's session: the account hash from the permanent salt, a session id with the hash
    /// that logs it in, and the cookie of a live session.
    /// </summary>
    internal class SessionInfo
    {
        internal SessionInfo(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; private set; }
        public byte[] AccountHash { get; set; }
        public string Cookie { get; set; }
        public string SessionID { get; private set; }

        /// <summary>
        /// The login hash for SessionID, Base64 without padding.
        /// </summary>
        public string HashString { get; private set; }

        public bool HasSessionID
        {
            get { return !string.IsNullOrEmpty(SessionID); }
        }

        public void SetSessionID(string id, byte[] hash)
        {
            SessionID = id;
            HashString = hash != null ? MakeHash.MakeHashString(hash) : null;
        }

        /// <summary>
        /// Drops the live session; the account hash stays for the next login.
        /// </summary>
        public void Clear()
        {
            Cookie = null;
            SetSessionID(null, null);
        }

        /// <summary>
        /// Drops everything, keeping only the given account hash (none for null).
        /// </summary>
        public void Clear(byte[] accountHash)
        {
            Clear();
            AccountHash = accountHash;
        }
    }

    /// <summary>
    /// A session-bound command on its way through the login steps, with the handler that
    /// completes it.
    /// </summary>
    internal class SessionLoginState
    {
        private readonly EventHandler<EventArgs> _completed;

        internal SessionLoginState(IClientTask task, ISessionBoundCommand command, string userName, EventHandler<EventArgs> completed)
        {
            Task = task;
            InnerCommand = command;
            UserName = userName;
            _completed = completed;
        }

        public IClientTask Task { get; private set; }
        public ISessionBoundCommand InnerCommand { get; private set; }
        public string UserName { get; private set; }
        public bool HasDoneLogin { get; set; }

        public void OnCommandCompleted()
        {
            Events.Raise(InnerCommand, EventArgs.Empty, _completed);
        }

        /// <summary>
        /// Completes the command with the outcome of a login step in place of its own.
        /// </summary>
        public void OnCommandCompleted(IWZCApiResult result)
        {
            InnerCommand.RepresentOtherResponse(result);
            OnCommandCompleted();
        }
    }
}
