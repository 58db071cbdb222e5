/*
 * Downloads a file through the YSI service and follows a redirect to a separate stream download.
 * Execute installs Create as the tracking object's action factory, has the builder construct the
 * action, wires Done to report the response with the task as state, and starts it. When the
 * response is 301 or 302 with a Location header, EventCompleted hands that URL and the file name
 * to GetStreamAction on a new tracking object before finishing the service result.
 */
using System;
using ObvoRia.Comm;
using ObvoRia.Comm.YSI;

namespace ObvoRia.SiteSvc
{
    internal class DownloadFileYAction : YSISvcAction, IResponseResult, IWZCApiResult
    {
        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;

            DownloadFileYAction a = cc.Site.Builder.Create<DownloadFileYAction>(to);

            a.Done += (sender, args) =>
                {
                   // The sender is the finished action itself, passed on as the result.
                   a.onComplete(new ClientEventArgs() { Result = (IResponseResult)sender, State = to.Task });
                };

            a.DoAction();
        }

        public static DownloadFileYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new DownloadFileYAction(
                cc, to.Parameter("URI") as Uri, wcr, wep, to.DownloadURL, to.FileName, to.Password, to.Task);
        }

        internal DownloadFileYAction(
            Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, string url, string fname, string password, IClientTask task)
            : base(cc, u, runner, parm, task)
        {
            base._ServiceName = "YSIDownloadFile";
            _FileName = fname;

            this.EventComplete += EventCompleted;

            runner.ResponseHandler = ResponseStreamHandler;

            PEvents = new ProgressEvents(cc, _param, 0L, 1f);

            HttpCallBuilder.SetYSICall(task as TrackingObject, _param, 0, null, null);
        }

        override public void EventCompleted(object s, ClientEventArgs a)
        {
            // this will signal the server to begin loading the
            // file to the server cache so when the download is
            // started, it's ready
            // I really, really, really hate this - moving the file 
            // around just adds time

            var code = ResponseStatusCode;

            if (code == System.Net.HttpStatusCode.MovedPermanently || code == System.Net.HttpStatusCode.Found)
            {
                string url = ResponseHeaders.Get("Location");

                if (url != null)
                {
                    var p = _cc.CreateTrackingObject();
                    p.DownloadURL = url;
                    p.FileName = _FileName;
                    GetStreamAction.Execute(_cc, p); 
                }
            }

            // This runs whether or not a redirect was followed, so the download-file completion is
            // raised in both cases.
            ServiceResult.EventCompleted<DownloadFileYCompletedArgs>(_cc, _ServiceName, _FileName, SetYSIResult, a, null);
        }

        public override bool SetYSIResult(TrackingObject to, ServiceResult sr)
        {
            bool ok = false;

            // With no tracking object there is nowhere to store the file info, so false is
            // returned.
            if (to != null)
            {
                to.FileInfo = sr.FileInfo;
                to.EventResult = sr;
                ok = true;
            }

            return ok;
        }

        protected override void Setup()
        {
            base.Setup();
            _Response = string.Empty;
            // Installed in Setup so that each run configures the request as a file download for
            // this action's tracking object.
            _param.RequestSetup = (wcr, wr, p) =>
                {
                    ServiceRequest.SetFileDownload(wcr, wr, p, _task as TrackingObject);
                };
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            // An empty key list counts as a failed parse; otherwise the keys are joined into the
            // response text.
            if (keys.Count == 0)
            {
                return false;
            }

            _Response = SimpleValueList.GetString(keys);

            return true;
        }
    }
}
