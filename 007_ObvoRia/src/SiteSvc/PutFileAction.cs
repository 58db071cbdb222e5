/*
 * Sends file data with an HTTP PUT and then moves to the next upload step. Create reads the URI,
 * upload state and inner task from the tracking object, turns off buffering and builds the action.
 * Setup then loads the block size, stream, offset, user state and an optional MD5 header.
 * DoRequest subscribes CallEnded and runs the call. CallEnded records whether the call was
 * cancelled or succeeded and raises Done, which raises EventComplete, and its handler passes the
 * outcome to TransferFileAction.PerformUploads. Cancelling the inner task aborts the transmit, and
 * that cancel handler is removed when the runner reports completion.
 */
using System;
using System.Net;

using ObvoRia.Comm;
using ObvoRia.Util;

namespace ObvoRia.SiteSvc {
    internal class PutFileAction : ProgressEvents {
        public event EventHandler Done;
        public event EventHandler<ClientEventArgs> EventComplete;
        
        protected IWebCallRunner _runner;
        protected WebCallExecParam _param;
        protected Uri _u;
        protected bool _ok;
        private bool _abort;

        private Client _cc;
        
        public static void Execute(Client cc, TrackingObject to) {
            to.ActionFactory = Create;
            PutFileAction ac = cc.Site.Builder.Create<PutFileAction>(to);
            ac.DoRequest();
        }
        public static PutFileAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to) {
            WebCallExecParam p = wep as WebCallExecParam;
            p.DisableBuffer = true;
            p.SendDataViaPut = true;
            Uri u = to.Parameter("URI") as Uri;

            UploadFileState fs = to.Parameter("upload_fs") as UploadFileState;
            IClientTask ct = to.Parameter("innertask") as IClientTask;
            PutFileAction pfa = new PutFileAction(cc, u, wcr, p, ct);
            pfa.Setup(fs.UploadsState, fs.ActualUserState);
            return pfa;
        }

        internal PutFileAction(Client cc, Uri url, IWebCallRunner runner, WebCallExecParam par, IClientTask ct)
            : base(cc, par, 0L, 1.0F) {
            _u = url;
            _abort = false;
            
            _runner = runner;
            _param = par;
            _param.SendDataViaPut = true;
            ct.OnCanceled += OnCanceled;
            _runner.CallComplete += ((object sender, WebCallResult args) => {
                ct.OnCanceled -= OnCanceled;
            });
            _cc = cc;
            EventComplete += EventCompleted;
            Done += (obj, send) => {
                OnComplete(new ClientEventArgs { State = ct, Cancelled = WasCancelled, CompletedOK = CompletedOK });
            };
        }

        public string Tag {
            get; set;
        }
        public bool WasCancelled {
            get; set;
        }
        public bool CompletedOK {
            get { return _ok; }
        }
        private void OnCanceled(object sender, EventArgs e) {
            _abort = true;
            _runner.AbortTransmit();
        }
        private void CallEnded(object sender, WebCallResult e) {
            // A call counts as cancelled only when it got no status code after OnCanceled asked
            // for an abort. A status that arrives after an abort request is judged by its code
            // instead.
            if(!e.ResponseStatusCode.HasValue && _abort) {
                WasCancelled = true;
            }
            _ok = IsExpectedResponse(e.ResponseStatusCode);
            Events.Raise(this, EventArgs.Empty, Done);                
        }
        private bool IsExpectedResponse(HttpStatusCode? sc) {
            // Only 200 OK counts as success, so 201, 204 or no response at all leave CompletedOK
            // false.
            return sc.HasValue && sc.Value == HttpStatusCode.OK;
        }
        public virtual void OnComplete(ClientEventArgs args) {
            Events.Raise<ClientEventArgs>(this, args, EventComplete);
        }
        public virtual void EventCompleted(object sender, ClientEventArgs e) {
            TransferFileAction.PerformUploads(_cc, e.State as IClientTask, e);
        }
        protected void Setup(PerformUploadsState ps, Object us) {
            NameValueList nvp = null;
            // The Content-MD5 header is sent only when the state has a hash; otherwise Init gets a
            // null list.
            if(!String.IsNullOrEmpty(ps.LastMD5)) {
                nvp = new NameValueList(1);
                nvp.Add("Content-MD5", ps.LastMD5);
            }

            _param.Init(nvp, ps.BlockSize, ps.LRStream);
            InitProgress(ps.Offset, ps.FileLength, us);
        }
        protected void DoRequest() {
            _runner.CallComplete += CallEnded;
            _runner.RunRequest(_u, _param);
        }
    }
}
