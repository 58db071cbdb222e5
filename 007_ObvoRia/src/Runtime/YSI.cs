namespace ObvoRia.Comm.YSI
{
    using System;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Text;
    using ObvoRia.SiteSvc;
    using ObvoRia.Util;

    public enum OptionBool
    {
        /// <summary>
        /// Left out of the request.
        /// </summary>
        Null,
        True,
        False,
        /// <summary>
        /// Left out of the request.
        /// </summary>
        NotSet
    }

    public enum ItemType
    {
        Sent,
        Received
    }

    public enum ItemFilter
    {
        /// <summary>
        /// No filter: every item.
        /// </summary>
        Null,
        Active,
        Expired
    }

    public class PrepareSendParams
    {
        public string Recipients { get; set; }
        public int Files { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }
        public OptionBool VerifyIdentity { get; set; }
        public OptionBool ReturnReceipt { get; set; }
        public string Password { get; set; }
    }

    public class ItemsParams
    {
        public ItemType ItemType { get; set; }
        public ItemFilter Filter { get; set; }
        public OptionBool IncludeFileInfo { get; set; }
        public OptionBool IncludeTracking { get; set; }
        public int Page { get; set; }
        public int PageLength { get; set; }
    }

    /// <summary>
    /// What a YSI call answered: the reply's key/value pairs, and the values the calls use.
    /// </summary>
    [ComVisible(false)]
    public class ServiceResult
    {
        internal ServiceResult(string serviceName, string response, IWZCApiResult status)
        {
            Response = response ?? string.Empty;
            Result = ResultMapper.GetResult(status);
            SimpleValueList values = new SimpleValueList();
            switch (serviceName)
            {
                case "YSICommitSend":
                    DownloadURL = Response;
                    break;
                case "YSIItemExpiration":
                    Expires = Response;
                    break;
                case "YSIDownloadFile":
                    FileInfo = Response.Length > 0 ? new FileInfo(Response) : null;
                    break;
                default:
                    values = SimpleValueList.FromString(Response);
                    DownloadURL = values["downloadUrl"];
                    Expires = values[ApiNames.YSIExp];
                    UserType = values[ApiNames.YSIType];
                    UserVersion = values[ApiNames.YSIVersion];
                    break;
            }
            Values = values;
        }

        public string Response { get; private set; }
        public IClientResult1 Result { get; private set; }
        public IDataPairList Values { get; private set; }
        public string DownloadURL { get; private set; }
        public string Expires { get; private set; }
        public FileInfo FileInfo { get; private set; }
        public string UserType { get; private set; }
        public string UserVersion { get; private set; }

        /// <summary>
        /// Completes a YSI call: builds its result, lets the action store it on the tracking
        /// object, and raises the client's event of type T.
        /// </summary>
        internal static void EventCompleted<T>(Client cc, string serviceName, string response,
            Func<TrackingObject, ServiceResult, bool> setResult, ClientEventArgs e, object us = null)
            where T : YSIServiceCompletedArgs
        {
            IClientTask task = e.State as IClientTask;
            ServiceResult sr = new ServiceResult(serviceName, response, e.Result);
            setResult(task as TrackingObject, sr);
            T args = (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { sr, e, us ?? (task != null ? task.UserState : null) }, null);
            cc.Event<T>(args);
        }
    }

    /// <summary>
    /// Base of the completions of YSI calls.
    /// </summary>
    [ComVisible(false)]
    public class YSIServiceCompletedArgs : ClientCompletedArgs
    {
        internal YSIServiceCompletedArgs(ServiceResult sr, ClientEventArgs sea, object us) : base(sr.Result, us)
        {
            ServiceResult = sr;
        }

        public ServiceResult ServiceResult { get; private set; }
    }

    /// <summary>
    /// Base of the YSI actions: the reply, as a '|' separated list of its pairs, is the Response
    /// that the service's result is built from.
    /// </summary>
    internal class YSISvcAction : SiteSvcAction, IResponseResult
    {
        protected string _ServiceName;
        protected string _Response = string.Empty;
        protected string _FileName;
        protected YouSendIt _YSI;

        internal YSISvcAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam param, IClientTask task)
            : base(cc, u, runner, param, task)
        {
            ValidParameters = true;
        }

        internal bool ValidParameters { get; set; }

        public string Response
        {
            get { return _Response; }
        }

        public virtual bool SetYSIResult(TrackingObject to, ServiceResult sr)
        {
            if (to == null) return false;
            to.EventResult = sr;
            return true;
        }

        /// <summary>
        /// Writes the body of a download to the action's file.
        /// </summary>
        internal void ResponseStreamHandler(Stream input, long length)
        {
            CreateFile(_FileName, input, length);
        }
    }

    /// <summary>
    /// The request side of downloads and uploads.
    /// </summary>
    internal static class ServiceRequest
    {
        const string Boundary = "ObvoRia-YSI-upload";

        /// <summary>
        /// A download answers with the file or with a redirect to it; the redirect is left to the
        /// action. A "bytes" parameter above 0 asks for the file from that byte on.
        /// </summary>
        internal static void SetFileDownload(WebCallRunner wcr, HttpWebRequest wr, WebCallExecParam p, TrackingObject to)
        {
            wr.AllowAutoRedirect = false;
            object bytes = to != null ? to.Parameter(ApiNames.YSIBytes) : null;
            if (bytes is int && (int)bytes > 0) wr.AddRange((int)bytes);
        }

        /// <summary>
        /// Makes the request a multipart upload of the file, from where an earlier, incomplete
        /// upload stopped; returns its length. source, when given, stands for the file.
        /// </summary>
        internal static long SetRequestUpload(HttpWebRequest wr, string fileId, string fileName, Stream source, object status, object bytes)
        {
            long offset = ResumeOffset(status, bytes);
            long length = source != null ? source.Length : new FileInfo(fileName).Length;
            wr.ContentType = "multipart/form-data; boundary=" + Boundary;
            // The file is streamed as it is read, not first held in memory.
            wr.AllowWriteStreamBuffering = false;
            return Head(fileId, fileName, offset).Length + (length - offset) + Tail().Length;
        }

        /// <summary>
        /// Writes the body SetRequestUpload announced; readFile false sends the parts without the
        /// file's bytes.
        /// </summary>
        internal static void TransferFile(IWebCallStatus wcs, string fileId, string fileName, Stream ds,
            bool readFile, bool isSmallFile, object status, object bytes)
        {
            long offset = ResumeOffset(status, bytes);
            byte[] head = Head(fileId, fileName, offset);
            ds.Write(head, 0, head.Length);
            if (readFile)
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fs.Seek(offset, SeekOrigin.Begin);
                    Streams.Transfer(fs, ds, isSmallFile ? Streams.BLOCK_SIZE10 : Streams.BLOCK_SIZE32, wcs);
                }
            }
            byte[] tail = Tail();
            ds.Write(tail, 0, tail.Length);
        }

        /// <summary>
        /// An upload the service reports "incomplete" goes on from the bytes it has.
        /// </summary>
        static long ResumeOffset(object status, object bytes)
        {
            return "incomplete".Equals(status) && bytes is long ? (long)bytes : 0;
        }

        static byte[] Head(string fileId, string fileName, long offset)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("--").Append(Boundary).Append("\r\n")
              .Append("Content-Disposition: form-data; name=\"").Append(ApiNames.FileID).Append("\"\r\n\r\n").Append(fileId).Append("\r\n")
              .Append("--").Append(Boundary).Append("\r\n")
              .Append("Content-Disposition: form-data; name=\"offset\"\r\n\r\n").Append(offset).Append("\r\n")
              .Append("--").Append(Boundary).Append("\r\n")
              .Append("Content-Disposition: form-data; name=\"file\"; filename=\"").Append(Path.GetFileName(fileName)).Append("\"\r\n")
              .Append("Content-Type: application/octet-stream\r\n\r\n");
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        static byte[] Tail()
        {
            return Encoding.UTF8.GetBytes("\r\n--" + Boundary + "--\r\n");
        }
    }
}
