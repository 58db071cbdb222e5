/*
 * Runs server actions for a client: a base action that carries a session cookie and flags a
 * bad-session error, an action that posts an expiration value and reads it back, and a
 * block-by-block file upload. The upload is a state machine kept in PerformUploadsState, which is
 * wrapped into the task's UserState. For each block it hashes the block, requests a signature,
 * puts the block, then sends an upload-block report. The server's ack supplies the next offset and
 * length. Inside the state machine the caller's own UserState is restored before each completion,
 * which deletes the task and file entry and raises the upload-completed event.
 */
using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Security.Cryptography;
using ObvoRia.Comm;
using ObvoRia.Comm.YSI;
using ObvoRia.Util;

namespace ObvoRia.SiteSvc {
	class SessionBoundAction : SiteSvcAction, ISessionBoundCommand {
		protected int _serverStatus;
		protected bool _isOk;
		protected SessionFailure _sessionFailure;
		protected bool _wasErrorBadSession;
		protected bool _wasErrorInvalidUserPw;
		protected bool _wasErrorWasInvalidCred;
		protected bool _wasErrorSessionFailure;
		protected string _sessionCookie;

		public bool WasErrorBadSession { 
			get { 
				return _wasErrorBadSession; 
			}
		} 

		internal SessionBoundAction(
			Client cc, 
			Uri u, 
			WebCallRunner cr, 
			WebCallExecParam wep, 
			IClientTask ct
		)
			: base(cc, u, cr, wep, ct) {

			_wasErrorBadSession = false; 
			_sessionCookie = null;

		}

		public void SetSessionCookie(string sc) { _sessionCookie = sc; }

		/// <summary>
		/// Sets the cookie first, then runs the same path as the parameterless Invoke.
		/// </summary>
		public virtual void Invoke(String sc) {
			SetSessionCookie(sc);
			Invoke();
		}

		public virtual void Invoke() { DoAction(); }

		protected override void ParseError(string msg, string sts = null) {
			base.ParseError(msg, sts);
			// The flag is recomputed on every parse, so it is true only for an application-level
			// error whose parsed number is 451; any other error clears it.
			_wasErrorBadSession = _call_status == CallStatus.AppError
				&& _parsedErrorNo.Value == 451;
		}

		/// <summary>
		/// Copies another result's message, error id and status into this action, so callers see
		/// that response as this action's outcome.
		/// </summary>
		public void RepresentOtherResponse(IWZCApiResult rslt) {
			_serverMessage = rslt.ServerMessage;
			_parsedErrorNo = rslt.ServerErrorId;
			_call_status = rslt.Status;
		}

	}

	/// <summary>
	/// Posts an expiration value and a date to the YSIItemExpiration service and reads the returned
	/// expiration string.
	/// </summary>
	class ItemExpirationYAction : YSISvcAction, IResponseResult, IWZCApiResult {
		private string _Expiration;

		public static void Execute(Client cc, TrackingObject to)
		{
			// Registers Create as the factory so the site builder below can construct this action
			// from the tracking object.
			to.ActionFactory = Create;
			var	a = cc.Site.Builder.Create<ItemExpirationYAction>(to);
			// When the call finishes, the action itself is passed on as the result and the
			// tracking object's task as the state.
			a.Done += delegate(Object sender, EventArgs args)
				{ a.onComplete(new ClientEventArgs { Result = (IResponseResult)sender, State = to.Task }); };
			a.DoAction();
		}

		public static ItemExpirationYAction Create(
			Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to
		)
		{
			return new ItemExpirationYAction(
				cc, to.Parameter("URI") as Uri, wcr, wep, to.FileID, to.Task
			);
		}

		internal ItemExpirationYAction(
			Client cc, 
			Uri u, 
			WebCallRunner runner, 
			WebCallExecParam parm, 
			string id, 
			IClientTask task
		)
			: base(cc, u, runner, parm, task)
		{
			_ServiceName = "YSIItemExpiration";
			EventComplete += EventCompleted;
			// SetPOSTParams is handed over as a callback that fills the form fields from the
			// tracking object's parameters.
			HttpCallBuilder.SetYSICall(task as TrackingObject, _param, SetPOSTParams);
		}

		internal void SetPOSTParams(TrackingObject to)
		{
			// The parameter must hold a boxed int; any other type makes this cast throw.
			int x = (int)to.Parameter("expiration");
			_postData.Add("expiration", x.ToString());
			_postData.Add("date", to.Parameter("date") as string);
		}

		public override void EventCompleted(object s, ClientEventArgs a)
		{
			ServiceResult.EventCompleted<ItemExpirationYCompletedArgs>(
				_cc, _ServiceName, _Expiration, SetYSIResult, a
			);
		}

		public override bool SetYSIResult(TrackingObject to, ServiceResult sr)
		{
			bool result = false;
			// Returns false and records nothing when there is no tracking object.
			if (to != null) {
				to.ResultValue = sr.Expires;
				to.EventResult = sr;
				result = true;
			}
			return result;
		}

