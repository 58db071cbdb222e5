/*
 * Exposes courier operations for login, saved login, profile, status, upload setup and file
 * transfer, most of them in three forms. The plain form runs the named command through the
 * client's HandlerTable and returns its result. The Async form starts the same command and returns
 * the tracking id, and the End form takes that id and pulls the typed result from the Site.
 * Completion args arriving from the client are dispatched to the matching Completed event through
 * Handlers.
 */
using System.Runtime.InteropServices;
using ObvoRia;
using ObvoRia.Comm;

namespace RalmeLia.Old
{
    [ComVisible(false)]
    public class CourierService : ClientService, ICourierSvc1, ObvoRia.ICourierObject
    {
        public ICourier CourierObject
        {
            get
            {
                return (ICourier)ClientObject;
            }
        }
        public CourierService()
            : base(new Courier())
        {
            ((Courier)ClientObject).Service = this;
        }
        public event CompletionDelegate SetLoginCompleted;
        public event CompletionDelegate SetSavedLoginCompleted;
        public event CompletionDelegate GetProfileCompleted;
        public event CompletionDelegate GetStatusCompleted;
        public event CompletionDelegate InitUploadCompleted;
        public event CompletionDelegate ReInitUploadCompleted;
        public event CompletionDelegate TransferFileCompleted;

        /// <summary>
        /// Each Event overload matches one completed-args type and passes it to
        /// Handlers.CompleteEvent with its own event; UploadCompletedArgs maps to
        /// TransferFileCompleted.
        /// </summary>
        public void Event(object sender, GetStatusCompletedArgs e)
        {
            Handlers.CompleteEvent(e, GetStatusCompleted);
        }

        public void Event(object sender, GetProfileCompletedArgs e)
        {
            Handlers.CompleteEvent(e, GetProfileCompleted);
        }

        public void Event(object sender, SetLoginCompletedArgs e)
        {
            Handlers.CompleteEvent(e, SetLoginCompleted);
        }

        public void Event(object sender, InitUploadCompletedArgs e)
        {
            Handlers.CompleteEvent(e, InitUploadCompleted);
        }
        public void Event(object sender, UploadCompletedArgs e)
        {
            Handlers.CompleteEvent(e, TransferFileCompleted);
        }

        public void Event(object sender, ReInitUploadCompletedArgs e)
        {
            Handlers.CompleteEvent(e, ReInitUploadCompleted);
        }

        /// <summary>
        /// Saved-login completion has no Event overload here; instead the tracking object, the
        /// result and SetSavedLoginCompleted are handed to Handlers.GetCallBack to build a
        /// WaitCallback.
        /// </summary>
        internal System.Threading.WaitCallback SetSavedLoginCallBack(TrackingObject to, ClientResult r)
        {
            return Handlers.GetCallBack(to, r, SetSavedLoginCompleted);
        }

        #region ICourier Members

        public ILoginResult1 SetLogin(string username, string password)
        {
            // False selects the non-async run; unused argument slots are padded with null, and the
            // as cast yields null if the result is not an ILoginResult1.
            TrackingObject to = Table.Run("SetLogin", false, username, password, null, null, null);
            return to.EventResult as ILoginResult1;
        }
        public string SetLoginAsync(string username, string password)
        {
            TrackingObject to = Table.Run("SetLogin", true, username, password, null, null, null);
            // Value is the id to keep: SetLoginAsync returns it, and passing it to SetLoginEnd
            // later returns the ILoginResult1.
            return to.Value;
        }
        public ILoginResult1 SetLoginEnd(string id)
        {
            return Site.ExtractResult<ILoginResult1>(id);
        }

        public IClientResult1 SetSavedLogin(string username, string hash)
        {
            // Uses the Runs overload with two string arguments instead of Run's null-padded
            // argument list.
            TrackingObject to = Table.Runs("SetSavedLogin", false, username, hash);
            return to.EventResult as ClientResult;
        }

