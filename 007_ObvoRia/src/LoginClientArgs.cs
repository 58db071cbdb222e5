using System.Runtime.InteropServices;
using ObvoRia.Comm.ZP;
using ObvoRia.Comm.YSI;



namespace ObvoRia
{
    //--------------------------------------------------------------------------
    //  Login Events

    /// <summary>
    /// completion args for use with <see cref="ObvoRiaZClient"/>.GetProfile.
    /// </summary>
    [ComVisible(false)]
    public class GetProfileCompletedArgs : DPListCompletedArgs
    {
        /// <summary>
        /// Internal constructor; the value list reaches the base unchanged, between the result and
        /// us.
        /// </summary>
        internal GetProfileCompletedArgs(IClientResult1 cr, IDataPairList values, object us) : base(cr, values, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="ObvoRiaZClient"/>.Login.
    /// </summary>
    public class LoginZCompletedArgs : DPListCompletedArgs
    {
        /// <summary>
        /// Same argument order as the other list-based args; only code in this assembly builds it.
        /// </summary>
        internal LoginZCompletedArgs(IClientResult1 cr, IDataPairList values, object us) : base(cr, values, us) { }
    }

    /// <summary>
    /// used internally by class <see cref="ObvoRiaZClient"/>.
    /// </summary>
    public class CheckInZCompletedArgs : DPListCompletedArgs
    {
        /// <summary>
        /// Callers outside the assembly can't create check-in args; they only receive them.
        /// </summary>
        internal CheckInZCompletedArgs(IClientResult1 cr, IDataPairList values, object us) : base(cr, values, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="YSIServiceClient"/>.Login.
    /// </summary>
    public class LoginYCompletedArgs : YSIServiceCompletedArgs
    {
        /// <summary>
        /// This class sits beside the list-based login args but is built from a service result and
        /// event args.
        /// </summary>
        internal LoginYCompletedArgs(Comm.YSI.ServiceResult sr, ClientEventArgs sea, object us) : base(sr, sea, us) { }
    }
}
