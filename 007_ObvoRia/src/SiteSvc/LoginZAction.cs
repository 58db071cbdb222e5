/*
 * Logs in to a site service. Execute puts the factories on the TrackingObject and builds the
 * action through the site builder. It then runs the action if a service id and a non-empty email
 * and password are present, and otherwise reports NoCredentials at once. The constructor adds a
 * header and form fields, and Setup turns them into form data with a fresh cookie container. The
 * JSON reply is parsed by GetList and mapped into Data by FormatResponse, and EventCompleted
 * forwards it in LoginZCompletedArgs.
 */
using System.IO;
using ObvoRia.Comm;
using System;
using System.Net;

namespace ObvoRia.SiteSvc
{
  internal class LoginZAction : SiteSvcAction, ICommandResult, IWZCApiResult
  {
    public SimpleValueList Data { get; internal set; }

    public static void Execute(Client cc, TrackingObject to)
    {
      to.ResultFactory = new ResultBuilder(CreateResult);
      to.ActionFactory = new ActionBuilder(Create);

      var action = cc.Site.Builder.Create<LoginZAction>(to);

      if (to.ServiceID > 0 && to.EMail.Length > 0 && to.Password.Length > 0)
      {
        // Data is read when Done fires, so it holds whatever FormatResponse stored.
        action.Done += (sender, args) => action.onComplete(
          new DPListEventArgs() { Result = (IWZCApiResult)action,
            Data = action.Data,
            State = to.Task });
        action.DoAction ();
      }
      else
      {
        // No request is sent here; completion is raised synchronously with no Data.
        action._call_status = CallStatus.NoCredentials;
        action.onComplete(new DPListEventArgs() { Result = (IWZCApiResult)action, State = to.Task });
      }
    }

    /// <summary>
    /// Arguments that are not LoginZCompletedArgs give a result without Data.
    /// </summary>
    public static ICommandResult1 CreateResult(ClientCompletedArgs a)
    {
      LoginZCompletedArgs ra = a as LoginZCompletedArgs;
      CommandResult result = TrackingObject.CreateResult<
        CommandResult, LoginZCompletedArgs>(ra);

      if (ra != null)
      {
        result.Data = ra.Data;
      }

      return result;
    }

    public static LoginZAction Create(Client cc, WebCallRunner wcr,
                                      WebCallExecParam wep, TrackingObject to)
    {
      return new LoginZAction(
        cc, to.Parameter("URI") as Uri, wcr, wep,
        to.UserName, to.Password, to.Task);
    }

    //
    // Standard constructor called from the ActionFactory delegate.
    //
    internal LoginZAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam parm,
                        string sid, string hash, IClientTask task)
        : base(cc, u, runner, parm, task)
    {
      _value_sep = ":";
      _zap_del = "\"";
      TrackingObject to = task as TrackingObject;

      EventComplete += new EventHandler<ClientEventArgs>(EventCompleted);
      _param.RequestHeaders = new WebHeaderCollection();
      _param.RequestHeaders["ObvoRia-Client"] = "long-session";

      // Called last because it reads values from the tracking object; task must be a
      // TrackingObject, since the as cast otherwise yields null.
      SetPOSTParams(to);
    }

    //
    // This call sets up _postData (a name/value list that will be
    // automatically formatted to a stream).
    //
    internal void SetPOSTParams(TrackingObject to)
    {
      // The provider value is derived from the numeric ServiceID.
      _postData.Add("provider", URIBuilder.GetProvider(to.ServiceID));
      _postData.Add("addr", to.UserName);
      _postData.Add("pass", to.Password);
      _postData.Add("client_api", "1.0");
    }

    public override void EventCompleted(object sender, ClientEventArgs e)
    {
      IClientTask ct = null;
      IClientResult1 r = _cc.Site.ProcessArgs(e, ref ct);

      // The cast assumes the args are DPListEventArgs, which Execute supplies.
      _cc.Event(new LoginZCompletedArgs(r, (e as DPListEventArgs).Data, ct.UserState));
    }

    protected override void Setup()
    {
      base.Setup();
      _param.SetFormData(_postData);
      // A new container for each login, so cookies from an earlier session are not sent.
      _param.cookieContainer = new CookieContainer();
    }

    /// <summary>
    /// An empty or missing "success" value counts as a failed login, and Data is left unchanged.
    /// Otherwise "success" becomes session_id and "caste" becomes accounttype, and the other keys
    /// keep their names.
    /// </summary>
    protected override bool FormatResponse(SimpleValueList keys)
    {
      if (String.IsNullOrEmpty(keys["success"]))
        return false;

      Data = new SimpleValueList();
      Data.Add("session_id", keys["success"]);
      Data.Add("authtoken", keys["authtoken"]);
      Data.Add("addr", keys["addr"]);
      Data.Add("name", keys["name"]);
      Data.Add("accounttype", keys["caste"]);
      Data.Add("servicefilesize", keys["servicefilesize"]);
      Data.Add("acctmaxfilesize", keys["acctmaxfilesize"]);
      Data.Add("acctmaxattach", keys["acctmaxattach"]);

      return true;
    }

    protected override SimpleValueList GetList(StreamReader r)
    {
      // The reply body is parsed as JSON.
      return SimpleValueList.GetJSONList(r);
    }
  }
}
