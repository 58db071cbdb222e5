namespace ObvoRia
{
    using System;
    using ObvoRia.Comm;

    public enum ResultCode
    {
        Success,
        /// <summary>
        /// No user name or password was given, so nothing was sent.
        /// </summary>
        NoCredentials,
        /// <summary>
        /// The service answered with an error; ServerErrorId and ServerMessage tell which.
        /// </summary>
        ServiceError,
        /// <summary>
        /// The service's answer lacked what the request needs.
        /// </summary>
        ServiceResponseError,
        RuntimeException,
        Cancelled,
        /// <summary>
        /// The transfer stopped without a cancel, e.g. a block the service did not take.
        /// </summary>
        ConsoleStop,
        /// <summary>
        /// No transfer is registered under that file id.
        /// </summary>
        NotFound
    }

    internal enum CallStatus
    {
        OK,
        Exception,
        NoCredentials,
        AppError,
        MessageError
    }

    /// <summary>
    /// Kinds of session failure a session-bound command can meet.
    /// </summary>
    internal enum SessionFailure { }

    internal interface IClientTask
    {
        object UserState { get; set; }
        void Cancel();
        event EventHandler OnCanceled;
    }

    internal interface IWZCApiResult
    {
        CallStatus Status { get; }
        bool OK { get; }
        int ServerErrorId { get; }
        string ServerMessage { get; }
        void RepresentException(Exception ex);
    }

    internal interface IResponseResult : IWZCApiResult
    {
        string Response { get; }
    }

    internal interface ICommandResult { }

    internal interface ILoginResult : IWZCApiResult
    {
        string CookieValue { get; }
    }

    internal interface ITempSaltResult : IWZCApiResult
    {
        string TemporarySalt { get; }
        string SessionID { get; }
    }

    internal interface IPermSaltResult : IWZCApiResult
    {
        string PermanentSalt { get; }
        string TemporarySalt { get; }
        string SessionID { get; }
    }

    internal interface ISignatureResult : IWZCApiResult
    {
        /// <summary>
        /// Where the signed block is put.
        /// </summary>
        Uri Target { get; }
    }

    internal interface IUploadResult : IWZCApiResult
    {
        /// <summary>
        /// The next block's size; zero or less when the file is whole.
        /// </summary>
        long BlockSize { get; }
        long Offset { get; }
        string RemoteFileName { get; }
    }

    internal interface IInitResult
    {
        bool OK { get; }
        string FileID { get; }
        string RemoteFileName { get; }
        string RecipientUrl { get; }
        long BlockSize { get; }
        long Offset { get; }
    }

    public class ClientResult : IClientResult
    {
        public ClientResult() : this(ResultCode.Success) { }

        public ClientResult(ResultCode code)
        {
            Code = code;
            ServerMessage = string.Empty;
        }

        public ResultCode Code { get; internal set; }
        public bool OK { get { return Code == ResultCode.Success; } }
        public int ServerErrorId { get; internal set; }
        public string ServerMessage { get; internal set; }

        internal void CopyFrom(IClientResult1 r)
        {
            Code = r.Code;
            ServerErrorId = r.ServerErrorId;
            ServerMessage = r.ServerMessage;
        }
    }

    internal class InitResult : ClientResult, IInitResult, IInitResult1
    {
        public string FileID { get; internal set; }
        public string RemoteFileName { get; }
        public string RecipientUrl { get; }
        public long BlockSize { get; }
        public long Offset { get; }
        public IDataPairList UriList { get; internal set; }
    }

    /// <summary>
    /// Turns what an action reports into the result a caller gets.
    /// </summary>
    internal static class ResultMapper
    {
        internal static IClientResult GetResult(IInitResult r)
        {
            InitResult ir = new InitResult();
            ir.CopyFrom(GetResult(r as IWZCApiResult));
            if (r.OK)
            {
                ir.FileID = r.FileID;
            }
            return ir;
        }

        internal static IClientResult1 GetResult(ISignatureResult r)
        {
            return GetResult((IWZCApiResult)r);
        }

        internal static IClientResult1 GetResult(IUploadResult r)
        {
            return GetResult((IWZCApiResult)r);
        }

        internal static ClientResult GetResult(IWZCApiResult r)
        {
            if (r == null)
            {
                return new ClientResult(ResultCode.RuntimeException);
            }
            ClientResult cr = new ClientResult(GetCode(r.Status));
            cr.ServerErrorId = r.ServerErrorId;
            cr.ServerMessage = r.ServerMessage ?? string.Empty;
            return cr;
        }

        static ResultCode GetCode(CallStatus status)
        {
            switch (status)
            {
                case CallStatus.OK: return ResultCode.Success;
                case CallStatus.NoCredentials: return ResultCode.NoCredentials;
                case CallStatus.AppError: return ResultCode.ServiceError;
                case CallStatus.MessageError: return ResultCode.ServiceResponseError;
                default: return ResultCode.RuntimeException;
            }
        }
    }
}
