/*
 * Requests a user's permanent salt, plus a temporary salt and session ID when the reply has them,
 * as the first step of sign-in. Execute checks the credentials, clears that user's cached session
 * info, then builds and runs the action. Its Done event goes to the controller's
 * PermSaltCompleted, which derives the account hash and raises GetAccountHashComplete.
 * CreateResult later turns the resulting SetLoginCompletedArgs into a LoginResult.
 */
namespace ObvoRia.SiteSvc
{
    using System;
    using ObvoRia.Comm;

    internal class PermSaltAction : SiteSvcAction, IPermSaltResult, IWZCApiResult
    {
        private bool _hasSessionInfo;

        private string _permanentSalt;

        private string _temporarySalt;

        private string _sessionID;
        
        public static void Execute(Client cc, TrackingObject to)
        {
            to.ResultFactory = CreateResult;

            to.ActionFactory = Create;

            try
            {
                // When CheckNoCredentials returns false it has already raised the NoCredentials
                // result, so nothing more is done.
                if (!cc.Site.Controller.CheckNoCredentials(to.UserName, to.Password, to.Task))
                {
                    return;
                }

                cc.Site.Controller.ClearSessionInfo(to.UserName);

                PermSaltAction a = cc.Site.Builder.Create<PermSaltAction>(to);

                a.DoAction();
            }
            catch (Exception ex)
            {
                // Failures are reported on the same event as normal completion, so
                // GetAccountHashComplete subscribers see one outcome either way.
                cc.Site.Controller.onGetAccountHashComplete(new PermSaltEventArgs() { State = to.Task, UserName = to.UserName, Result = new WZCApiResult(ex) });
            }
        }

        public static ILoginResult1 CreateResult(ClientCompletedArgs a)
        {
            SetLoginCompletedArgs args = a as SetLoginCompletedArgs;

            LoginResult result = TrackingObject.CreateResult<LoginResult, SetLoginCompletedArgs>(args);

            if (args != null)
            {
                // The account hash is returned as Base64. A null or empty hash, as in a
                // NoCredentials result that never computed one, gives an empty string.
                result.PasswordHash = (args.Hash != null && args.Hash.Length > 0) ? Convert.ToBase64String(args.Hash) : string.Empty;
            }

            return result;
        }

        public static PermSaltAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            // The handler from GetEventHandler carries the password to PermSaltCompleted; only the
            // user name is posted.
            return new PermSaltAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.UserName, to.Task, cc.Site.Controller.GetEventHandler(to.UserName, to.Password, to.Task));
        }

        internal PermSaltAction(Client cc, Uri u, WebCallRunner wcr, WebCallExecParam par, string usr, IClientTask ct, EventHandler eh) 
            : base(cc, u, wcr, par, ct)
        {
            _postData.Add("emailaddr", usr);
            base.Done += eh;
        }

        protected override void Setup()
        {
            base.Setup();
            _param.SetCookie();
            // These fields are reset on each run, so values from a previous response do not carry
            // over when the new one lacks them.
            _hasSessionInfo = false;
            _permanentSalt = string.Empty;
            _temporarySalt = string.Empty;
            _sessionID = string.Empty;
            _param.SetFormData(_postData);
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            bool ok = true;

            // A missing permanent salt fails the parse.
            if (string.IsNullOrEmpty(keys["psalt"]))
            {
                ok = false;
            }
            else
            {
                _permanentSalt = keys["psalt"];

                // this was sometimes missing if the call 
                // failed before generating these values.
                if (!(string.IsNullOrEmpty(keys["salt"]) || string.IsNullOrEmpty(keys["session_id"])))
                {
                    _hasSessionInfo = true;
                    _temporarySalt = keys["salt"];
                    _sessionID = keys["session_id"];
                }
            }

            return ok;
        }

        public bool HasSessionInfo
        {
            get
            {
                return _hasSessionInfo;
            }
        }

        public string PermanentSalt
        {
            get
            {
                return _permanentSalt;
            }
        }

        public string TemporarySalt
        {
            get
            {
                return _temporarySalt;
            }
        }

        public string SessionID
        {
            get
            {
                return _sessionID;
            }
        }

        public byte[] AccountHash
        {
            get;
            set;
        }
    }
}
