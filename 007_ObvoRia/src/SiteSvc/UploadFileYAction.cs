/*
 * Uploads a tracked file to the first upload URL, passing the status and byte count stored as
 * results on the tracking object into the request. Execute builds the action through the site
 * builder. When the parameters are valid it starts the call and, for files not treated as small,
 * starts progress polling; otherwise it marks a message error and completes at once without
 * sending. The constructor wires request setup, file streaming and progress tracking onto the
 * shared call parameters, and completion is reported through ServiceResult as
 * UploadFileYCompletedArgs.
 */
using System;
using ObvoRia.Comm;
using ObvoRia.Comm.YSI;
namespace ObvoRia.SiteSvc
{
    class UploadFileYAction : YSISvcAction, IResponseResult, IWZCApiResult
    {
        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory=Create;
            UploadFileYAction sa = cc.Site.Builder.Create<UploadFileYAction>(to);
            if (sa.ValidParameters)
            {
                sa.Done += (sender, args) =>
                    {
                        sa.onComplete(new ClientEventArgs() { Result = (IResponseResult)sender, State = to.Task });
                    };
                sa.DoAction();
                if (!sa.PEvents.IsSmallFile)
                {
                    // Polling is set up only after DoAction, using the tracking object's Token and
                    // its first UploadURL.
                    sa.PEvents.SetPollEvents(sa._runner, to.Token, to.UploadURL[0]);
               }
            }
            else
            {
                sa._call_status = CallStatus.MessageError;
                sa.onComplete(new ClientEventArgs() { Result = sa, State = to.Task });
            }
        }

        public static UploadFileYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new UploadFileYAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.FileID, to.UploadURL[0], to.FileName, to.Task);
        }
       
        internal UploadFileYAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, string id, string url, string fname, IClientTask task)
            : base(cc, u, runner, parm, task)
        {
            TrackingObject to = task as TrackingObject;
            // The file must exist for the upload to be valid. For example, an existing 2048-byte
            // file gives UploadBytes 2048, while a missing file gives 0 and makes ValidParameters
            // false even when id and url are set.
            bool blockdat = to != null && to.FileInfo != null && to.FileInfo.Exists;
            long UploadBytes = blockdat ? to.FileInfo.Length : 0;
            ValidParameters = !(id == null || id.Length <= 0
                || url == null || url.Length <= 0  || !(blockdat));
            _ServiceName = "YSIUploadFile";
            EventComplete += new EventHandler<ClientEventArgs>(EventCompleted);

            _param.SendData = true;
            _param.RequestSetup = (WebCallRunner wcr, System.Net.HttpWebRequest wr, WebCallExecParam p) =>
                {
                    p.RequestLength = ServiceRequest.SetRequestUpload(wr, to.FileID, to.FileName, null,
                     to.Result("status"),
                     to.Result("bytes"));

                };
            PEvents = new ProgressEvents(cc, _param, UploadBytes, 0.5f);
            // A missing "bytes" result counts as zero blocks already done; otherwise the value is
            // unboxed as a long.
            long blocks = to.Result("bytes") == null ? 0 : (long)to.Result("bytes");
            PEvents.InitProgress(blocks, UploadBytes, task);
            runner.RequestFileHandler = (WebCallRunner wcs, System.IO.Stream ds, bool h, bool pe)
                =>
                {
                    ServiceRequest.TransferFile(wcs, to.FileID, to.FileName, ds,
                        true, PEvents.IsSmallFile,
                        to.Result("status")
                        , to.Result("bytes"));
                };
            HttpCallBuilder.SetYSICall(task as TrackingObject, _param);
        }


        /// <summary>
        /// Event Handler for Service URL Call
        /// </summary>
        

        public override void EventCompleted(object s, ClientEventArgs a)
        {
            IResponseResult rr = (IResponseResult)s;
            if (a.Result.Status == CallStatus.OK)
            {
                // On success, progress is raised with -1 and a 0.5 weight, matching the 0.5 weight
                // given to ProgressEvents in the constructor.
                PEvents.RaiseEvent(_runner, -1, 0.5f);
            }
            ServiceResult.EventCompleted<UploadFileYCompletedArgs>(
                _cc, _ServiceName, rr.Response, SetYSIResult, a);

        }
        protected override void Setup()
        {
            base.Setup();
            _Response = string.Empty;
        }
    }
}
