/*
 * Runs the YSI item-count call. The constructor names the service and lets HttpCallBuilder prepare
 * the request from the tracking object. Execute links Done to onComplete, passing the sender as
 * the result, and DoAction starts the call. A reply with a count key is flattened into the string
 * _Response. EventCompleted hands that string to ServiceResult.EventCompleted together with
 * SetYSIResult, which stores the count and the whole ServiceResult on the tracking object.
 */
using System;
using ObvoRia.Comm;
using ObvoRia.Comm.YSI;

namespace ObvoRia.SiteSvc
{
    /// <summary>
    /// Counts the items sent or received under a filter; the count is the tracking object's
    /// ResultValue and the result's Values["count"].
    /// </summary>
    internal class ItemCountYAction : YSISvcAction, IResponseResult
    {
        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            var a = cc.Site.Builder.Create<ItemCountYAction>(to);
            a.Done += (sender, args) => {
                // The sender is cast to IResponseResult, so whatever raises Done must implement
                // that interface.
                a.onComplete(new ClientEventArgs { Result = (IResponseResult)sender, State = to.Task });
            };
            a.DoAction();
        }

        public static ItemCountYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new ItemCountYAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.Task);
        }

        internal ItemCountYAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, IClientTask task)
            : base(cc, u, runner, parm, task)
        {
            _ServiceName = "YSIItemCount";
            EventComplete += EventCompleted;
            // A task that is not a TrackingObject reaches SetYSICall as null.
            HttpCallBuilder.SetYSICall(task as TrackingObject, _param, 0, null, null);
        }

        public override void EventCompleted(object s, ClientEventArgs a)
        {
            ServiceResult.EventCompleted<ItemCountYCompletedArgs>(_cc, _ServiceName, ((IResponseResult)s).Response, SetYSIResult, a);
        }

        public override bool SetYSIResult(TrackingObject to, ServiceResult sr)
        {
            // With a null tracking object nothing is stored and false is returned.
            if (to == null) return false;
            to.ResultValue = sr.Values[ApiNames.YSICount];
            to.EventResult = sr;
            return true;
        }

        protected override void Setup()
        {
            base.Setup();
            // Cleared on each Setup so a string from an earlier reply is not carried over.
            _Response = string.Empty;
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            // Only a reply with a non-empty count key is accepted.
            if (string.IsNullOrEmpty(keys[ApiNames.YSICount])) return false;
            _Response = SimpleValueList.GetString(keys);          // Pipe Separated List
            return true;
        }
    }
}
