////////////////////////////////////////////////////////////////////
using System;
using System.Collections.Generic;
using System.Web;

using ObvoRia.Comm;
using ObvoRia.Comm.YSI;
using ObvoRia.SiteSvc;
//==============================================[ ObvoRia.SiteSvc ]=====[ UserInfoYAction ]=

namespace ObvoRia.SiteSvc
{                                              /* WebCall Specialization */
	internal class UserInfoYAction : YSISvcAction, IResponseResult
	{
		/// <summary>
		/// Registers Create as the tracking object's factory, builds the action through the site
		/// builder, forwards Done to onComplete with the sender as result and the task as state,
		/// then starts the call.
		/// </summary>
		public static void Execute(Client cc, TrackingObject to )
		{
			to.ActionFactory = Create;
			var a = cc.Site.Builder.Create<UserInfoYAction>(to);
			a.Done += (sender, args) => {
				a.onComplete(new ClientEventArgs { Result=(IResponseResult)sender, State=to.Task});
			};

			a.DoAction();
		}

		public static UserInfoYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
		{
			// The tracking object's EMail is passed as the id argument; a missing or non-Uri URI
			// parameter arrives as null.
			return new UserInfoYAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.EMail, to.Task);
		}

		internal UserInfoYAction( Client cc, Uri u  // Operational Constructor
                               , WebCallRunner runner, WebCallExecParam parm
                               , string sid, IClientTask task)
            : base(cc, u, runner, parm, task)
        {
			// The as cast leaves _YSI null when cc is not of that derived client type.
			_YSI         = cc as YouSendIt;
			_ServiceName = "YSIUserInfo";
			EventComplete += EventCompleted;
			// A task that is not a TrackingObject is passed to SetYSICall as null.
			HttpCallBuilder.SetYSICall(task as TrackingObject, _param, 0, null, null);
		}

		public override void EventCompleted( object s, ClientEventArgs a )
		{
			// The sender must implement IResponseResult or the cast throws; SetYSIResult is the
			// callback that receives the parsed ServiceResult.
			ServiceResult.EventCompleted<UserInfoYCompletedArgs>( 
				_cc, _ServiceName, ((IResponseResult)s).Response, SetYSIResult, a ); 
		}

		public override bool SetYSIResult(TrackingObject to, ServiceResult sr)
		{
			var result = false;

			// Without a tracking object nothing is recorded and false is returned.
			if(to   != null )
			{
				// User type and version are stored as named results, while the whole ServiceResult
				// is also kept as EventResult.
				to.AddResult("type",    sr.UserType   );
				to.AddResult("version", sr.UserVersion);
				to.EventResult  = sr;
				result          = true;
			}

			return result;
		}
		
		protected override void Setup()
		{
			base.Setup( );
			_Response          = string.Empty;
		}
	//{y} Note that data received from the server should not be hard typed to allow flexibility for 
	//{y} unexpected values returned by the servicing server.
		protected override bool FormatResponse(SimpleValueList keys)
		{
			// An empty key list reports failure; otherwise the keys are joined into one
			// pipe-separated string.
			if(keys.Count == 0) return false;

			_Response      = SimpleValueList.GetString(    keys);     // Pipe Separated List

			return true;
		}
	}
}