		protected override void Setup()	{
			base.Setup();
			// Starts empty, so if FormatResponse rejects the response the value stays empty.
			_Expiration = String.Empty;
			_param.SetFormData(_postData);
		}

		protected override bool FormatResponse(SimpleValueList keys)
		{
			// A missing or empty p1 key counts as a failed parse; the value is stored only when
			// present.
			if (String.IsNullOrEmpty(keys["p1"])) {
				return false;
			}

			_Expiration = keys["p1"];
			return true;
		}
	}

	/// <summary>
	/// Pairs the caller's UserState with the upload state while the transfer runs.
	/// </summary>
	public class UploadFileState
	{
		public Object ActualUserState { get; set; }
		public PerformUploadsState UploadsState { get; set; }
	}

	/// <summary>
	/// Holds one file's upload progress: the current step, the block window over the file stream,
	/// the block hash and the timing.
	/// </summary>
	public class PerformUploadsState
	{
		TransFile _file;
		NoCloseStream _noClose;
		LimitedReadStream _LRStream;

		internal int Step { get; set; }

		/// <summary>
		/// The percentage this transfer last reported on a block ack.
		/// </summary>
		internal int ReportedPercent { get; set; }

		internal DateTime StartTime { get; set; }

		/// <summary>
		/// Whole seconds since StartTime, rounded half to even: 2.6 s gives 3, 2.5 s gives 2.
		/// StartTime is MinValue until a signature succeeds.
		/// </summary>
		internal int Seconds 
		{ 
			get
			{
				return Convert.ToInt32(Math.Round((DateTime.Now - StartTime).TotalSeconds,0));
			}
		}

		internal NoCloseStream NCStream { 
			get { 
				return _noClose; 
			} 
		}

		internal LimitedReadStream LRStream
		{ 
			get { 
				return _LRStream; 
			} 
		}

		internal TransFile FileInProgress
		{ 
			get { 
				return _file; 
			} 
		}

		internal string LastMD5 { get; set; }

		internal int BlockSize
		{
			get
			{
				return Convert.ToInt32(_file.NextBlockLength);
			}
		}

		internal long FileLength
		{
			get
			{
				return _file.FileLength;
			}
		}

		internal long Offset
		{
			get
			{
				return _file.NextOffset;
			}
		}

		internal PerformUploadsState(TransFile file)
		{
			_file = file;
			Step = 0;
			// The file stream is wrapped once here, and every block window built by UpdateStream
			// reads through this same wrapper.
			_noClose = new NoCloseStream(FileInProgress.fileStream);
			UpdateStream();
			StartTime = DateTime.MinValue;

			LastMD5 = null;
		}

		public void UpdateStream() { 
			SetLRStream(_file.NextOffset,_file.NextBlockLength); 
		}

		private void SetLRStream(long offset,long length)
		{
			// A zero or negative length yields no window, leaving LRStream null.
			_LRStream = length > 0
				? new LimitedReadStream(_noClose,offset,length)
				: null;
		}
	}

	class TransferFileAction
	{
		private Client _cc;
		public static Exception LastException;

		public static void Execute(Client cc, TrackingObject to)
		{
			// Runs the transfer on a thread pool thread, packing the task and file id into one
			// array that DoAction unpacks in the same order.
			TransferFileAction tfa = new TransferFileAction(cc);
			ThreadPool.QueueUserWorkItem(
				tfa.DoAction, new Object[] { to.Task, to.FileID }
			);
		}

		private TransferFileAction(Client cc) { _cc = cc; }

		public void DoAction(Object state) {
			// this is apparently executed on a thread pool thread
			Object[] os = (Object[])state;
			IClientTask ct = (IClientTask)os[0];
			string id = (string)os[1];

			try {
				TransFile tp = null;
				ResultCode? t;
				t = null;
				// Fills tp with the file entry and t with a result code through the ref arguments;
				// when not in progress, t holds the code to report.
				bool inprogress = _cc.Site.CheckInProgress(id, ref tp, ref t);

				if (inprogress) {
					PerformUploads(ct, tp);
				} else {
					TransferFileComplete(_cc, ct.UserState, id, new ClientResult(t.Value));
				}
			} catch {
				TransferFileComplete(_cc, ct.UserState, id, new ClientResult(ResultCode.RuntimeException));
			}
		}

		void PerformUploads(IClientTask ct, TransFile tp) {

			UploadFileState state = new UploadFileState 
			{ 
				ActualUserState = ct.UserState, 
				UploadsState = new PerformUploadsState(tp) 
			};

			// Replaces the task's UserState with the wrapper; later steps read it back and restore
			// the original before completing.
			ct.UserState = state;
			PerformUploads(_cc, ct, null);
		}