        public string SetSavedLoginAsync(string username, string hash)
        {
            TrackingObject to = Table.Runs("SetSavedLogin", true, username, hash);
            return to.Value;
        }
        public IClientResult1 SetSavedLoginEnd(string id)
        {
            return Site.ExtractResult<IClientResult1>(id);
        }
        public IInitResult1 InitUpload(string FullPathAndFileName, IDeliveryOption1 DeliveryOpts)
        {
            TrackingObject to = Table.Run("InitUpload", false, FullPathAndFileName, DeliveryOpts, null, null, null);
            return to.EventResult as IInitResult1;
        }
        public string InitUploadAsync(string FullPathAndFileName, IDeliveryOption1 DeliveryOpts)
        {
            TrackingObject to = Table.Run("InitUpload", true, FullPathAndFileName, DeliveryOpts, null, null, null);
            return to.Value;
        }
        public IInitResult1 InitUploadEnd(string id)
        {
            return Site.ExtractResult<IInitResult1>(id);
        }

        public IClientResult1 ReInitUpload(string FileID, string FullPathAndFileName)
        {
            // The path is passed before FileID, the reverse of this method's parameter order; the
            // async form below uses the same order.
            TrackingObject to = Table.Run("ReInitUpload", false, FullPathAndFileName, FileID, null, null, null);
            return to.EventResult as IClientResult1;
        }
        public string ReInitUploadAsync(string FileID, string FullPathAndFileName)
        {
            TrackingObject to = Table.Run("ReInitUpload", true, FullPathAndFileName, FileID, null, null, null);
            return to.Value;
        }
        public IClientResult1 ReInitUploadEnd(string id)
        {
            return Site.ExtractResult<IClientResult1>(id);
        }


        public string GetStatus(string server)
        {
            // The synchronous status and base URL calls both go through Runs with an empty second
            // argument and return ResultValue as a string, whereas GetStatusAsync uses Run with
            // null padding.
            return Table.Runs("GetStatus", false, server, "").ResultValue;
        }
        public string GetBaseURL(string server)
        {
            return Table.Runs("GetBase", false, server, "").ResultValue;
        }
        public string GetStatusAsync(string server)
        {
            return Table.Run("GetStatus", true, server, null, null, null, null).Value;
        }
        public ICommandResult1 GetStatusEnd(string id)
        {
            return Site.ExtractResult<ICommandResult1>(id);
        }

        public ICommandResult1 GetProfile()
        {
            // GetProfile takes no arguments, so Run gets only the command name and the async flag.
            TrackingObject to = Table.Run("GetProfile", false);
            return to.EventResult as ICommandResult1;
        }
        public string GetProfileAsync()
        {
            TrackingObject to = Table.Run("GetProfile", true);
            return to.Value;
        }
        public ICommandResult1 GetProfileEnd(string id)
        {
            return Site.ExtractResult<ICommandResult1>(id);
        }
        public IClientResult1 TransferFile(string FileID)
        {
            TrackingObject to = Table.Run("TransferFile", false, FileID, null, null, null, null);
            return to.EventResult as IClientResult1;
        }
        public string TransferFileAsync(string FileID)
        {
            TrackingObject to = Table.Run("TransferFile", true, FileID, null, null, null, null);
            return to.Value;
        }
        public IClientResult1 TransferFileEnd(string id)
        {
            return Site.ExtractResult<IClientResult1>(id);
        }

        public IDeliveryOption1 CreateIDeliveryOptions()
        {
            // Delegates to Client's static factory; no command is run.
            return Client.CreateDeliveryOptions();
        }
        public void CancelAsync(string EventId)
        {
            // The cast throws if ClientObject is not a Courier; the id returned by an Async method
            // is looked up through Site.ReadRequest and the request found is handed to
            // Courier.Cancel.
            Courier cc = (Courier)ClientObject;
            cc.Cancel(Site.ReadRequest(EventId), false);
        }
        #endregion
    }
}
