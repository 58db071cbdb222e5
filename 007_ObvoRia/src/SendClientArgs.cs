using ObvoRia.Comm.ZP;
using ObvoRia.Comm.YSI;


namespace ObvoRia
{
    //--------------------------------------------------------------------------
    //  Send Events

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.PrepareSend.
    /// </summary>
    public class PrepareSendYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Internal; sr, sea and us reach the base in this order, the same for every Y completion
        /// type.
        /// </summary>
        internal PrepareSendYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.Finalize.
    /// </summary>
    public class CommitSendYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Commit args are created only inside this assembly, like the prepare args before them.
        /// </summary>
        internal CommitSendYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.UploadFile.
    /// </summary>
    public class UploadFileYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Arguments go to the base unchanged; this type adds no state of its own.
        /// </summary>
        internal UploadFileYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.UploadStatus.
    /// </summary>
    public class UploadStatusYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Status completions share the upload base shape, so one handler signature serves both.
        /// </summary>
        internal UploadStatusYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }
}
