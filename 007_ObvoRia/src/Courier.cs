/*
 * Courier extends Client with upload, login, status and profile operations against a courier
 * endpoint. Each public Async method accepts the caller's user state only if it is a
 * TrackingObject and otherwise does nothing. The accepted object is filled through the overridden
 * SetParameters and handed to Table.Run under the same key string. Its constructors all lead to
 * one that lets Client load the base SHTable and then adds the Courier rows, so both sets are
 * present. The OP1–OP4 slots mean different things for each key, so callers and SetParameters must
 * agree on their order.
 */
namespace ObvoRia
{
using System;
using System.IO;
using ObvoRia.Comm;
using ObvoRia.SiteSvc;
using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class Courier : Client, ICourier, ICourierObject
    {
        /// <summary>
        /// These rows are added after the base table. "GetBase" shares the GetStatus action, and
        /// both "ReInitUpload" and "UploadBlock" map to UploadAction.
        /// </summary>
        private string[,] SHTable = 
        {
             {"SetLogin",   "PermSaltAction" },
             {"InitUpload",  "InitUploadAction" },
             {"ReInitUpload", "UploadAction"  },
             {"GetProfile",  "GetProfileAction"  },
             {"GetStatus",   "GetStatusAction" },
             {"GetBase",     "GetStatusAction"  },
             {"SetSavedLogin","SetSavedLoginAction" },
             {"TransferFile","TransferFileAction" },
             {"Signature",   "SignatureAction"  },
             {"TempSalt",     "TempSaltAction"  },
             {"XSLogin",     "LoginAction"  },
             {"UploadBlock", "UploadAction" },
             {"PutFile", "PutFileAction" }
        };

        #region Public

        public ICourier CourierObject { get { return this; } }

        #endregion

        #region Constructor
        /// <summary>
        /// A plain address is routed through URIBuilder.CourierDefAddress before being wrapped,
        /// unlike the URIBuilder overload, which uses its argument as given.
        /// </summary>
        private static URIBuilder GetURI(string url)
        {
            return new URIBuilder(URIBuilder.CourierDefAddress(url));
        }

        /// <summary>
        /// The parameterless and service-only constructors fall back to a fixed default builder.
        /// </summary>
        public Courier() : this(null) { }
        public Courier(ClientService cs) : this(cs, new URIBuilder("http://courier.example/courier/")) { }
        public Courier(ClientService cs, string url) : this(cs, GetURI(url)) { }
        public Courier(ClientService cs, URIBuilder UL) : base(cs, UL) { Table.LoadSHTable(SHTable);   }
        #endregion

        #region Events
        public event EventHandler<GetProfileCompletedArgs> GetProfileCompleted;
        public event EventHandler<InitUploadCompletedArgs> InitUploadCompleted;
        public event EventHandler<UploadCompletedArgs>     UploadCompleted;
        public event EventHandler<ReInitUploadCompletedArgs> ReInitUploadCompleted;
        public event EventHandler<SetLoginCompletedArgs>     SetLoginCompleted;
        public event EventHandler<GetStatusCompletedArgs>    GetStatusCompleted;
        #endregion

        #region Functions
        /// <summary>
        /// The Client override is not called, so only the keys below get fields and a "URI". Any
        /// other key, including "ZSLogin", leaves only the service key set.
        /// </summary>
        internal override TrackingObject SetParameters(TrackingObject to, string key, string SP1, object OP1 = null, object OP2 = null, object OP3 = null, object OP4 = null)
        {
            to = SetParameters(to, key);
            switch (key)
            {
                case "GetStatus":
                case "GetBase":
                    to.Server = SP1;
                    to.AddParam("URI", UList.StatusUri);
                    break;
                case "GetProfile":
                    to.AddParam("URI", UList.ProfileUri);
                    break;
                case "SetLogin":
                case "SetSavedLogin":
                    to.UserName = SP1;
                    to.Password = (string)OP1;
                    LastUser = to.UserName;
                    to.AddParam("URI", UList.PermSaltUri);
                    break;
                // With an empty file name, the FileInfo from OP2 is used. For example, the private
                // InitUploadAsync passes "" and the FileInfo, so FileName ends up "" and FileInfo
                // is set. OP3 is stored as "upload" even when it is null.
                case "InitUpload":
                    to.FileName =  SP1;
                    to.Delivery = OP1 as DeliveryOption;
                    if (to.FileName == null || to.FileName.Length == 0)
                        to.FileInfo = OP2 as FileInfo;
                    to.AddParam("upload", OP3);
                    to.AddParam("URI", UList.InitUploadUri);
                    break;
                // No "URI" parameter is added here; the destination list travels as "uri_list".
                // UseGenericResult is set only when OP2 is a boxed true and is never cleared.
                case "TransferFile":
                    to.FileID = SP1;
                    to.AddParam("uri_list", OP1);
                    if(OP2 is Boolean && (Boolean)OP2 == true) to.UseGenericResult = true;
                    break;
                // (string)OP1 throws if the id is not a string.
                case "ReInitUpload":
                    to.FileName = SP1;
                    to.FileID = (string)OP1;
                    if (to.FileName == null || to.FileName.Length==0)
                        to.FileInfo = OP2 as FileInfo;
                   to.AddParam("URI", UList.UploadUri);
                   break;
                case "UploadBlock":
                    to.UserName = SP1;
                    to.AddParam("upload", OP1);
                    to.AddParam("innertask", OP2);
                    to.AddParam("URI", UList.UploadUri);
                    break;
                case "Signature":
                    to.FileName = SP1;
                    to.Signature = (string)OP1;
                    to.UserName = (string)OP2;
                    to.AddParam("innertask", OP3);
                    to.AddParam("URI", UList.SignatureUri);
                    break;
                case "TempSalt":
                    to.UserName = SP1;
                    to.AddParam("innertask", OP1); to.AddParam("eventhnd", OP2);
                    to.AddParam("URI", UList.TempSaltUri);
                    break;
                case "XSLogin":
                    to.Token = SP1;
                    to.AddParam("session_id", OP1); to.AddParam("innertask", OP2); to.AddParam("eventhnd", OP3);
                    to.AddParam("URI", UList.LoginUri);
                    break;
                // The target URI comes from the caller in OP1 instead of UList.
                case "PutFile":
                    to.AddParam("URI", OP1);
                    to.AddParam("upload_fs", OP2);
                    to.AddParam("innertask", OP3);
                    break;
            }
            return to;
        }
        #endregion

        #region AsyncFuncs
        // Async things use tracking objects, other things use data objects

        private void InitUploadAsync(FileInfo fin, IDeliveryOptions opts, object us)
        {
            // Passing "" as the file name makes SetParameters take fin from OP2. opts lands in OP1
            // and is cast to DeliveryOption, so any other IDeliveryOptions implementation becomes
            // null.
            TrackingObject to = us as TrackingObject;
            if (to != null)
                Table.Run("InitUpload", true, SetParameters(to, "InitUpload", "", opts, fin));
        }

        private void ReInitUploadAsync(FileInfo fin, string id, object us)
        {
            TrackingObject to = us as TrackingObject;
            if (to != null)
                Table.Run("ReInitUpload", true, SetParameters(to,"ReInitUpload","", id, fin));
        }

        #endregion

        #region API

        public void SetProxy(string proxyAddress) { }

        public void SetTimeout(int timeoutSeconds) { }

        public void SetSavedLogin(string username, string token)
        {
            // Unlike the Async methods, this passes the raw username and token to Table.Runs with
            // false, without a tracking object.
            Table.Runs("SetSavedLogin", false, username, token);
        }

        public void SetLoginAsync(string username, string password, object us)
        {
            TrackingObject to = us as TrackingObject;
            if (to != null)
                Table.Run("SetLogin", true, SetParameters(to, "SetLogin", username, password));
        }


        public void GetStatusAsync(string server, object us)
        {
            TrackingObject to = us as TrackingObject;
            if (to != null)
                Table.Run("GetStatus", true, SetParameters(to, "GetStatus", server));
        }

        /// <summary>
        /// SetParameters is not called here, so neither ServiceKey nor a "URI" parameter is set.
        /// </summary>
        public void GetProfileAsync(object us)
        {
            TrackingObject to = us as TrackingObject;
            if (to != null)
                Table.Run("GetProfile",true, to);
        }

        /// <summary>
        /// fn is stored on the tracking object, and the upload proceeds only if the object then
        /// yields a non-null FileInfo. SetParameters later replaces FileName with "".
        /// </summary>
        public void InitUploadAsync(string fn, IDeliveryOptions opts, object us)
        {
            TrackingObject to = us as TrackingObject;
            if (to != null){  to.FileName = fn;
                FileInfo fin = to.FileInfo;
                if (fin != null)    InitUploadAsync(fin, opts, us);
            }
        }

        public void TransferFileAsync(string id, object us)
        {
            TrackingObject to = us as TrackingObject;
            if (to != null)
                Table.Run("TransferFile", true, SetParameters(to, "TransferFile", id));
        }

        /// <summary>
        /// fn is passed as the file name and id as OP1. No FileInfo is passed, so an empty fn
        /// leaves FileInfo null.
        /// </summary>
        void ICourier.ReInitUploadAsync(string fn, string id, object us)
        {
            TrackingObject to = us as TrackingObject;
            if (to != null)
                Table.Run("ReInitUpload", true, SetParameters(to, "ReInitUpload",fn,id));

        }
        #endregion
    }
}
