namespace ObvoRia
{
    using System;
    using System.Collections.Generic;
    using ObvoRia.Comm;

    /// <summary>
    /// Raised with the id of the request that completed; its result is then read with that id.
    /// </summary>
    public delegate void CompletionDelegate(string eventId);

    /// <summary>
    /// Progress of the request with that id, in percent.
    /// </summary>
    public delegate void ProgressDelegate(string eventId, int percentage);

    public interface IClient { }

    public interface ICourier
    {
        void ReInitUploadAsync(string fn, string id, object us);
    }

    public interface ICourierObject { }

    public interface ICourierSvc1 { }

    public interface IYSIObject { }

    /// <summary>
    /// Key/value data a service sent back; a missing key reads as an empty string.
    /// </summary>
    public interface IDataPairList
    {
        string this[string key] { get; }
    }

    /// <summary>
    /// The options of a delivery, as a caller sets them.
    /// </summary>
    public interface IDeliveryOption1
    {
        bool Certified { get; set; }
        bool Receipt { get; set; }
        string DownloadPassword { get; set; }
        /// <summary>
        /// DateTime.MinValue for no expiry.
        /// </summary>
        DateTime Expires { get; set; }
        string ReceiptAddressee { get; set; }
        /// <summary>
        /// Zero or less for no limit.
        /// </summary>
        int MaxDownloads { get; set; }
        void AddRecipient(string address);
    }

    public interface IDeliveryOptions : IDeliveryOption1
    {
        IEnumerator<string> Recipients { get; }
    }

    public class DeliveryOption : IDeliveryOptions
    {
        private readonly List<string> _recipients = new List<string>();

        public DeliveryOption()
        {
            Expires = DateTime.MinValue;
        }

        public bool Certified { get; set; }
        public bool Receipt { get; set; }
        public string DownloadPassword { get; set; }
        public DateTime Expires { get; set; }
        public string ReceiptAddressee { get; set; }
        public int MaxDownloads { get; set; }

        public void AddRecipient(string address)
        {
            _recipients.Add(address);
        }

        public IEnumerator<string> Recipients
        {
            get { return _recipients.GetEnumerator(); }
        }
    }

    /// <summary>
    /// What a request ended with; Code is Success when it did what was asked.
    /// </summary>
    public interface IClientResult1
    {
        ResultCode Code { get; }
        bool OK { get; }
        int ServerErrorId { get; }
        string ServerMessage { get; }
    }

    public interface ICommandResult1 : IClientResult1
    {
        IDataPairList Data { get; }
    }

    public interface ILoginResult1 : IClientResult1
    {
        /// <summary>
        /// The account hash, to be handed to SetSavedLogin later in place of the password.
        /// </summary>
        string PasswordHash { get; }
    }

    public interface IInitResult1 : IClientResult1
    {
        /// <summary>
        /// The id TransferFile takes.
        /// </summary>
        string FileID { get; }
        /// <summary>
        /// "url": the recipients' link.
        /// </summary>
        IDataPairList UriList { get; }
    }

    public interface IWebCallStatus
    {
        bool IsAborted { get; }
        bool ProgressEvents { get; }
        WebCallTransmit ReportProgress { get; }
    }
}

namespace ObvoRia.Comm
{
    using System;
    using System.Net;

    /// <summary>
    /// Reports the bytes a transfer has moved so far.
    /// </summary>
    public delegate void WebCallTransmit(IWebCallStatus sender, long bytes);

    internal delegate void WebRequestHandler(WebCallRunner wcr, HttpWebRequest wr, WebCallExecParam param);

    internal delegate object ActionBuilder(Client cc, WebCallRunner wcr, WebCallExecParam wep, TrackingObject to);

    internal delegate object ResultBuilder(ClientCompletedArgs args);

    internal interface IWebCallRunner
    {
        event EventHandler<WebCallResult> CallComplete;
        void AbortTransmit();
        void RunRequest(Uri u, WebCallExecParam param);
    }

    internal interface IClientResult : IClientResult1 { }

    /// <summary>
    /// A blocking caller's stand-in for the user state: the completion hands it the result and
    /// wakes the caller.
    /// </summary>
    internal interface IEventSync
    {
        object Result { set; }
        void Signal();
    }
}

namespace ObvoRia.SiteSvc
{
    public delegate string ReadKeyDelegate(string key);
}
