/*
 * Runs the YSI prepare-send call, sending form data. The constructor marks the call as sending
 * data and hands SetPOSTParams to HttpCallBuilder.SetYSICall. SetPOSTParams fills _postData from
 * the tracking object's PrepareSendParams and date parameter, and Setup copies that list into the
 * form, so the form carries only what _postData holds when Setup runs. A reply is accepted only
 * with both an item id and an upload URL, and EventCompleted passes the flattened reply on with
 * the inherited SetYSIResult.
 */
using System;
using ObvoRia.Comm;
using ObvoRia.Comm.YSI;

namespace ObvoRia.SiteSvc
{
    /// <summary>
    /// Prepares a send: posts its recipients, subject, message and options, and gets the new
    /// item's id and the URL its file is uploaded to ("itemId", "uploadUrl" in the result's
    /// Values).
    /// </summary>
    internal class PrepareSendYAction : YSISvcAction, IResponseResult
    {
        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            var a = cc.Site.Builder.Create<PrepareSendYAction>(to);
            a.Done += (sender, args) => {
                a.onComplete(new ClientEventArgs { Result = (IResponseResult)sender, State = to.Task });
            };
            a.DoAction();
        }

        public static PrepareSendYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new PrepareSendYAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.Task);
        }

        internal PrepareSendYAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, IClientTask task)
            : base(cc, u, runner, parm, task)
        {
            _ServiceName = "YSIPrepareSend";
            EventComplete += EventCompleted;
            // This flag is set before SetYSICall runs, so the builder sees the call as one that
            // sends data.
            _param.SendData = true;
            HttpCallBuilder.SetYSICall(task as TrackingObject, _param, SetPOSTParams);
        }

        internal void SetPOSTParams(TrackingObject to)
        {
            // The parameter stored under "YSIPrepareSend" must be a PrepareSendParams for the
            // lines below to read it.
            PrepareSendParams psp = to.Parameter("YSIPrepareSend") as PrepareSendParams;
            _postData.Add(ApiNames.YSIRecipients, psp.Recipients);
            _postData.Add(ApiNames.YSIFiles, psp.Files.ToString());
            _postData.Add(ApiNames.YSISubject, psp.Subject);
            _postData.Add(ApiNames.YSIMessage, psp.Message);
            // The two options go through AddOption, so either one may be left out of the form.
            AddOption(ApiNames.YSIVerIdentity, psp.VerifyIdentity);
            AddOption(ApiNames.YSIRetReceipt, psp.ReturnReceipt);
            // The password field is posted only when a password is set.
            if (!string.IsNullOrEmpty(psp.Password)) _postData.Add(ApiNames.YSIPassword, psp.Password);
            // The date comes from its own tracking-object parameter, not from psp.
            _postData.Add(ApiNames.YSIDate, to.Parameter(ApiNames.YSIDate) as string);
        }

        void AddOption(string name, OptionBool value)
        {
            // Only True and False are posted, lower-cased: OptionBool.True becomes "true". Any
            // other value leaves the option out.
            if (value == OptionBool.True || value == OptionBool.False) _postData.Add(name, value.ToString().ToLower());
        }

        public override void EventCompleted(object s, ClientEventArgs a)
        {
            ServiceResult.EventCompleted<PrepareSendYCompletedArgs>(_cc, _ServiceName, ((IResponseResult)s).Response, SetYSIResult, a);
        }

        protected override void Setup()
        {
            base.Setup();
            _Response = string.Empty;
            _param.SetFormData(_postData);
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            // Both the item id and the upload URL must be non-empty, or the reply is rejected.
            if (string.IsNullOrEmpty(keys["itemId"]) || string.IsNullOrEmpty(keys["uploadUrl"])) return false;
            _Response = SimpleValueList.GetString(keys);          // Pipe Separated List
            return true;
        }
    }
}
