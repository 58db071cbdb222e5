/*
 * Builds and runs one check-in call. Execute puts the result and action factories on the tracking
 * object, has the site builder create the action, and links Done to onComplete with the action's
 * Data before it starts the call. The constructor fixes the request: a client header, the API
 * version as form data, and the session id as a cookie for the target URI. Replies are read as
 * JSON, and EventCompleted turns the processed outcome into CheckInZCompletedArgs. CreateResult
 * maps those args to a CommandResult that carries the same Data.
 */
using System;
using System.IO;
using ObvoRia.Comm;

namespace ObvoRia.SiteSvc
{
  /// <summary>
  /// Checks a send-host session in: the session id from a login goes as its cookie, and the JSON
  /// reply's keys are the result's Data.
  /// </summary>
  internal class CheckInZAction : SiteSvcAction, ICommandResult, IWZCApiResult
  {
    public SimpleValueList Data { get; internal set; }

    public static void Execute(Client cc, TrackingObject to)
    {
      // Both factories are set on the tracking object before the builder is called with that same
      // object.
      to.ResultFactory = new ResultBuilder(CreateResult);
      to.ActionFactory = new ActionBuilder(Create);

      var action = cc.Site.Builder.Create<CheckInZAction>(to);
      action.Done += (sender, args) => action.onComplete(
        new DPListEventArgs() { Result = action, Data = action.Data, State = to.Task });
      action.DoAction();
    }

    public static ICommandResult1 CreateResult(ClientCompletedArgs a)
    {
      CheckInZCompletedArgs ca = a as CheckInZCompletedArgs;
      // When a is not a CheckInZCompletedArgs, ca is null and the result is returned without Data.
      CommandResult result = TrackingObject.CreateResult<CommandResult, CheckInZCompletedArgs>(ca);
      if (ca != null)
      {
        result.Data = ca.Data;
      }
      return result;
    }

    public static CheckInZAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
    {
      return new CheckInZAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.SessionID, to.Task);
    }

    internal CheckInZAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm, string sid, IClientTask task)
        : base(cc, u, runner, parm, task)
    {
      EventComplete += new EventHandler<ClientEventArgs>(EventCompleted);
      _param.RequestHeaders = new System.Net.WebHeaderCollection();
      _param.RequestHeaders[ApiNames.ZSClient] = ApiNames.ZSLongSession;
      // Setup copies _postData into the form later, so entries must be added before Setup runs.
      _postData.Add(ApiNames.ClientAPIPar, ApiNames.APIVerDef);
      _param.SetCookie(ApiNames.ZSCookie, sid, u);
    }

    public override void EventCompleted(object sender, ClientEventArgs e)
    {
      IClientTask ct = null;
      IClientResult1 r = _cc.Site.ProcessArgs(e, ref ct);
      // ProcessArgs fills ct through ref, and its UserState travels with the completion event.
      _cc.Event(new CheckInZCompletedArgs(r, (e as DPListEventArgs).Data, ct.UserState));
    }

    protected override void Setup()
    {
      base.Setup();
      _param.SetFormData(_postData);
    }

    protected override bool FormatResponse(SimpleValueList keys)
    {
      // A reply with a missing or empty success key is rejected, and Data keeps its earlier value.
      if (String.IsNullOrEmpty(keys[ApiNames.Success]))
        return false;
      Data = keys;
      return true;
    }

    protected override SimpleValueList GetList(StreamReader r)
    {
      return SimpleValueList.GetJSONList(r);
    }
  }
}
