/*
 * Fetches the service status reply and keeps its whole key list as Data. When the call is done,
 * Execute picks one value from that list for the tracking object's ResultValue and then forwards
 * the list through onComplete. EventCompleted wraps the processed outcome in
 * GetStatusCompletedArgs, and CreateResult copies that Data onto a CommandResult.
 */
namespace ObvoRia.SiteSvc
{
    using System;
    using ObvoRia.Comm;
    using ObvoRia.Comm.ZP;

    /// <summary>
    /// Reads the service status page: its "status" for GetStatus, its "baseurl" for GetBase, as the
    /// tracking object's ResultValue; all its keys are the result's Data.
    /// </summary>
    internal class GetStatusAction : SiteSvcAction, ICommandResult, IWZCApiResult
    {
        public SimpleValueList Data { get; internal set; }

        public static void Execute(Client cc, TrackingObject to)
        {
            to.ResultFactory = CreateResult;
            to.ActionFactory = Create;
            GetStatusAction a = cc.Site.Builder.Create<GetStatusAction>(to);
            a.Done += (sender, args) =>
            {
                // Only the service key "GetBase" selects the base-URL key; any other key reads the
                // status key. ResultValue is set before onComplete is called.
                to.ResultValue = a.Data[to.ServiceKey == "GetBase" ? ApiNames.SIBaseURL : ApiNames.SIStatus];
                a.onComplete(new DPListEventArgs { Result = a, Data = a.Data, State = to.Task });
            };
            a.DoAction();
        }

        public static ICommandResult1 CreateResult(ClientCompletedArgs a)
        {
            GetStatusCompletedArgs args = a as GetStatusCompletedArgs;
            CommandResult cr = TrackingObject.CreateResult<CommandResult, GetStatusCompletedArgs>(args);
            if (args != null)
            {
                cr.Data = args.Data;
            }
            return cr;
        }

        public static GetStatusAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new GetStatusAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.Task);
        }

        internal GetStatusAction(Client cc, Uri u, WebCallRunner wcr, WebCallExecParam wep, IClientTask ct)
            : base(cc, u, wcr, wep, ct)
        {
            // Starting with an empty list keeps Data non-null before FormatResponse assigns the
            // reply's keys.
            Data = new SimpleValueList();
            EventComplete += EventCompleted;
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            // Data is replaced even when the status key is empty and the reply is rejected.
            Data = keys;
            return !string.IsNullOrEmpty(keys[ApiNames.SIStatus]);
        }

        public override void EventCompleted(object sender, ClientEventArgs e)
        {
            IClientTask ct = null;
            IClientResult1 cr = _cc.Site.ProcessArgs(e, ref ct);
            _cc.Event(new GetStatusCompletedArgs(cr, (e as DPListEventArgs).Data, ct.UserState));
        }
    }
}
