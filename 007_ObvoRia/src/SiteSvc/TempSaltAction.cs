/*
 * Posts a user's e-mail address and reads back a temporary salt and a session id, exposed as
 * TemporarySalt and SessionID. Execute only builds and starts the action. The caller's handler,
 * attached to Done in the constructor, is where the result goes. FormatResponse accepts the reply
 * only when both values are non-empty.
 */
namespace ObvoRia.SiteSvc
{
    using System;
    using ObvoRia.Comm;

    /// <summary>
    /// Fetches a temporary salt and a session id for a user; the login that follows hashes the
    /// account hash with that salt. The handler the caller passes gets this action as sender.
    /// </summary>
    internal class TempSaltAction : SiteSvcAction, ITempSaltResult, IWZCApiResult
    {
        private string _temporarySalt;

        private string _sessionID;

        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            TempSaltAction a = cc.Site.Builder.Create<TempSaltAction>(to);
            a.DoAction();
        }

        public static TempSaltAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            // The handler is read with as, so a missing or differently typed parameter becomes
            // null.
            return new TempSaltAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.UserName,
                to.Parameter(ApiNames.InnerTask) as IClientTask, to.Parameter(ApiNames.EventHandler) as EventHandler);
        }

        internal TempSaltAction(Client cc, Uri u, WebCallRunner wcr, WebCallExecParam par, string usr, IClientTask ct, EventHandler eh)
            : base(cc, u, wcr, par, ct)
        {
            _postData.Add(ApiNames.EmailAddr, usr);
            // Adding a null handler to an event leaves the event unchanged.
            base.Done += eh;
        }

        protected override void Setup()
        {
            base.Setup();
            // Both values are cleared on each Setup so nothing from an earlier reply remains.
            _temporarySalt = string.Empty;
            _sessionID = string.Empty;
            _param.SetFormData(_postData);
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            _temporarySalt = keys[ApiNames.SaltValue];
            _sessionID = keys[ApiNames.SessionID];
            // A missing value rejects the reply even though both fields have already been
            // overwritten.
            return !(string.IsNullOrEmpty(_temporarySalt) || string.IsNullOrEmpty(_sessionID));
        }

        public string TemporarySalt
        {
            get { return _temporarySalt; }
        }

        public string SessionID
        {
            get { return _sessionID; }
        }
    }
}
