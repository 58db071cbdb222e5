namespace ObvoRia
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using ObvoRia.Comm;
    using ObvoRia.Comm.ZP;

    /// <summary>
    /// Base of every completion: the result and the user state the request was started with. The
    /// type name, less "Args", names the event that carries it.
    /// </summary>
    [ComVisible(false)]
    public class ClientCompletedArgs : EventArgs
    {
        internal ClientCompletedArgs(IClientResult1 cr, object us)
        {
            Result = cr;
            UserState = us;
        }

        public IClientResult1 Result { get; private set; }
        public object UserState { get; private set; }
    }

    /// <summary>
    /// completion args for use with <see cref="Courier"/>.GetStatus.
    /// </summary>
    [ComVisible(false)]
    public class GetStatusCompletedArgs : DPListCompletedArgs
    {
        internal GetStatusCompletedArgs(IClientResult1 cr, IDataPairList values, object us) : base(cr, values, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="Client"/>.GetStream; the stream was written to the
    /// tracking object's file.
    /// </summary>
    [ComVisible(false)]
    public class GetStreamCompletedArgs : ClientCompletedArgs
    {
        internal GetStreamCompletedArgs(IClientResult1 cr, ClientEventArgs e, object us) : base(cr, us) { }
    }

    /// <summary>
    /// completion args for use with <see cref="Courier"/>.InitUpload; FileID is what TransferFile takes.
    /// </summary>
    [ComVisible(false)]
    public class InitUploadCompletedArgs : ClientCompletedArgs
    {
        private readonly UploadInfo _info;

        internal InitUploadCompletedArgs(IClientResult cr, UploadInfo ui, object us) : base(cr, us)
        {
            _info = ui;
        }

        public string FileID { get { return _info.FileID; } }
        public string RecipientUrl { get { return _info.RecipientUrl; } }
    }

    /// <summary>
    /// completion args for use with <see cref="Courier"/>.SetLogin; Hash is the account hash.
    /// </summary>
    [ComVisible(false)]
    public class SetLoginCompletedArgs : ClientCompletedArgs
    {
        internal SetLoginCompletedArgs(IClientResult1 cr, byte[] hash, object us) : base(cr, us)
        {
            Hash = hash;
        }

        public byte[] Hash { get; private set; }
    }

    /// <summary>
    /// What an action hands to its completion: its result and the task it ran for.
    /// </summary>
    internal class ClientEventArgs : EventArgs
    {
        public IWZCApiResult Result { get; set; }
        public object State { get; set; }
        public bool Cancelled { get; set; }
        public bool CompletedOK { get; set; }
    }

    internal class DPListEventArgs : ClientEventArgs
    {
        public IDataPairList Data { get; set; }
    }

    internal class InitUploadEventArgs : ClientEventArgs
    {
        public FileInfo FileInfo { get; set; }
    }

    internal class PermSaltEventArgs : ClientEventArgs
    {
        public string UserName { get; set; }
        public byte[] AccountHash { get; set; }
    }
}

namespace ObvoRia.Comm.ZP
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// A completion that carries the key/value data the service sent.
    /// </summary>
    [ComVisible(false)]
    public class DPListCompletedArgs : ClientCompletedArgs
    {
        internal DPListCompletedArgs(IClientResult1 cr, IDataPairList values, object us) : base(cr, us)
        {
            Data = values;
        }

        public IDataPairList Data { get; private set; }
    }
}
