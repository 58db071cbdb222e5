/*
 * Downloads from a tracking object's DownloadURL and, unless that object supplies its own response
 * handler, writes the stream to its FileName. Execute registers Create as the action factory,
 * builds the action through the site builder, wires Done to onComplete and starts the call. On
 * completion the response stream is stored on the tracking object, and a GetStreamCompletedArgs
 * carrying the task's user state is raised on the client.
 */
using System;
using System.Text;
using ObvoRia.Comm;
namespace ObvoRia.SiteSvc
{
    class GetStreamAction : SiteSvcAction, IResponseResult, IWZCApiResult
    {
        private string _Response;

        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            GetStreamAction sa = cc.Site.Builder.Create<GetStreamAction>(to);
            sa.Done += (sender, args) =>
            {
                sa.onComplete(new ClientEventArgs() { Result = (IResponseResult)sender, State = to.Task });
            };
            sa.DoAction();
        }

        public static GetStreamAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new GetStreamAction(cc, new Uri(to.DownloadURL), wcr, wep, to.DownloadURL, to.Task);
        }

        internal GetStreamAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, string url, IClientTask task)
            : base(cc, u, runner, parm, task)
        {
            EventComplete += new EventHandler<ClientEventArgs>(EventCompleted);
            TrackingObject to = task as TrackingObject;
            if (to != null)
            {
                // A ResponseHandler already set on the tracking object takes precedence; the
                // default receives the response stream and its length and hands them to
                // CreateFile.
                runner.ResponseHandler = to.ResponseHandler ?? ((System.IO.Stream rs, long len) =>
                    {
                        CreateFile(to.FileName, rs, len);
                    });
            }
            PEvents = new ProgressEvents(cc, _param, 0, 1f);

        }


        /// <summary>
        /// Event Handler for Service URL Call
        /// </summary>
        public override void EventCompleted(object s, ClientEventArgs e)
        {
            TrackingObject to = e.State as TrackingObject;
            if (to != null)
            {
                to.EventResult = this.ResponseStream;
            }

            IClientTask t = null;
            // ProcessArgs fills t by reference, and its UserState is then read for the completed
            // args.
            IClientResult1 r = _cc.Site.ProcessArgs(e, ref t); ;
            _cc.Event<GetStreamCompletedArgs>(new GetStreamCompletedArgs(r, e, t.UserState));
        }
        public string Response
        {
            get { return _Response; }
        }
        protected override void Setup()
        {
            base.Setup();
            _Response = string.Empty;
        }
        protected override bool FormatResponse(SimpleValueList keys)
        {
            // An empty key list leaves _Response as the empty string set in Setup and reports
            // failure.
            if (keys.Count == 0)
            {
                return false;
            }
            _Response = SimpleValueList.GetString(keys);
            return true;
        }
    }
}
