/*
 * Runs one signature request inside the user's session. Execute builds the action and passes it to
 * the site controller along with the transfer task taken from the tracking object. When the
 * controller's call completes, TransferFileAction.PerformUploads continues that transfer with this
 * action. Setup posts the upload name and md5 and attaches the session cookie. FormatResponse
 * accepts the reply only when its target parses as an absolute URI, which Target then exposes.
 */
namespace ObvoRia.SiteSvc
{
    using System;
    using ObvoRia.Comm;

    /// <summary>
    /// Asks, within the user's session, for the place to put the next block of an upload, given
    /// the block's MD5; the transfer goes on with the answer.
    /// </summary>
    internal class SignatureAction : SessionBoundAction, ISignatureResult, IWZCApiResult
    {
        private string _upload;
        private string _md5;
        private Uri _target;

        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            // The transfer task comes from the InnerTask parameter and is handed back to
            // PerformUploads when the call completes.
            IClientTask transfer = to.Parameter(ApiNames.InnerTask) as IClientTask;
            SignatureAction a = cc.Site.Builder.Create<SignatureAction>(to);
            cc.Site.Controller.Execute(transfer, a, to.UserName, (sender, e) =>
            {
                TransferFileAction.PerformUploads(cc, transfer, a);
            });
        }

        public static SignatureAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new SignatureAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.FileName, to.Signature, to.Parameter(ApiNames.InnerTask) as IClientTask);
        }

        internal SignatureAction(Client cc, Uri u, WebCallRunner wcr, WebCallExecParam wep, string upload, string md5, IClientTask ct)
            : base(cc, u, wcr, wep, ct)
        {
            _upload = upload;
            _md5 = md5;
        }

        protected override void Setup()
        {
            base.Setup();
            // Reset on each Setup so Target is null unless the latest reply supplied a valid URI.
            _target = null;
            NameValueList outList = new NameValueList(2);
            outList.Add(ApiNames.UploadOperation, _upload);
            outList.Add("md5", _md5);
            _param.SetFormData(outList);
            // _sessionCookie comes from the session-bound base class and is set for this action's
            // own URI.
            _param.SetCookie(ApiNames.CookieName, _sessionCookie, _uri);
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            // TryCreate leaves _target null for a missing or relative value, so a bare path such
            // as "/put" is rejected.
            return Uri.TryCreate(keys["target"], UriKind.Absolute, out _target);
        }

        public Uri Target
        {
            get { return _target; }
        }
    }
}
