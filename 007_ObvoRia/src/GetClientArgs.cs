using ObvoRia.Comm.YSI;



namespace ObvoRia
{
    //--------------------------------------------------------------------------
    //  Get Events

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.DownloadFile.
    /// </summary>
    public class DownloadFileYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Internal so download results can be raised but never constructed by callers; arguments
        /// go to the base unchanged.
        /// </summary>
        internal DownloadFileYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.GetItems.
    /// </summary>
    public class ItemsYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Item queries complete with the same three arguments as every other Y service call.
        /// </summary>
        internal ItemsYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.QueryCount.
    /// </summary>
    public class ItemCountYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Adds no fields; any count value must come from what the base holds.
        /// </summary>
        internal ItemCountYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.QueryInfo.
    /// </summary>
    public class ItemInfoYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Internal constructor; sr, sea and us are forwarded in order without checks here.
        /// </summary>
        internal ItemInfoYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.QueryExpiration.
    /// </summary>
    public class ItemExpirationYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Built only inside this assembly, like the other query completion types.
        /// </summary>
        internal ItemExpirationYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.QueryUser.
    /// </summary>
    public class UserInfoYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// Same base and argument order as the item queries; the user data comes through the base.
        /// </summary>
        internal UserInfoYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }
}
