/*
 * Runs the YSI item-list call. It is wired like the count call: the constructor names the service
 * and prepares the request through HttpCallBuilder, and Execute links Done to onComplete and
 * starts the call. The accepted reply is flattened into _Response and passed on by EventCompleted.
 * This class has no SetYSIResult of its own, so the inherited one is passed along.
 */
using System;
using ObvoRia.Comm;
using ObvoRia.Comm.YSI;

namespace ObvoRia.SiteSvc
{
    /// <summary>
    /// Lists the items sent or received, filtered and paged as asked: "count", then "item1",
    /// "name1" and so on in the result's Values.
    /// </summary>
    internal class ItemsYAction : YSISvcAction, IResponseResult
    {
        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            var a = cc.Site.Builder.Create<ItemsYAction>(to);
            a.Done += (sender, args) => {
                a.onComplete(new ClientEventArgs { Result = (IResponseResult)sender, State = to.Task });
            };
            a.DoAction();
        }

        public static ItemsYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new ItemsYAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.Task);
        }

        internal ItemsYAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, IClientTask task)
            : base(cc, u, runner, parm, task)
        {
            _ServiceName = "YSIItems";
            EventComplete += EventCompleted;
            // The task is cast to TrackingObject; a task of another type arrives as null.
            HttpCallBuilder.SetYSICall(task as TrackingObject, _param, 0, null, null);
        }

        public override void EventCompleted(object s, ClientEventArgs a)
        {
            ServiceResult.EventCompleted<ItemsYCompletedArgs>(_cc, _ServiceName, ((IResponseResult)s).Response, SetYSIResult, a);
        }

        protected override void Setup()
        {
            base.Setup();
            // Reset on each Setup so only the latest reply's string is kept.
            _Response = string.Empty;
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            // The list is accepted only when it carries the count key, the same key that
            // ItemCountYAction requires.
            if (string.IsNullOrEmpty(keys[ApiNames.YSICount])) return false;
            _Response = SimpleValueList.GetString(keys);          // Pipe Separated List
            return true;
        }
    }
}
