/*
 * One action serves two service keys. For "UploadBlock", Execute runs the action through the site
 * controller on the transfer task, and on completion TransferFileAction.PerformUploads continues
 * with it; Setup then posts the finished block's remote name, elapsed seconds, offset and size.
 * For any other key, the action runs on the tracking object's own task as the last user and posts
 * the storage id, file name and file size. On completion it re-registers the file with the site
 * before raising ReInitUploadCompletedArgs. Both paths read back the same remote name, offset and
 * block size.
 */
namespace ObvoRia.SiteSvc
{
    using System;
    using ObvoRia.Comm;

    /// <summary>
    /// The upload script, for two keys. UploadBlock reports a block that was put and learns where
    /// the next one goes (a block size of 0 when the file is whole); the transfer goes on with the
    /// answer. ReInitUpload asks where an interrupted upload stands and registers the file again,
    /// so TransferFile resumes there.
    /// </summary>
    internal class UploadAction : SessionBoundAction, IUploadResult, IInitResult, IWZCApiResult
    {
        private readonly string _key;
        private readonly UploadBlock _block;
        private readonly string _fileID;
        private readonly System.IO.FileInfo _fileInfo;
        /// <summary>
        /// These three fields are filled only by FormatResponse, from the latest reply.
        /// </summary>
        private long _offset;
        private long _blockSize;
        private string _remoteFileName;

        public static void Execute(Client cc, TrackingObject to)
        {
            to.ActionFactory = Create;
            // The key comparison is exact; any other key takes the re-init path below.
            if (to.ServiceKey == "UploadBlock")
            {
                IClientTask transfer = to.Parameter(ApiNames.InnerTask) as IClientTask;
                UploadAction ub = cc.Site.Builder.Create<UploadAction>(to);
                cc.Site.Controller.Execute(transfer, ub, to.UserName, (sender, e) =>
                {
                    TransferFileAction.PerformUploads(cc, transfer, ub);
                });
                return;
            }

            UploadAction a = cc.Site.Builder.Create<UploadAction>(to);
            // This path runs as cc.LastUser, whereas the block path runs as to.UserName.
            cc.Site.Controller.Execute(to.Task, a, cc.LastUser, (sender, e) =>
            {
                // The result starts out as the outcome of the call itself; the registration step
                // below can only turn a success into an error.
                ClientResult r = ResultMapper.GetResult((IWZCApiResult)a);
                InitUploadEventArgs ie = new InitUploadEventArgs() { FileInfo = a._fileInfo, Result = a, State = to.Task };
                // The file is registered only when the call succeeded. If registration fails, the
                // result becomes ServiceResponseError.
                if (a.OK && !cc.Site.AddTFile(ie, a, cc.LastUser))
                {
                    r = new ClientResult(ResultCode.ServiceResponseError);
                }
                cc.Event(new ReInitUploadCompletedArgs(r, to.UserState));
            });
        }

        public static UploadAction Create(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to)
        {
            return new UploadAction(cc, to.Parameter("URI") as Uri, wcr, wep, to.ServiceKey,
                to.Parameter(ApiNames.UploadOperation) as UploadBlock, to.FileID, to.FileInfo, to.Task);
        }

        internal UploadAction(Client cc, Uri u, WebCallRunner wcr, WebCallExecParam wep, string key,
            UploadBlock block, string fileID, System.IO.FileInfo fileInfo, IClientTask ct)
            : base(cc, u, wcr, wep, ct)
        {
            _key = key;
            _block = block;
            _fileID = fileID;
            _fileInfo = fileInfo;
        }

        protected override void Setup()
        {
            base.Setup();
            NameValueList outList = new NameValueList(4);
            if (_key == "UploadBlock")
            {
                // _block must be set on this path, because all four fields are read from it.
                outList.Add(InitUploadAction.InitNames.Upload, _block.RemoteFileName);
                outList.Add(InitUploadAction.InitNames.Elapsed, _block.Seconds.ToString());
                outList.Add(InitUploadAction.InitNames.Offset, _block.Offset.ToString());
                outList.Add(InitUploadAction.InitNames.BlockSize, _block.BlockSize.ToString());
            }
            else
            {
                // _fileInfo must be set on this path. Reading Length on a file that does not exist
                // throws FileNotFoundException.
                outList.Add(InitUploadAction.InitNames.StorageID, _fileID);
                outList.Add(InitUploadAction.InitNames.FileName, _fileInfo.Name);
                outList.Add(InitUploadAction.InitNames.FileSize, _fileInfo.Length.ToString());
            }
            _param.SetFormData(outList);
            // The session cookie is attached for both keys after the form data is set.
            _param.SetCookie(ApiNames.CookieName, _sessionCookie, _uri);
        }

        protected override bool FormatResponse(SimpleValueList keys)
        {
            _remoteFileName = keys[InitUploadAction.InitNames.Upload];
            // Offset and block size must both parse as long values. The remote name is required
            // only when the block size is positive. For example, offset 1048576 with block size 0
            // and no name is accepted, while block size 524288 with no name is rejected.
            return long.TryParse(keys[InitUploadAction.InitNames.Offset], out _offset)
                && long.TryParse(keys[InitUploadAction.InitNames.BlockSize], out _blockSize)
                && (_blockSize <= 0 || !string.IsNullOrEmpty(_remoteFileName));
        }

        public long BlockSize { get { return _blockSize; } }
        public long Offset { get { return _offset; } }
        public string RemoteFileName { get { return _remoteFileName; } }
        public string FileID { get { return _fileID; } }
        /// <summary>
        /// This action never supplies a recipient URL.
        /// </summary>
        public string RecipientUrl { get { return string.Empty; } }
    }
}
