/*
 * Client wraps a ClientSite and a table of named service handlers. It turns a service key plus
 * loose arguments into a TrackingObject, runs it through the table and raises typed completion
 * events. The constructor builds the site first, then the optional handlers, then the handler
 * table loaded from SHTable, so a subclass can add its own entries through Table once base
 * construction is done. SetParameters fills fields for each key and adds a "URI" parameter taken
 * from the site's URIBuilder. Cancel and the completion path both go through TrackingObject and
 * the site's task list.
 */
namespace ObvoRia
{
    using System;
    using System.IO;
    using System.ComponentModel;
    using ObvoRia.Comm;
    using ObvoRia.SiteSvc;

    public class Client : IClient
    {
        private ClientSite _site;
        private ClientHandlers _chnds;                                                  // local service handlers
        private HandlerTable _htable;
        /// <summary>
        /// Each row pairs a service key with an action name. The same keys appear as case labels in
        /// SetParameters, so both places must use the same spelling.
        /// </summary>
        private string[,] SHTable =                                                     // NAME/serviceAction mapping for local service handlers  
        {                                                                               //
            {"GetStream",   "GetStreamAction"  },
            {"ZSLogin",     "LoginZAction"},
            {"ZSCheckIn",   "CheckInZAction" }

        };
        protected string _lastUser;

        #region Public

        public IClient ClientObject { get { return this; } }

        public string LastUser
        {
            get { return _lastUser; }
            set { _lastUser = value; }
        }

        internal ClientService Service
        {
            get { return _chnds == null ? null : _chnds.CService; }
            // Creates the handlers when none exist yet, so a service given after construction is
            // attached too.
            set { if (_chnds != null) _chnds.CService = value; else SetHandlers(value); }
        }
       #endregion

        #region Internal

        internal ClientHandlers Handlers
        {
            get { return _chnds; }
        }

        internal HandlerTable Table
        {
            get { return _htable; }
        }


        internal ClientSite Site
        {
            get { return _site; }
        }

        internal URIBuilder UList
        {
            get { return Site.Builder.UList; }
        }
        #endregion

        #region Object Methods

        /// <summary>
        /// Handlers are created only when a service is given. Otherwise Service and Handlers stay
        /// null until the Service setter supplies one.
        /// </summary>
        public Client(ClientService cs = null, URIBuilder UL=null, bool errs=false)
        {
            _site = new ClientSite(this, UL, errs);
            if (cs != null) SetHandlers(cs);
            _htable = new HandlerTable(this);
            _htable.LoadSHTable(SHTable);
        }

        #endregion

        #region Events
        public event ProgressChangedEventHandler UploadProgress;
        public event EventHandler<GetStreamCompletedArgs> GetStreamCompleted;
        public event EventHandler<LoginZCompletedArgs> LoginZCompleted;
        public event EventHandler<CheckInZCompletedArgs> CheckInZCompleted;


        /// <summary>
        /// TrackingObject.GetResult runs on the args before the event is raised. The event is
        /// chosen by the name ClientHandlers derives from the args, not by a fixed field.
        /// </summary>
        internal void Event<T>(T args) where T : ClientCompletedArgs
        {
            TrackingObject.GetResult(args);
            Events.Raise(this, args, ClientHandlers.SelectEvent<T>(this, ClientHandlers.GetEventName(args)));
        }

        internal void Event(ProgressChangedEventArgs args)
        {
            Events.Raise(this, args, UploadProgress);
        }

        public static void Write(string value)   { Console.Write(value); }

        public static void Write(string FName, string value)
        {
            StreamWriter output = File.CreateText(FName);
            output.Write(value);
            output.Close();
            output.Dispose();
        }

        public static void WriteLine(string value) { Console.WriteLine(value); }

        public static void TraceWriteLine(string value)
        {
        }

        public static IDeliveryOptions CreateDeliveryOptions()
        {
            return new DeliveryOption();
        }
        #endregion


        #region Functions


        internal TrackingObject CreateTrackingObject()
        {
            return Site.CreateTrackingObject();
        }

        internal void SetHandlers(ClientService cs)
        {
            _chnds = new ClientHandlers(cs, this);
        }

        /// <summary>
        /// A null tracking object is replaced by a new one from the site. A null or empty key
        /// leaves any existing ServiceKey as it was.
        /// </summary>
        internal virtual TrackingObject SetParameters(TrackingObject to, string key)
        {
            if (to == null) to = CreateTrackingObject();
            if (key != null && key.Length > 0) to.ServiceKey = key;
            return to;
        }

        /// <summary>
        /// For "ZSLogin", OP1 becomes the password, or null if it is not a string, and OP2 is
        /// unboxed to int, so it must be a boxed int or the cast throws. LastUser is updated as a
        /// side effect. Any other key gets only the service key.
        /// </summary>
        internal virtual TrackingObject SetParameters(TrackingObject to, string key, string SP1, object OP1 = null, object OP2 = null, object OP3 = null, object OP4 = null)
        {
            to = SetParameters(to, key);
            switch (key)
            {
                case "ZSLogin":
                    to.UserName = SP1;
                    to.Password = OP1 as string;
                    to.ServiceID = (int)OP2;
                    LastUser = to.UserName;
                    to.AddParam("URI", UList.LoginZUri);
                    break;
                case "ZSCheckIn":
                    to.SessionID = SP1;
                    to.AddParam("URI", UList.CheckInZUri);
                    break;
            }
            return to;
        }
        #endregion


        #region Task Control

        /// <summary>
        /// The result is recorded on the user state first, passing CompleteEvent, and only then is
        /// the site asked to cancel the task tied to that same object.
        /// </summary>
        public void Cancel(object us, bool CompleteEvent = false)
        {
            TrackingObject.SetEventResult(us, null, CompleteEvent);
            Site.CancelTask(us);
        }

        #endregion

    }
}
