/*
 * Fetches a profile as a key/value list through a session-bound call. Execute registers the result
 * and action factories on the tracking object, builds the action and runs it through the site
 * controller for the last user. In the controller's callback, the parsed Data and the task go out
 * through onComplete. EventCompleted then gets the task from ProcessArgs and raises
 * GetProfileCompletedArgs with that Data and the task's user state. CreateResult copies Data into
 * a CommandResult.
 */
using System;

using ObvoRia.Comm;

namespace ObvoRia.SiteSvc {
    internal class GetProfileAction : SessionBoundAction, ICommandResult, IWZCApiResult {
        public SimpleValueList Data {
            get; internal set;
        }
        public static void Execute(Client cc, TrackingObject to) {
            to.ResultFactory = CreateResult;
            to.ActionFactory = Create;
            GetProfileAction ac = cc.Site.Builder.Create<GetProfileAction>(to);
            cc.Site.Controller.Execute(to.Task, ac, cc.LastUser, (sender, e) => {
                ac.onComplete(new DPListEventArgs { Result = ac, Data = ac.Data, State = to.Task });
            });
        }
        public static ICommandResult1 CreateResult(ClientCompletedArgs a) {
            GetProfileCompletedArgs gpca = a as GetProfileCompletedArgs;

            CommandResult cr = TrackingObject.CreateResult<CommandResult, GetProfileCompletedArgs>(gpca);
            if (gpca != null) {
                cr.Data = gpca.Data;
            }
            return cr;
        }
        public static GetProfileAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to) {
            return new GetProfileAction(cc, cc.UList.ProfileUri, wcr, wep, to.Task);
        }

        internal GetProfileAction(Client cc, System.Uri u, WebCallRunner cr, WebCallExecParam wep, IClientTask relatedTask)
            : base(cc, u, cr, wep, relatedTask) {
            EventComplete += EventCompleted;
        }

        protected override void Setup() {
            base.Setup();
            // The session cookie is attached for the profile URI, and the request declares a
            // zero-length body.
            _param.SetCookie("wzcsid", _sessionCookie, _uri);
            _param.RequestLength = 0L;
        }
        protected override bool FormatResponse(SimpleValueList keys) {
            Data = keys;
            return true;
        }
        public override void EventCompleted(object sender, ClientEventArgs e) {
            IClientTask ct = null;
            IClientResult1 cr = _cc.Site.ProcessArgs(e, ref ct);
            _cc.Event(new GetProfileCompletedArgs(cr, ((e as DPListEventArgs).Data), ct.UserState));
        }
    }
}
