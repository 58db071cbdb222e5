/*
 * Runs session-bound commands for a user, logging in first when no cookie is cached and retrying
 * once after a bad-session error. Execute looks up the user's SessionInfo in the shared
 * SessionContainer. With no cookie, Login either requests a temporary salt and then logs in with
 * the derived hash (no session ID yet), or logs in directly with the stored session ID and hash. A
 * successful login caches the cookie and invokes the inner command, whose Done event comes back to
 * CommandCompleted. Separately, PermSaltCompleted turns a permanent-salt reply into an account
 * hash, caches it in SessionInfo and reports it through GetAccountHashComplete.
 */
namespace ObvoRia
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using ObvoRia.SiteSvc;
    using ObvoRia.Util;

    internal class SessionControls
    {
        /// <summary>
        /// Holds the per-user SessionInfo that every lookup here reaches by user name through
        /// GetSessionInfo.
        /// </summary>
        SessionContainer _sc;

        HttpCallBuilder _builder;

        Client _cc;

        SessionInfo GetSessionInfo(string userName)
        {
            return _sc.GetSessionInfo(userName);
        }

        // seperated for doing categorized mock tests on site interaction

        internal SessionControls(Client cc, HttpCallBuilder b)
            : this(cc, b, new SessionContainer(), null)
        {
            // The default constructor also routes account-hash results to GetAccountHashCompleted,
            // which forwards them to the client as SetLoginCompletedArgs; the injecting
            // constructor adds only the handler passed to it.
            GetAccountHashComplete += new EventHandler<PermSaltEventArgs>(GetAccountHashCompleted);
        }

        internal SessionControls(Client cc, HttpCallBuilder cb, SessionContainer sc, EventHandler<PermSaltEventArgs> handler)
        {
            _cc = cc;
            _builder = cb;
            _sc = sc;

            // A null handler leaves the event with no subscriber from this constructor.
            if (handler != null)
            {
                GetAccountHashComplete += handler;
            }
        }

        // this gets called by the requests to initialize the session
        // hdlr is the completed method for after the session has been 
        // initialized

        internal void Execute(IClientTask ct, ISessionBoundCommand bc, string n, EventHandler<EventArgs> eh)
        {
            Execute(new SessionLoginState(ct, bc, n, eh));
        }

        internal void Execute(SessionLoginState sls)
        {
            try
            {
                // Without a user name no session can be looked up, so the caller gets a
                // NoCredentials result and no call is made.
                if (string.IsNullOrEmpty(sls.UserName))
                {
                    CommandCompleteAltResult(sls, new WZCApiResult() { Status = CallStatus.NoCredentials });
                    return;
                }

                SessionInfo si = GetSessionInfo(sls.UserName);

                // Attached before either path, so the command's completion reaches
                // CommandCompleted whether it runs now with the cached cookie or later after
                // Login.
                sls.InnerCommand.Done += (sender, args) =>
                    {
                        CommandCompleted(sender, args, sls);
                    };

                // An empty cookie means there is no usable session for this user; Login obtains
                // one and then invokes the command.
                if (string.IsNullOrEmpty(si.Cookie))
                {
                    Login(si, sls);
                }
                else
                {
                    Invoke(sls.InnerCommand, si.Cookie);
                } 
            }
            catch (Exception ex)
            {
                // Any failure here is reported through the same completion callback the command
                // itself would use.
                CommandCompleteAltResult(sls, new WZCApiResult(ex));
            }
        }

        void CommandCompleteAltResult(SessionLoginState sls, IWZCApiResult altr)
        {
            sls.OnCommandCompleted(altr);
        }

        void Invoke(ISessionBoundCommand command, string sc)
        {
            command.Invoke(sc);
        }

        void CommandCompleted(object sender, EventArgs args, SessionLoginState sls)
        {
            try
            {
                SessionInfo si = GetSessionInfo(sls.UserName);

                // A bad-session error clears the cached state and logs in again, but only if no
                // login has been done for this request. After one fresh login, a second
                // bad-session error is passed on as the result, which prevents a retry loop.
                if (sls.InnerCommand.WasErrorBadSession && !sls.HasDoneLogin)
                {
                    si.Clear();
                    Login(si, sls);
                }
                else
                {
                    sls.OnCommandCompleted();
                }
            }
            catch (Exception ex)
            {
                CommandCompleteAltResult(sls, new WZCApiResult(ex));
            }
        }

        void Login(SessionInfo si, SessionLoginState sls)
        {
            // Without a session ID the temporary-salt call is needed first to obtain one; with a
            // stored ID and hash, the XSLogin call can be made directly.
            if (!si.HasSessionID)
            {
                Login(si.UserName, si.AccountHash, sls);
            }
            else
            {
                Login(si.SessionID, si.HashString, sls);
            }
        }

        void Login(string usr, byte[] acct_hash, SessionLoginState sls)
        {
            // The temporary-salt path cannot derive the session hash without the account hash, so
            // it fails early; the callers' try blocks turn this into an error result.
            if (acct_hash == null)
            {
                throw new NullReferenceException("accountHash was null");
            }

            // The closure captures the account hash and login state so TempSaltCompleted can
            // finish the handshake when the call returns.
            EventHandler eh = (sender, args) =>
                {
                    TempSaltCompleted(sender, sls, acct_hash);
                };

            _cc.Table.Runs("TempSalt", true, _cc.SetParameters(null, "TempSalt", usr, sls.Task, eh, null, null));
        }

        void Login(string id, string hash, SessionLoginState sls)
        {
            EventHandler eh = (sender, args) =>
                {
                    LoginCompleted(sender, sls);
                };

            _cc.Table.Runs("XSLogin", true, _cc.SetParameters(null, "XSLogin", hash, id, sls.Task, eh, null));
        }

        void LoginCompleted(object sender, SessionLoginState sls)
        {
            try
            {
                ILoginResult ar = sender as ILoginResult;

                // This is set before the outcome is checked, so a later bad-session error on the
                // inner command is not retried after this login.
                sls.HasDoneLogin = true;

                if (ar.OK)
                {
                    SessionInfo si = GetSessionInfo(sls.UserName);
                    // Caching the cookie lets later Execute calls for this user skip login.
                    si.Cookie = ar.CookieValue;
                    Invoke(sls.InnerCommand, ar.CookieValue);
                }
                else
                {
                    CommandCompleteAltResult(sls, ar);
                }
            }
            catch (Exception ex)
            {
                CommandCompleteAltResult(sls, new WZCApiResult(ex));
            }
        }

        void TempSaltCompleted(object sender, SessionLoginState sls, byte[] acct_hash)
        {
            try
            {
                ITempSaltResult ar = sender as ITempSaltResult;

                if (ar == null)
                {
                    throw new NullReferenceException("TempSaltResult was null");
                }

                if (ar.OK)
                {
                    // The session hash is the SHA-256 of the temporary salt combined with the
                    // account hash, matching what PermSaltCompleted stores.
                    string sha_hash = MakeHash.QJSha256HashString(ar.TemporarySalt, acct_hash);
                    // The session ID from the salt reply and the derived hash feed the XSLogin
                    // call, which ends in LoginCompleted.
                    Login(ar.SessionID, sha_hash, sls);
                }
                else
                {
                    CommandCompleteAltResult(sls, ar);
                }
            }
            catch (Exception ex)
            {
                CommandCompleteAltResult(sls, new WZCApiResult(ex));
            }
        }

        /// <summary>
        /// Storing the ID as the cookie too makes the next Execute for this user invoke commands
        /// directly with it.
        /// </summary>
        public void AddSessionID(string usr, string id)
        {
            SessionInfo si = GetSessionInfo(usr);
            si.SetSessionID(id, null);
            si.Cookie = id;
        }

        public void AddSessionStoredValue(string usr, byte[] sv)
        {
            SessionInfo si = GetSessionInfo(usr);

            if (sv == null)
            {
                throw new NullReferenceException("Stored Value was null");
            }

            si.Clear(sv);
        }

        internal void ClearSessionInfo(string usr)
        {
            SessionInfo si = GetSessionInfo(usr);
            si.Clear(null);
        }

        EventHandler<PermSaltEventArgs> accountHashHandlers;

        public event EventHandler<PermSaltEventArgs> GetAccountHashComplete
        {
            add
            {
                // This is a lock-free subscribe. It reads the current delegate, builds the
                // combined one, and publishes it only if the field still holds what was read. If
                // another thread changed the field meanwhile, CompareExchange returns that newer
                // value and the loop retries from it, so no concurrent subscription is lost.
                EventHandler<PermSaltEventArgs> handler = accountHashHandlers;

                EventHandler<PermSaltEventArgs> comparand;
                do
                {
                    comparand = handler;
                    EventHandler<PermSaltEventArgs> combined = (EventHandler<PermSaltEventArgs>)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref accountHashHandlers, combined, comparand);
                }
                while (handler != comparand);
            }
            remove
            {
                // This uses the same retry loop as add, but with Delegate.Remove; removing a
                // handler that was never added leaves the delegate unchanged.
                EventHandler<PermSaltEventArgs> handler = accountHashHandlers;

                EventHandler<PermSaltEventArgs> comparand;
                do
                {
                    comparand = handler;
                    EventHandler<PermSaltEventArgs> removed = (EventHandler<PermSaltEventArgs>)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref accountHashHandlers, removed, comparand);
                }
                while (handler != comparand);
            }
        }

        #region events

        /// <summary>
        /// Returns false when either value is null or empty, after raising GetAccountHashComplete
        /// with a NoCredentials result, so the caller should stop; otherwise it returns true.
        /// </summary>
        internal bool CheckNoCredentials(string username, string password, IClientTask task)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                onGetAccountHashComplete(new PermSaltEventArgs() { Result = new WZCApiResult() { Status = CallStatus.NoCredentials }, State = task, UserName = username });
                return false;
            }

            return true;
        }

        internal EventHandler GetEventHandler(string username, string password, IClientTask task)
        {
            // The closure captures the password so it reaches PermSaltCompleted when the
            // permanent-salt call finishes.
            return (sender, args) =>
            {
                PermSaltCompleted(sender, task, username, password);
            };
        }

        void PermSaltCompleted(object sender, IClientTask task, string usr, string password)
        {
            IPermSaltResult apsr = (IPermSaltResult)sender;

            PermSaltEventArgs pe = new PermSaltEventArgs();

            pe.State = task;
            pe.UserName = usr;

            try
            {
                // Assigned first, so an exception later in the block is still reported on this
                // same result object through RepresentException.
                pe.Result = apsr;

                if (apsr.OK)
                {
                    SessionInfo si = GetSessionInfo(usr);

                    // The account hash is the SHA-256 of the permanent salt and the password; it
                    // is both returned to the caller and cached for later logins.
                    byte[] hash = MakeHash.QJSha256HashBytes(apsr.PermanentSalt, password); 

                    pe.AccountHash = hash;
                    si.AccountHash = hash;

                    // A session ID and session hash are stored only when the reply carried a
                    // temporary salt; otherwise the next Login goes through the temporary-salt
                    // call.
                    if (!string.IsNullOrEmpty(apsr.TemporarySalt))
                    {
                        si.SetSessionID(apsr.SessionID, MakeHash.QJSha256HashBytes(apsr.TemporarySalt, hash));
                    }
                }

            }
            catch (Exception ex)
            {
                apsr.RepresentException(ex);
            }
            finally
            {
                // The finally block raises the event after success, failure and exception alike,
                // so subscribers get one notification per reply.
                onGetAccountHashComplete(pe);
            }
        }

        public void onGetAccountHashComplete(PermSaltEventArgs args)
        {
            Events.Raise<PermSaltEventArgs>(this, args, accountHashHandlers);
        }

        #endregion

        public void GetAccountHashCompleted(object sender, PermSaltEventArgs e)
        {
            IClientTask ict = null;

            // ProcessArgs fills ict by reference, and its UserState is read next, so that call is
            // expected to set it.
            IClientResult1 r = _cc.Site.ProcessArgs(e, ref ict);

            _cc.Event<SetLoginCompletedArgs>(
                new SetLoginCompletedArgs(r, e.AccountHash, ict.UserState));
        }
    }
}
