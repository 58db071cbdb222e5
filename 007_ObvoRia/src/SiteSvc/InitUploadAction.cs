/*
 * Starts an upload by sending a file's name, size and delivery options to the site service, then
 * reports the service's reply as an upload-start result. Execute builds the action through the
 * site's builder, using Create as the factory, and hands it to the controller. Setup writes the
 * form data and session cookie before the request is sent, and FormatResponse reads the reply's
 * storage ID, remote name, offset and block size into fields. The controller's completion callback
 * and the EventComplete subscription both lead to Complete, which registers the file with the site
 * when the start succeeded and raises InitUploadCompletedArgs. CreateResult turns those completion
 * arguments into an InitResult for the tracking object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ObvoRia.Comm;

namespace ObvoRia.SiteSvc
{
	/// <summary>
	/// Serves as both the request being run and its result: the properties below read fields that
	/// FormatResponse fills from the reply.
	/// </summary>
	internal class InitUploadAction : SessionBoundAction, IInitResult, IWZCApiResult
	{
		string _fileName;
		long _fileSize;
		Uri _u;
		long _offset;
		long _blockSize;
		string _remotefileName;
		string _storageID;
		string _recipientUrl;
		string _senderUrl;
		string _configUrl;

		#region Names
		/// <summary>
		/// Form and reply keys used by Setup and FormatResponse; SRecipient is a prefix that gets a
		/// running number appended.
		/// </summary>
		internal static class InitNames
		{
			public const string BlockSize = "blocksize";
			public const string Offset = "offset";
			public const string Elapsed = "elapsed";
			public const string Upload = "upload";
			public const string FileName = "filename";
			public const string FileSize = "filesize";
			public const string Source = "source";
			public const string Certified = "certified";
			public const string Receipt = "receipt";
			public const string Password = "passwd";
			public const string Expires = "expires";
			public const string ReceiptAddressee = "receipt_2";
			public const string MaxDownloads = "dl_limit";
			public const string Recipient = "recipient";
			public const string StorageID = "storageid";

			public const string SenderUrl = "sender_url";
			public const string ConfigUrl = "config_url";
			public const string RecipientUrl = "recipient_url";
			//Enumerate
			public const string SRecipient = "recipient#";
		}
		#endregion

		#region delivery options
		public string FileID { get { return _storageID; } }
		public string RemoteFileName { get { return _remotefileName; } }
		public string RecipientUrl { get { return _recipientUrl; } }
		public string SenderUrl { get { return _senderUrl; } }
		public string ConfigUrl { get { return _configUrl; } }
		public long BlockSize { get { return _blockSize; } }
		public long Offset { get { return _offset; } }
		/// <summary>
		/// Delivery options from the tracking object; Setup reads every flag and value it sends
		/// from here.
		/// </summary>
		IDeliveryOptions _opts;
		#endregion

		public static
		void Execute(Client cc, TrackingObject to )
		{
			InitUploadAction iua = null;
			// Registered before the FileInfo check, so the tracking object has its factories even
			// on the early failure path.
			to.ResultFactory = new ResultBuilder(CreateResult);
			to.ActionFactory = new ActionBuilder(Create);

			// With no file there is nothing to describe, so no request is sent; the call completes
			// with the failure, as below.
			if( to.FileInfo == null )
			{
				InitUploadAction.Complete(cc, new InitUploadEventArgs()
				{
					Result = new InitResultException( new FileNotFoundException()),
					State = to.Task
				});
				return;
			}

			try
			{
				iua = cc.Site.Builder.Create<InitUploadAction>(to);

				InitUploadEventArgs ifa = new InitUploadEventArgs()
				{
					FileInfo = to.FileInfo,
					Result = iua,
					State = to.Task
				};

				// The completion delegate captures ifa, so the outcome is reported with the file
				// info and task built here.
				cc.Site.Controller.Execute(to.Task, iua, cc.LastUser, delegate(object sender, EventArgs args) { iua.onComplete( ifa ); });
			}
			catch(Exception xe)
			{
				InitUploadAction.Complete(cc, new InitUploadEventArgs()
				{
					Result = new InitResultException( xe),
					State = to.Task
				});
			}
		}

		public static
		IInitResult CreateResult( ClientCompletedArgs a )
		{
			InitUploadCompletedArgs cca = a as InitUploadCompletedArgs;
			// When a is not InitUploadCompletedArgs, cca is null and the result is built without a
			// URL list.
			InitResult res = TrackingObject.CreateResult<InitResult, InitUploadCompletedArgs>(cca);
			if( cca != null )
			{
				SimpleValueList svl = new SimpleValueList();
				// Publishes the recipient URL from the reply under the single key "url".
				svl.Add( "url", cca.RecipientUrl);
				res.UriList=svl;
			}
			return res;
		}

		public static
		InitUploadAction Create( Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to )
		{
			// Takes the endpoint from the tracking object's "URI" parameter and the name and
			// length from its FileInfo, which Execute has already checked for null.
			return new InitUploadAction( cc, to.Parameter("URI") as Uri, wcr, wep, to.FileInfo.Name, to.FileInfo.Length, to.Delivery, to.Task );
		}

		internal
		InitUploadAction( Client cc, Uri u, WebCallRunner cr,WebCallExecParam wep, 
                  string Name, long Size, IDeliveryOptions opts, IClientTask ct) : base(cc, u, cr, wep, ct)
		{
			_u = u;
			_fileName = Name;
			_fileSize = Size;
            _opts = opts;

			// Routes the base class's completion event into Complete for this action's client.
			EventComplete += new EventHandler<ClientEventArgs>(EventCompleted);
		}

		protected override
		void Setup( ) 
		{
			base.Setup();

			NameValueList outList = new NameValueList(3);

			// files are always sent with everything else
			outList.Add(InitNames.FileName, _fileName);
			outList.Add(InitNames.FileSize, _fileSize.ToString());
			// Filename, filesize and source are always sent; each key after them is added only
			// when its option is set.
			outList.Add(InitNames.Source, "1");

			if (_opts.Certified)
				outList.Add(InitNames.Certified, "1");

			if (_opts.Receipt)
				outList.Add( InitNames.Receipt, "1");

			if (!string.IsNullOrEmpty(_opts.DownloadPassword) )
				outList.Add( InitNames.Password, _opts.DownloadPassword );

			// Skipped when Expires is left at DateTime.MinValue; otherwise it is sent in UTC in
			// the sortable "s" pattern.
			if (_opts.Expires > DateTime.MinValue)
				outList.Add( InitNames.Expires, _opts.Expires.ToUniversalTime().ToString("s"));

			if (!string.IsNullOrEmpty(_opts.ReceiptAddressee) )
				outList.Add( InitNames.ReceiptAddressee, _opts.ReceiptAddressee );

			if (_opts.MaxDownloads > 0)
				outList.Add( InitNames.MaxDownloads, _opts.MaxDownloads.ToString());

			IEnumerator<string> re = _opts.Recipients;
			int ir = 1;
			// Recipients are numbered from 1, so two recipients become "recipient#1" and
			// "recipient#2"; a null enumerator adds none.
			while( re != null && re.MoveNext() )
				outList.Add( InitNames.SRecipient + ir++ , re.Current );

			_param.SetFormData(outList);
			// The session cookie goes with the form so the service can tie the upload to the
			// logged-in session.
			_param.SetCookie("wzcsid", _sessionCookie, _uri);
		}

		protected override
		bool FormatResponse( SimpleValueList keys )
		{
			bool hasKeys = false;
			//base does not handle ok
			if( keys != null && !string.IsNullOrEmpty(keys[InitNames.StorageID]) &&
				!string.IsNullOrEmpty(keys[InitNames.Upload]) &&
				!string.IsNullOrEmpty(keys[InitNames.Offset]) &&
				!string.IsNullOrEmpty(keys[InitNames.BlockSize]))
			{
				// make sure that the conversions work
				if( long.TryParse(keys[InitNames.BlockSize],out _blockSize) &&
					long.TryParse(keys[InitNames.Offset], out _offset) )
				{
					// Succeeds only when all four required keys are present and both numbers
					// parse; the three URLs are copied as they are. TryParse writes _blockSize
					// even when the offset parse then fails.
					hasKeys = true;

					_storageID = keys[InitNames.StorageID];
					_remotefileName = keys[InitNames.Upload];

					_configUrl = keys[InitNames.ConfigUrl];
					_senderUrl = keys [InitNames.SenderUrl ];
					_recipientUrl = keys [InitNames.RecipientUrl];
				}
			}

			return hasKeys;
		}

		public override
		void EventCompleted(object sender, ClientEventArgs e)
		{
			Complete( _cc, (InitUploadEventArgs) e );
		}

		public static
		void Complete(Client c, InitUploadEventArgs e)
		{
			IClientTask t = c.Site.GetTask(e);
			IInitResult ifr = (IInitResult) e.Result;
			IClientResult r = ResultMapper.GetResult(ifr);

			UploadInfo ui = new UploadInfo();

			// On failure the UploadInfo stays empty and r keeps the mapped failure.
			if( ifr.OK)
			{
				ui.SetInitResult(ifr);

				// A file that started on the service but could not be added to the site is still
				// reported as a failure.
				if( !c.Site.AddTFile(e, ifr, c.LastUser) )
				{   // there was a site error in adding the task
					r = new ClientResult(ResultCode.ServiceResponseError);
				}
			}

			// The task's user state goes back to the caller with the result.
			c.Event( new InitUploadCompletedArgs(r, ui, t.UserState ));
		}

	}
}
