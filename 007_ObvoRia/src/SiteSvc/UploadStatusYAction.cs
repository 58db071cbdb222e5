/*
 * Asks the YSI service how far an upload got. The constructor names the service and prepares the
 * request through HttpCallBuilder, and Execute links Done to onComplete before starting the call.
 * A reply with a status key is flattened into _Response, and EventCompleted passes it to
 * ServiceResult.EventCompleted with SetYSIResult. SetYSIResult adds the status and byte count to
 * the tracking object's results, where a later upload of the same tracking object can read them.
 */
using System;
using ObvoRia.Comm;
using ObvoRia.Comm.YSI;

namespace ObvoRia.SiteSvc
{
    /// <summary>
    /// Asks how far an upload got; its "status" and "bytes" become the tracking object's results,
    /// from which an upload of the same tracking object goes on.
    /// </summary>
    internal class UploadStatusYAction : YSISvcAction, IResponseResult
    {
        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            var a = cc.Site.Builder.Create<UploadStatusYAction>(to);
            a.Done += (sender, args) => {
                a.onComplete(new ClientEventArgs { Result = (IResponseResult)sender, State = to.Task });
            };
            a.DoAction();
        }

        public static UploadStatusYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new UploadStatusYAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.Task);
        }

        internal UploadStatusYAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, IClientTask task)
            : base(cc, u, runner, parm, task)
        {
            _ServiceName = "YSIUploadStatus";
            EventComplete += EventCompleted;
            // The task is cast to TrackingObject; any other task type reaches SetYSICall as null.
            HttpCallBuilder.SetYSICall(task as TrackingObject, _param, 0, null, null);
        }

        public override void EventCompleted(object s, ClientEventArgs a)
        {
            ServiceResult.EventCompleted<UploadStatusYCompletedArgs>(_cc, _ServiceName, ((IResponseResult)s).Response, SetYSIResult, a);
        }

        public override bool SetYSIResult(TrackingObject to, ServiceResult sr)
        {
            long bytes;
            if (to == null) return false;
            // Results are added only when the call succeeded and bytes parses as a long. For
            // example, "4096" adds the status and 4096, while a value that is not a number adds
            // neither.
            if (sr.Result.OK && long.TryParse(sr.Values[ApiNames.YSIBytes], out bytes))
            {
                to.AddResult(ApiNames.YSIStatus, sr.Values[ApiNames.YSIStatus]);
                to.AddResult(ApiNames.YSIBytes, bytes);
            }
            // The ServiceResult is stored and true is returned even when no results were added.
            to.EventResult = sr;
            return true;
        }

        protected override void Setup()
        {
            base.Setup();
            _Response = string.Empty;
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            // Only the status key is required here; the byte count is checked later in
            // SetYSIResult.
            if (string.IsNullOrEmpty(keys[ApiNames.YSIStatus])) return false;
            _Response = SimpleValueList.GetString(keys);          // Pipe Separated List
            return true;
        }
    }
}
