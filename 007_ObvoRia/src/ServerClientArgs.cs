using System.Runtime.InteropServices;
using ObvoRia.Comm.YSI;
using ObvoRia;


namespace ObvoRia
{
    /// <summary>
    /// completion args for use with <see cref="ObvoRiaZClient"/>.ReInitUpload.
    /// </summary>
    [ComVisible(false)]
    public class ReInitUploadCompletedArgs : ClientCompletedArgs
    {
        /// <summary>
        /// Internal, so only this assembly can create it; the result and us go to the base
        /// unchanged.
        /// </summary>
        internal ReInitUploadCompletedArgs(IClientResult1 cr, object us) : base(cr, us)
        {}
    }

    /// <summary>
    /// completion args for use with <see cref="ObvoRiaZClient"/>.Upload
    /// and <see cref="ObvoRiaZClient"/>.Construct.
    /// </summary>
    [ComVisible(false)]
    public class UploadCompletedArgs : ClientCompletedArgs
    {
        /// <summary>
        /// Upload and Construct both complete with this one type, so any handler for it receives
        /// either outcome.
        /// </summary>
        internal UploadCompletedArgs(IClientResult1 cr, object us) : base(cr, us)
        {  }
    }
}