		/// <summary>
		/// Removes the task and the file entry before raising UploadCompletedArgs with the caller's
		/// own state.
		/// </summary>
		static void TransferFileComplete(Client cc, Object us, string id, IClientResult1 r) {
			cc.Site.DeleteTask(us);
			cc.Site.DelTFile(id);
			cc.Event<UploadCompletedArgs>(new UploadCompletedArgs(r, us));
		}

		/// <summary>
		/// Advances one step per call: 0 hashes the block and asks for a signature, 1 starts the
		/// PutFile run on success, 2 sends the UploadBlock report with the elapsed seconds, 3
		/// handles the ack. result carries the previous step's outcome, and Step is incremented
		/// before each request is issued.
		/// </summary>
		public static void PerformUploads(Client cc, IClientTask ct, Object result)
		{
			// retrieve state
			UploadFileState uploadFileState = (UploadFileState)ct.UserState;
			PerformUploadsState state = uploadFileState.UploadsState;
			object actualUserState = uploadFileState.ActualUserState;
			TransFile file = (TransFile) state.FileInProgress;

			int blockSize = Convert.ToInt32(file.NextBlockLength);
			string storageId = null;

			try
			{
				storageId = file.StorageID;

				if (state.Step == 0)
				{
					// prepare hash of file
					state.Step += 1;
					// Hashing reads the block window to its end, so Reset rewinds it before the
					// same window is read again.
					state.LastMD5 = MakeHash.MakeMd5HashString(state.LRStream);
					state.LRStream.Reset();

					// request signature from server
					cc.Table.Runs("Signature",true,cc.SetParameters(
							null,"Signature",file.RemoteFileName,
							state.LastMD5,file.UserName,ct
					));
					return;
				} 
				else if (state.Step == 1)
				{
					state.Step += 1;

					ISignatureResult lastSignatureResult = result as ISignatureResult;

					if (lastSignatureResult.OK)
					{
						state.StartTime = DateTime.Now;

						// The wrapper itself is passed as a parameter together with the
						// signature's target.
						TrackingObject to = cc.SetParameters(null, "PutFile", "", lastSignatureResult.Target, uploadFileState, ct);
						cc.Table.Runs("PutFile", true, to);
					}
					else
					{
						ct.UserState = actualUserState;
						TransferFileComplete(cc, actualUserState, storageId, 
							ResultMapper.GetResult(lastSignatureResult));
						// file not signed or other error - not completed
					}
					return;
				}
				else if (state.Step == 2)
				{
					state.Step += 1;

					ClientEventArgs ev = result as ClientEventArgs;
					// A cancelled run reports Cancelled; a run that wasn't cancelled but didn't
					// complete OK reports ConsoleStop.
					if (!ev.Cancelled && ev.CompletedOK)
					{
						UploadBlock uploadBlock = new UploadBlock(
							file.RemoteFileName, state.Seconds, file.NextOffset, blockSize);
						cc.Table.Runs("UploadBlock", true, 
							cc.SetParameters(null,"UploadBlock", file.UserName, uploadBlock, ct, null, null));
					}
					else // cancelled or console stop
					{
						ct.UserState = actualUserState;
						TransferFileComplete(cc, actualUserState, storageId, 
							new ClientResult(ev.Cancelled ? ResultCode.Cancelled : ResultCode.ConsoleStop));
					}

					return;
				}
				else if (state.Step == 3)
				{
					IUploadResult lastUploadResult = result as IUploadResult;

					if (lastUploadResult.OK)
					{
						// just got an ack on last upload
						state.ReportedPercent = ProgressEvents.TransferFileProgress(
							cc, actualUserState, 
							file.NextOffset + file.NextBlockLength,
							file.FileLength, state.ReportedPercent, 1.0F
						);

						// A non-positive next block size from the server ends the upload with
						// Success.
						if (lastUploadResult.BlockSize <= 0)
						{	// this is the last upload, all done

							ct.UserState = actualUserState;

							TransferFileComplete(cc, actualUserState, storageId, 
								new ClientResult(ResultCode.Success));
						}
						else
						{	// this sets new position and length - if length is 0, that's flag that this was 
							// last block
							state.Step = 0;
							file.NextOffset = lastUploadResult.Offset;
							file.NextBlockLength = lastUploadResult.BlockSize;
							file.RemoteFileName = lastUploadResult.RemoteFileName;
							// this sets the LR stream based on the Offset and BlockSize
							state.UpdateStream();
							PerformUploads(cc, ct, null);
						}
					}
					else
					{
						ct.UserState = actualUserState;
						TransferFileComplete(cc, actualUserState, storageId, 
							ResultMapper.GetResult(lastUploadResult));
					}
					return;
				}
				else if (state.Step != 4)
				{
					throw new InvalidOperationException();
				}
			}
			catch (Exception e)
			{
				// The exception is kept in a static field shared by all transfers, then the upload
				// ends with RuntimeException.
				LastException = e;
				ct.UserState = actualUserState;
				TransferFileComplete(cc, actualUserState, storageId, 
					new ClientResult(ResultCode.RuntimeException));
			}
		}
	}
}
