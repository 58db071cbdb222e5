/*
 * Builds and runs one commit-send web call. Execute puts Create on the tracking object as its
 * action factory and gets an instance from the site builder. It then hooks Done so the sender
 * becomes the result, with the task as state, and starts the action. The constructor names the
 * service, subscribes EventCompleted, turns on data sending and passes SetPOSTParams to
 * HttpCallBuilder.SetYSICall. Setup hands the collected fields to the request as form data.
 * FormatResponse keeps p1 as the response, and EventCompleted passes it to ServiceResult, where
 * SetYSIResult stores the download URL and result on the tracking object.
 */
using System;

using ObvoRia.Comm;
using ObvoRia.Comm.YSI;

namespace ObvoRia.SiteSvc {
    internal class CommitSendYAction : YSISvcAction, IResponseResult, IWZCApiResult {
        public static void Execute(Client cc, TrackingObject to) {
            to.ActionFactory = Create;
            CommitSendYAction ac = cc.Site.Builder.Create<CommitSendYAction>(to);
            ac.Done += (sender, args) => {
                ac.onComplete(new ClientEventArgs { Result = (IResponseResult)sender, State = to.Task });
            };

            ac.DoAction();
        }
        public static CommitSendYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to) {
            return new CommitSendYAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.FileID, to.Task);
        }
        internal CommitSendYAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, String id, IClientTask task)
            : base(cc, u, runner, parm, task) {
            _ServiceName = "YSICommitSend";
            EventComplete += EventCompleted;
            _param.SendData = true;
            HttpCallBuilder.SetYSICall(task as TrackingObject, _param, SetPOSTParams);
        }

        internal void SetPOSTParams(TrackingObject to) {
            // _postData is set in base
            _postData.Add("date", to.Parameter("date") as string);

            // The flag is posted only when the parameter is present and not NotSet, as its member
            // name in lower case.
            if (to.Parameter("sendEmailNotifications") != null) {
                OptionBool b = (OptionBool)to.Parameter("sendEmailNotifications");
                if(b != OptionBool.NotSet) {
                    _postData.Add("sendEmailNotifications", b.ToString().ToLower());
                }
            }
        }

        public override void EventCompleted(object s, ClientEventArgs a) {
            ServiceResult.EventCompleted<CommitSendYCompletedArgs>(_cc, _ServiceName, ((IResponseResult)s).Response,
                SetYSIResult, a);
        }
        public override bool SetYSIResult(TrackingObject to, ServiceResult sr) {
            bool result = false;
            if (to != null) {
                to.DownloadURL = sr.DownloadURL;
                to.EventResult = sr;
                result = true;
            }
            return result;
        }
        protected override void Setup() {
            base.Setup();
            _Response = String.Empty;
            _param.SetFormData(_postData);
        }
        protected override bool FormatResponse(SimpleValueList keys) {
            // On an empty p1 this returns false and leaves _Response as the empty string that
            // Setup set.
            if(String.IsNullOrEmpty(keys["p1"]))
                        return false;
            _Response = keys["p1"];
            return true;
        }
    }
}
