////////////////////////////////////////////////////////////////////
using System;
using System.Collections.Generic;
using ObvoRia.Comm;
using ObvoRia.Comm.YSI;
using ObvoRia.SiteSvc;

namespace ObvoRia.SiteSvc
{                                              /* WebCall Specialization */
	internal class ItemInfoYAction : YSISvcAction, IResponseResult
	{
		/// <summary>
		/// Wires the action's Done event to onComplete, passing the sender as the result and the
		/// tracking object's task as state, then starts the call with DoAction.
		/// </summary>
		public static void Execute(Client cc, TrackingObject to )
		{
			to.ActionFactory = Create;
			var a = cc.Site.Builder.Create<ItemInfoYAction>(to);
			a.Done += (sender, args) => {
				a.onComplete(new ClientEventArgs { Result=(IResponseResult)sender, State=to.Task});
			};

			a.DoAction();
		}

		public static ItemInfoYAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
		{
			// A URI parameter that is missing or is not a Uri reaches the base constructor as null
			// through the as cast.
			return new ItemInfoYAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.FileID, to.Task);
		}

		internal ItemInfoYAction( Client cc, Uri u  // Operational Constructor
                               , WebCallRunner runner, WebCallExecParam parm
                               , string id, IClientTask task )
            : base(cc, u, runner, parm, task)
        {
			_ServiceName = "YSIItemInfo";
			EventComplete += EventCompleted;
			// The task is cast to TrackingObject with as, so a task of any other type is passed on
			// as null.
			HttpCallBuilder.SetYSICall(task as TrackingObject, _param, 0, null, null);
		}
		
		public override void EventCompleted( object s, ClientEventArgs a )
		{
			// The sender must implement IResponseResult or the cast throws; SetYSIResult is handed
			// over as the callback that stores the parsed result.
			ServiceResult.EventCompleted<ItemInfoYCompletedArgs>( 
				_cc, _ServiceName, ((IResponseResult)s).Response, SetYSIResult, a ); 
		}

		public const bool UseZSAddress = true;
		public override bool SetYSIResult(TrackingObject to, ServiceResult sr)
		{
			var result = false;

			// With no tracking object nothing is stored and false is returned.
			if(to != null )
			{
				// Because UseZSAddress is a true constant, the download URL is always rewritten
				// with a fixed host, replacing the part that SubAddress locates using the "/file"
				// and "://" markers.
				to.DownloadURL = UseZSAddress
				               ? URIBuilder.ReplaceAddress(sr.DownloadURL, 
				                              URIBuilder.SubAddress(sr.DownloadURL, "/file", "://"), "sendhost.example")
				               : sr.DownloadURL;
				to.Expires      = sr.Expires;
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
			// An empty key list reports failure and leaves _Response unchanged.
			if(keys.Count == 0) return false;

			_Response      = SimpleValueList.GetString( keys);          // Pipe Separated List

			return true;
		}
	}
}
