namespace ObvoRia.SiteSvc
{
    using System;
    using ObvoRia.Comm;

    /// <summary>
    /// Logs a session id in with its session hash; the service answers with the session cookie,
    /// which later commands send. The handler the caller passes gets this action as sender.
    /// </summary>
    internal class LoginAction : SiteSvcAction, ILoginResult, IWZCApiResult
    {
        private string _cookieValue;

        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            LoginAction a = cc.Site.Builder.Create<LoginAction>(to);
            a.DoAction();
        }

        public static LoginAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new LoginAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.Parameter(ApiNames.SessionID) as string, to.Token,
                to.Parameter(ApiNames.InnerTask) as IClientTask, to.Parameter(ApiNames.EventHandler) as EventHandler);
        }

        internal LoginAction(Client cc, Uri u, WebCallRunner wcr, WebCallExecParam par, string id, string hash, IClientTask ct, EventHandler eh)
            : base(cc, u, wcr, par, ct)
        {
            _postData.Add(ApiNames.SessionID, id);
            _postData.Add(ApiNames.Password, hash);
            base.Done += eh;
        }

        protected override void Setup()
        {
            base.Setup();
            _cookieValue = string.Empty;
            // An empty container, so the session cookie of the reply is kept.
            _param.SetCookie();
            _param.SetFormData(_postData);
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            _cookieValue = Cookies.GetCookieValue(ResponseCookies, ApiNames.CookieName);
            return !string.IsNullOrEmpty(_cookieValue);
        }

        public string CookieValue
        {
            get { return _cookieValue; }
        }
    }
}
