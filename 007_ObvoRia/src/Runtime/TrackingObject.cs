namespace ObvoRia
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using ObvoRia.Comm;

    /// <summary>
    /// One request: what it sends, what came back, and the completion a blocking caller waits for.
    /// It is its own task, and its own user state, so a completion's UserState is the tracking
    /// object the caller passed.
    /// </summary>
    public class TrackingObject : IClientTask
    {
        private static int _lastId;
        private readonly Dictionary<string, object> _params = new Dictionary<string, object>();
        private readonly Dictionary<string, object> _results = new Dictionary<string, object>();
        private readonly ManualResetEvent _completed = new ManualResetEvent(false);
        private string _fileName;

        public TrackingObject()
        {
            Value = Interlocked.Increment(ref _lastId).ToString();
            UserState = this;
        }

        #region Task

        /// <summary>
        /// The event id of this request.
        /// </summary>
        public string Value { get; private set; }
        public object UserState { get; set; }
        public event EventHandler OnCanceled;

        public void Cancel()
        {
            EventHandler handler = OnCanceled;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        internal IClientTask Task { get { return this; } }
        internal bool IsAsync { get; set; }
        internal string ServiceKey { get; set; }
        internal ActionBuilder ActionFactory { get; set; }
        internal ResultBuilder ResultFactory { get; set; }
        internal StreamHandler ResponseHandler { get; set; }

        #endregion

        #region Request

        public string UserName { get; set; }

        /// <summary>
        /// The same value as UserName: the services name their users by e-mail address.
        /// </summary>
        public string EMail
        {
            get { return UserName; }
            set { UserName = value; }
        }

        public string Password { get; set; }
        public string Token { get; set; }
        public string FileID { get; set; }

        /// <summary>
        /// A non-empty name also gives FileInfo, the file the request reads or writes.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                if (!string.IsNullOrEmpty(value)) FileInfo = new FileInfo(value);
            }
        }

        public FileInfo FileInfo { get; set; }
        public string Signature { get; set; }
        public string SessionID { get; set; }
        public string Server { get; set; }
        public string DownloadURL { get; set; }
        public string[] UploadURL { get; set; }
        public int ServiceID { get; set; }
        public bool Guest { get; set; }
        public bool UseGenericResult { get; set; }
        public IDeliveryOptions Delivery { get; set; }

        internal void AddParam(string name, object value)
        {
            _params[name] = value;
        }

        internal object Parameter(string name)
        {
            object value;
            return _params.TryGetValue(name, out value) ? value : null;
        }

        #endregion

        #region Result

        /// <summary>
        /// The result of the last completed request, as its completion built it.
        /// </summary>
        public object EventResult { get; set; }
        public string ResultValue { get; set; }
        public string Expires { get; set; }

        internal void AddResult(string name, object value)
        {
            _results[name] = value;
        }

        public object Result(string name)
        {
            object value;
            return _results.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// A blocking run gets a stand-in user state that hands it the result.
        /// </summary>
        internal void Start(bool async)
        {
            IsAsync = async;
            EventResult = null;
            _completed.Reset();
            UserState = async ? (object)this : new EventSync(this);
        }

        internal void Signal()
        {
            _completed.Set();
        }

        internal void Wait()
        {
            _completed.WaitOne();
            UserState = this;
        }

        static TrackingObject Resolve(object us)
        {
            EventSync es = us as EventSync;
            return es != null ? es.Owner : us as TrackingObject;
        }

        /// <summary>
        /// Builds the result of a completion once, through the request's result factory (or takes
        /// the plain result), stores it in EventResult and wakes a blocking caller.
        /// </summary>
        internal static object GetResult(ClientCompletedArgs e)
        {
            TrackingObject to = Resolve(e.UserState);
            if (to == null) return null;

            if (to.UseGenericResult)
                to.EventResult = e.Result;
            else if (to.EventResult == null)
                to.EventResult = to.ResultFactory != null ? to.ResultFactory(e) : e.Result;

            if (!to.IsAsync) to.Signal();
            return to.EventResult;
        }

        internal static void SetEventResult(object us, object result, bool complete)
        {
            TrackingObject to = Resolve(us);
            if (to == null) return;
            to.EventResult = result;
            if (complete) to.Signal();
        }

        /// <summary>
        /// The result of the args when it already is a TResult, otherwise a new TResult with its
        /// code and server message.
        /// </summary>
        internal static TResult CreateResult<TResult, TArgs>(TArgs args)
            where TResult : ClientResult, new()
            where TArgs : ClientCompletedArgs
        {
            TResult result = args != null ? args.Result as TResult : null;
            if (result == null)
            {
                result = new TResult();
                if (args != null && args.Result != null) result.CopyFrom(args.Result);
            }
            return result;
        }

        sealed class EventSync : IEventSync
        {
            internal readonly TrackingObject Owner;

            internal EventSync(TrackingObject owner)
            {
                Owner = owner;
            }

            public object Result { set { Owner.EventResult = value; } }

            public void Signal()
            {
                Owner.Signal();
            }
        }

        #endregion
    }
}
