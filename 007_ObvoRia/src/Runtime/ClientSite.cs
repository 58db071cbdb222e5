namespace ObvoRia
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ObvoRia.Comm;
    using ObvoRia.SiteSvc;

    /// <summary>
    /// A client's running state: its call builder and session controller, the requests under way
    /// by event id, their results until they are read, their tasks, and the files being sent.
    /// </summary>
    internal class ClientSite
    {
        private readonly object _lock = new object();
        private readonly TaskControl _tasks = new TaskControl();
        private readonly Dictionary<string, TrackingObject> _requests = new Dictionary<string, TrackingObject>();
        private readonly Dictionary<string, object> _results = new Dictionary<string, object>();
        private readonly Dictionary<string, TransFile> _files = new Dictionary<string, TransFile>();

        /// <summary>
        /// Without a builder of its own a client talks to the send host, whose scripts sit under
        /// cgi-bin.
        /// </summary>
        internal ClientSite(Client cc, URIBuilder ul, bool errs)
        {
            if (ul == null)
            {
                ul = new URIBuilder() { URIServer = "", URIBase = ApiNames.ZSAddress, URIVersion = ApiNames.ZSCGI + "-" + ApiNames.ZSBIN };
            }
            Builder = new HttpCallBuilder(cc, ul, errs);
            Controller = new SessionControls(cc, Builder);
        }

        internal HttpCallBuilder Builder { get; private set; }
        internal SessionControls Controller { get; private set; }

        internal TrackingObject CreateTrackingObject()
        {
            return new TrackingObject();
        }

        #region Requests and results

        internal void AddRequest(TrackingObject to)
        {
            lock (_lock) _requests[to.Value] = to;
            _tasks.AddTask(to);
        }

        internal void RemoveRequest(TrackingObject to)
        {
            lock (_lock) _requests.Remove(to.Value);
            _tasks.DeleteTask(to);
        }

        /// <summary>
        /// The request started under the event id, or null.
        /// </summary>
        internal object ReadRequest(string id)
        {
            TrackingObject to;
            lock (_lock) return id != null && _requests.TryGetValue(id, out to) ? to : null;
        }

        internal void AddResult(string id, object r)
        {
            lock (_lock) _results[id] = r;
        }

        /// <summary>
        /// The result stored under the event id, once: reading it ends the request.
        /// </summary>
        internal T ExtractResult<T>(string id)
        {
            object r;
            lock (_lock)
            {
                if (!_results.TryGetValue(id, out r)) return default(T);
                _results.Remove(id);
                _requests.Remove(id);
            }
            return r is T ? (T)r : default(T);
        }

        internal void CancelTask(object us)
        {
            _tasks.CancelTask(us);
        }

        internal void DeleteTask(object us)
        {
            _tasks.DeleteTask(us);
        }

        internal IClientTask GetTask(InitUploadEventArgs e)
        {
            return e.State as IClientTask;
        }

        /// <summary>
        /// The caller's result of an action's completion, and the task it ran for.
        /// </summary>
        internal IClientResult1 ProcessArgs(ClientEventArgs e, ref IClientTask t)
        {
            t = e.State as IClientTask;
            return ResultMapper.GetResult(e.Result);
        }

        #endregion

        #region Files in transfer

        /// <summary>
        /// Registers the file a service accepted under its storage id, opened for reading from the
        /// offset and block size the service gave; false when it cannot be opened.
        /// </summary>
        internal bool AddTFile(InitUploadEventArgs e, IInitResult r, string user)
        {
            try
            {
                TransFile tf = new TransFile()
                {
                    fileStream = e.FileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite),
                    FileLength = e.FileInfo.Length,
                    NextOffset = r.Offset,
                    NextBlockLength = r.BlockSize,
                    RemoteFileName = r.RemoteFileName,
                    StorageID = r.FileID,
                    UserName = user
                };
                DelTFile(r.FileID);
                lock (_lock) _files[r.FileID] = tf;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True with the file when it is registered; otherwise false with the code to report.
        /// </summary>
        internal bool CheckInProgress(string id, ref TransFile tp, ref ResultCode? t)
        {
            lock (_lock)
            {
                if (id != null && _files.TryGetValue(id, out tp)) return true;
            }
            t = ResultCode.NotFound;
            return false;
        }

        internal void DelTFile(string id)
        {
            TransFile tf;
            lock (_lock)
            {
                if (id == null || !_files.TryGetValue(id, out tf)) return;
                _files.Remove(id);
            }
            tf.fileStream.Close();
        }

        #endregion
    }

    /// <summary>
    /// A file being sent in blocks: where the next block starts, how long it is, and the name the
    /// service gave the upload.
    /// </summary>
    internal class TransFile
    {
        public Stream fileStream;
        public long FileLength { get; set; }
        public long NextOffset { get; set; }
        public long NextBlockLength { get; set; }
        public string RemoteFileName { get; set; }
        public string StorageID { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// The report of one block sent: the upload, the seconds its put took, and where it lay.
    /// </summary>
    internal class UploadBlock
    {
        internal UploadBlock(string remoteFileName, int seconds, long offset, int blockSize)
        {
            RemoteFileName = remoteFileName;
            Seconds = seconds;
            Offset = offset;
            BlockSize = blockSize;
        }

        public string RemoteFileName { get; private set; }
        public int Seconds { get; private set; }
        public long Offset { get; private set; }
        public int BlockSize { get; private set; }
    }

    /// <summary>
    /// What the service answered to an InitUpload.
    /// </summary>
    internal class UploadInfo
    {
        public string FileID { get; private set; }
        public string RecipientUrl { get; private set; }

        internal void SetInitResult(IInitResult r)
        {
            FileID = r.FileID;
            RecipientUrl = r.RecipientUrl;
        }
    }
}
