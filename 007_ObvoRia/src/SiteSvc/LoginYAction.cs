/*
 * Runs the YSI login call. The constructor names the service and lets HttpCallBuilder prepare the
 * request from the tracking object, and Execute links Done to onComplete before starting the call.
 * A reply with a token is flattened into _Response, and EventCompleted passes that string to
 * ServiceResult.EventCompleted with the inherited SetYSIResult.
 */
using System;
using ObvoRia.Comm;
using ObvoRia.Comm.YSI;

namespace ObvoRia.SiteSvc
{
    /// <summary>
    /// Logs a member or a guest in to the YSI service; the reply's "token" is in the result's
    /// Values, for the calls that follow.
    /// </summary>
    internal class LoginYAction : YSISvcAction, IResponseResult
    {
        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            var a = cc.Site.Builder.Create<LoginYAction>(to);
            a.Done += (sender, args) => {
                a.onComplete(new ClientEventArgs { Result = (IResponseResult)sender, State = to.Task });
            };
            a.DoAction();
        }

        public static LoginYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new LoginYAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.Task);
        }

        internal LoginYAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, IClientTask task)
            : base(cc, u, runner, parm, task)
        {
            _ServiceName = "YSILogin";
            EventComplete += EventCompleted;
            // The task is cast to TrackingObject; any other task type is passed as null.
            HttpCallBuilder.SetYSICall(task as TrackingObject, _param, 0, null, null);
        }

        public override void EventCompleted(object s, ClientEventArgs a)
        {
            ServiceResult.EventCompleted<LoginYCompletedArgs>(_cc, _ServiceName, ((IResponseResult)s).Response, SetYSIResult, a);
        }

        protected override void Setup()
        {
            base.Setup();
            _Response = string.Empty;
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            // Only a non-empty token makes the reply valid, but the whole key list is then stored
            // in _Response, not just the token.
            if (string.IsNullOrEmpty(keys["token"])) return false;
            _Response = SimpleValueList.GetString(keys);          // Pipe Separated List
            return true;
        }
    }
}
