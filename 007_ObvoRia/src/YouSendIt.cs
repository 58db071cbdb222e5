/*
 * Wraps a Client with one family of public Async methods per request kind: the shorter overloads
 * fill in the instance Token, and every final overload checks that the state object is a
 * TrackingObject, runs it through SetParameters and hands it to Table.Run. SetParameters stamps a
 * fresh UTC date into dts, clears UList's query parameters, copies the call's arguments onto the
 * tracking object by key, and for most keys lets UList build the query and URI. AddYSIParams then
 * records content type, date, URI and resource path and computes the Signature from that same
 * date. The constructor loads a key-to-action-name table into Table.
 */
namespace ObvoRia
{
    using System;
	using ObvoRia.SiteSvc;
	using ObvoRia.Comm.YSI;
	using ObvoRia.Comm;
    public class YouSendIt : Client, IYSIObject
    {
        /// <summary>
        /// Defaults for the constructors that take no URL; they are public and writable and are
        /// read at construction, so a change affects only instances built afterwards.
        /// </summary>
        public static string YSISERVER = URIBuilder.YSISERVER;
        public static string YSIBASE = URIBuilder.YSIBASE;


        #region Properties
            /// <summary>
            /// Exposes this instance itself through the IYSIObject interface.
            /// </summary>
            public YouSendIt YSIObject { get { return this; } }
            /// <summary>
            /// Used as the token by the shorter Async overloads; when it is null, AddYSIParams
            /// signs with an empty string in its place.
            /// </summary>
            public string Token { get; set; }
        #endregion





        /// <summary>
        /// Current UTC time in the RFC 1123 "R" pattern, ddd, dd MMM yyyy HH:mm:ss GMT;
        /// SetParameters reads it once per request into dts.
        /// </summary>
        public string DateString
        {
            get
            {
                return DateTime.UtcNow.ToString("R");
            }
        }





        /// <summary>
        /// Splits a caller's URL for URIBuilder: nurl is assigned first because declarators run
        /// left to right, then YSIDefAddress may rewrite it through ref while returning the base.
        /// </summary>
        private static URIBuilder GetURI(string url)
        {
            string nurl = url,
                   nbase = URIBuilder.YSIDefAddress(ref nurl);
            return new URIBuilder(nurl, nbase);
        }







        /// <summary>
        /// Timestamp of the request being prepared; SetParameters sets it first so the date
        /// parameter, UList's query parameters and the signature all carry the same value.
        /// </summary>
        private string dts;
        /// <summary>
        /// Pairs each request key handled by SetParameters with an action name and is loaded into
        /// Table by the constructor.
        /// </summary>
        private string[,] SHTable; 
        /// <summary>
        /// Does nothing for a null tracking object. GET gets an empty content type and other
        /// methods the form-urlencoded UTF-8 type; the resource is the URI's AbsolutePath, so any
        /// query string is left out. The signature is computed from the method, an empty string,
        /// that content type, dts, the token (empty when null) and the resource, so dts must
        /// already hold this request's date.
        /// </summary>
        private void AddYSIParams(TrackingObject to, string HTTPMethod, System.Uri uri)
        {
            if (to != null)
            {
                string cont = HTTPMethod == "GET" ? "" : "application/x-www-form-urlencoded; charset=utf-8";
                string resource = uri.AbsolutePath;

                to.AddParam("content-type", cont);
                to.AddParam("date", dts);
                to.AddParam("URI", uri);
                to.AddParam("resource", resource);

                to.Signature = UList.YSISignature(HTTPMethod, "", cont, dts, to.Token != null ? to.Token : "", resource);
            }
        }







        /// <summary>
        /// Constructor chain: no ClientService with the default server and base; a URL string is
        /// split by GetURI; the last overload passes the builder and true to Client.
        /// </summary>
        public YouSendIt() : this(null) { }
        public YouSendIt(ClientService cs) : this(cs, new URIBuilder(YSISERVER, YSIBASE)) { }
        public YouSendIt(ClientService cs, string url) : this(cs, GetURI(url)) { }
        public YouSendIt(ClientService cs, URIBuilder UL) : base(cs, UL, true)
        {
            // Eleven rows, one for each case in the SetParameters switch, so the key strings here
            // and there must stay in step.
            SHTable = new string[11, 2]{
                {"YSILogin",          "LoginYAction"}                    ,
                {"YSIPrepareSend",    "PrepareSendYAction"}              ,
                {"YSICommitSend",     "CommitSendYAction"}               ,
                {"YSIUploadFile",     "UploadFileYAction"}               ,
                {"YSIUploadStatus",   "UploadStatusYAction"}             ,
                {"YSIDownloadFile",   "DownloadFileYAction"}             ,
                {"YSIItems",          "ItemsYAction"}                    ,
                {"YSIItemCount",      "ItemCountYAction"}                ,
                {"YSIItemInfo",       "ItemInfoYAction"}                 ,
                {"YSIItemExpiration", "ItemExpirationYAction"}           ,
                {"YSIUserInfo",       "UserInfoYAction"}                 };
            Table.LoadSHTable(SHTable);
        }










        #region Events
            /// <summary>
            /// One completion event per request kind, named like the action names in SHTable.
            /// </summary>
            public event EventHandler<LoginYCompletedArgs> LoginYCompleted;
            public event EventHandler<PrepareSendYCompletedArgs> PrepareSendYCompleted;
            public event EventHandler<CommitSendYCompletedArgs> CommitSendYCompleted;
            public event EventHandler<UploadFileYCompletedArgs> UploadFileYCompleted;
            public event EventHandler<UploadStatusYCompletedArgs> UploadStatusYCompleted;
            public event EventHandler<DownloadFileYCompletedArgs> DownloadFileYCompleted;
            public event EventHandler<ItemsYCompletedArgs> ItemsYCompleted;
            public event EventHandler<ItemCountYCompletedArgs> ItemCountYCompleted;
            public event EventHandler<ItemInfoYCompletedArgs> ItemInfoYCompleted;
            public event EventHandler<ItemExpirationYCompletedArgs> ItemExpirationYCompleted;
            public event EventHandler<UserInfoYCompletedArgs> UserInfoYCompleted;
        #endregion Events















        #region SetParameters
            /// <summary>
            /// Builds the tracking object for one request: a new dts, then cleared UList query
            /// parameters so nothing carries over from the previous request, then
            /// base.SetParameters, whose result replaces to. SP1 is the email for login and the
            /// token for every other key; OP1 to OP4 vary by key and are cast directly, so a wrong
            /// type throws InvalidCastException. A key that matches no case gets only the base
            /// parameters.
            /// </summary>
            internal override TrackingObject SetParameters(TrackingObject to, string key,
                string SP1, object OP1 = null, object OP2 = null, object OP3 = null, object OP4 = null)
            {
                dts = DateString;
                UList.ResetQueryParameters();
                to = base.SetParameters(to, key);

                switch (key)
                {
                    case "YSILogin":
                        to.EMail = SP1;
                        to.Password = (string)OP1;
                        // Guest is forced true when the password is null or empty; otherwise it is
                        // OP2 converted to bool, or false when OP2 is null. For example, password
                        // "" with OP2 false gives a guest login, while password "x" with OP2 null
                        // gives a normal one.
                        to.Guest = to.Password != null && to.Password.Length > 0 ?
                            OP2 != null ? Convert.ToBoolean(OP2) : false : true;

                        UList.LoginYParameters(to.UserName, to.Password, dts, to.Guest);
                        // The guest flag picks which of the two login URIs is signed.
                        AddYSIParams(to, "GET", to.Guest ? UList.GuestLoginYUri : UList.LoginYUri);
                        break;
                    case "YSIPrepareSend":
                        to.Token = SP1;

                        // OP1 is either a ready PrepareSendParams or the recipients string, with
                        // file count, subject and message in OP2 to OP4; Convert.ToInt32 turns a
                        // null OP2 into 0 files.
                        PrepareSendParams psp = OP1 as PrepareSendParams;
                        if (psp == null)
                            psp = new PrepareSendParams()
                            {
                                Recipients = (string)OP1,
                                Files = Convert.ToInt32(OP2),
                                Subject = (string)OP3,
                                Message = (string)OP4
                            };
                        // Stored under the key itself; no UList query parameters are built for
                        // this POST.
                        to.AddParam(key, psp);
                        
                        AddYSIParams(to, "POST", UList.PrepareSendYUri);
                        break;
                    case "YSICommitSend":
                        to.Token = SP1;
                        to.FileID = (string)OP1;
                        // The notification flag is stored only when OP2 is an OptionBool, and
                        // generic results are switched on only when OP3 is a boxed true; any other
                        // value is ignored.
                        if (OP2 is OptionBool)
                            to.AddParam("sendEmailNotifications", OP2);
                        if (OP3 is bool)
                            if ((bool)OP3)
                                to.UseGenericResult = true;

                        AddYSIParams(to, "POST", UList.CommitSendYUri(to.FileID));
                        break;
                    case "YSIItemInfo":
                        to.Token = SP1;
                        to.FileID = (string)OP1;
                        // As with CommitSend, only a boxed true in OP2 switches to the generic
                        // result.
                        if (OP2 is bool)
                            if ((bool)OP2)
                                to.UseGenericResult = true;

                        UList.ItemInfoYParameters(dts);
                        AddYSIParams(to, "GET", UList.ItemInfoYUri(to.FileID));
                        break;
                    case "YSIUploadStatus":
                        to.Token = SP1;
                        // Wrapped as a one-element array; index 0 is what UList and the signature
                        // use.
                        to.UploadURL = new string[1] { (string)OP1 };

                        UList.UploadStatusYParameters(to.UploadURL[0], dts);
                        AddYSIParams(to, "GET", UList.UploadStatusYUri);
                        break;
                    case "YSIItems":
                        to.Token = SP1;
                        // When OP1 is not an ItemsParams, each field is taken from OP1 to OP4 only
                        // if it has the exact type, so other values leave the ItemsParams
                        // defaults; Page and PageLength are never set on this path.
                        ItemsParams ip = OP1 as ItemsParams;
                        if (ip == null)
                        {
                            ip = new ItemsParams();
                            if (OP1 is ItemType)
                                ip.ItemType = (ItemType)OP1;
                            if (OP2 is ItemFilter)
                                ip.Filter = (ItemFilter)OP2;
                            if (OP3 is OptionBool)
                                ip.IncludeFileInfo = (OptionBool)OP3;
                            if (OP4 is OptionBool)
                                ip.IncludeTracking = (OptionBool)OP4;
                        }
                        to.AddParam(key, ip);

                        // Reads back the parameter just stored under YSIItems to build the query.
                        UList.ItemsYParameters(to.Parameter("YSIItems") as ItemsParams, dts);
                        AddYSIParams(to, "GET", UList.ItemsYUri);
                        break;
                    case "YSIItemCount":
                        to.Token = SP1;
                        // Values of the wrong type fall back to the zero enum value; for example,
                        // a boxed int 3 is not an ItemType and gives 0.
                        ItemType it = OP1 is ItemType ? (ItemType)OP1 : 0;
                        ItemFilter ift = OP2 is ItemFilter ? (ItemFilter)OP2 : 0;
                        to.AddParam("type", it);
                        to.AddParam("filter", ift);

                        UList.ItemCountYParameters(it, ift, dts);
                        AddYSIParams(to, "GET", UList.ItemCountYUri);
                        break;
                    case "YSIItemExpiration":
                        to.Token = SP1;
                        to.FileID = (string)OP1;
                        // OP2 is stored as given, a boxed int when it comes from
                        // ItemExpirationAsync; unlike the GET keys, no UList query parameters are
                        // built.
                        to.AddParam("expiration", OP2);

                        AddYSIParams(to, "POST", UList.ItemExpYUri(to.FileID));
                        break;
                    case "YSIDownloadFile":
                        to.Token = SP1;
                        to.DownloadURL = (string)OP1;
                        to.FileName = (string)OP2;
                        to.Password = (string)OP3;
                        to.AddParam("bytes", OP4);

                        // Query parameters are set even without a URL, but with a null or empty
                        // DownloadURL no URI, date or signature is added.
                        UList.DownloadFileYParameters(to.Password, dts);
                        if (to.DownloadURL != null && to.DownloadURL.Length > 0)
                            AddYSIParams(to, "GET", UList.DownloadFileYUri(to.DownloadURL));
                        break;
                    case "YSIUploadFile":
                        to.Token = SP1;
                        to.FileID = (string)OP1;
                        to.UploadURL = new string[1] { (string)OP2 };
                        to.FileName = (string)OP3;
                        if (OP4 is bool)
                            if ((bool)OP4)
                                to.UseGenericResult = true;

                        // Only a non-empty upload URL is signed, and it is used directly as an
                        // absolute Uri rather than through UList; a relative or malformed string
                        // makes the Uri constructor throw.
                        if (to.UploadURL[0] != null && to.UploadURL[0].Length > 0)
                            AddYSIParams(to, "POST", new Uri(to.UploadURL[0]));
                        break;
                    case "YSIUserInfo":
                        to.Token = SP1;
                        to.EMail = (string)OP1;

                        UList.UserYParameters(to.EMail, dts);
                        AddYSIParams(to, "GET", UList.UserYUri);
                        break;
                }

                // Returns whatever base.SetParameters produced, with the key's fields added.
                return to;
            }
        #endregion SetParameters







        #region Login
            /// <summary>
            /// Guest login with an empty password; the empty password alone already makes
            /// SetParameters choose guest.
            /// </summary>
            public void LoginAsync(string username, object us)
            {
                LoginAsync(username, "", true, us);
            }
            /// <summary>
            /// Passes guest as false, which SetParameters still turns to true when the password is
            /// empty.
            /// </summary>
            public void LoginAsync(string username, string password, object us)
            {
                LoginAsync(username, password, false, us);
            }
            /// <summary>
            /// A state object that is not a TrackingObject is ignored without error and nothing
            /// runs; the same check guards every final Async overload below.
            /// </summary>
            public void LoginAsync(string username, string password, bool guest, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSILogin", username, password, guest), 0);
            }
        #endregion Login





        #region PrepareSend
            public void PrepareSendAsync(string recipients, int files, string subject, string message,
                bool ver_identity, bool ret_receipt, string password, object us)
            {
                // The two bools become explicit OptionBool values, and the request uses the
                // instance Token.
                PrepareSendParams psp = new PrepareSendParams()
                {
                    Recipients = recipients,
                    Files = files,
                    Subject = subject,
                    Message = message,
                    VerifyIdentity = ver_identity ? OptionBool.True : OptionBool.False,
                    ReturnReceipt = ret_receipt ? OptionBool.True : OptionBool.False,
                    Password = password,
                };
                PrepareSendAsync(Token, psp, us);
            }
            public void PrepareSendAsync(PrepareSendParams psp, object us)
            {
                PrepareSendAsync(Token, psp, us);
            }
            /// <summary>
            /// A null psp still goes through: SetParameters then builds a PrepareSendParams with
            /// null strings and 0 files.
            /// </summary>
            public void PrepareSendAsync(string token, PrepareSendParams psp, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSIPrepareSend", token, psp), 0);
            }
        #endregion PrepareSend








        #region CommitSend
            /// <summary>
            /// Only the token and id are passed, so SetParameters sees OP2 and OP3 as null and sets
            /// neither the notification flag nor generic results.
            /// </summary>
            public void CommitSendAsync(string id, object us)
            {
                CommitSendAsync(Token, id, us);
            }
            public void CommitSendAsync(string token, string id, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSICommitSend", token, id), 0);
            }





            /// <summary>
            /// OP2 stays null here, so these overloads never request generic results.
            /// </summary>
            public void ItemInfoAsync(string id, object us)
            {
                ItemInfoAsync(Token, id, us);
            }
            public void ItemInfoAsync(string token, string id, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSIItemInfo", token, id), 0);
            }
        #endregion CommitSend








        #region UploadStatus
            /// <summary>
            /// url is the upload URL whose status is queried; it reaches SetParameters as OP1.
            /// </summary>
            public void UploadStatusAsync(string url, object us)
            {
                UploadStatusAsync(Token, url, us);
            }
            public void UploadStatusAsync(string token, string url, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSIUploadStatus", token, url), 0);
            }
        #endregion UploadStatus









        #region Items
            public void ItemsAsync(ItemType type, ItemFilter filter,
                OptionBool inc_file_info, OptionBool inc_tracking, int page, int plen, object us)
            {
                // Page and PageLength are set only on this path; the fallback inside SetParameters
                // leaves them unset.
                ItemsParams ip = new ItemsParams()
                {
                    ItemType = type,
                    Filter = filter,
                    IncludeFileInfo = inc_file_info,
                    IncludeTracking = inc_tracking,
                    Page = page,
                    PageLength = plen
                };
                ItemsAsync(Token, ip, us);
            }
            public void ItemsAsync(ItemsParams ip, object us)
            {
                ItemsAsync(Token, ip, us);
            }
            public void ItemsAsync(string token, ItemsParams ip, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSIItems", token, ip), 0);
            }
        #endregion Items









        #region ItemCount
            /// <summary>
            /// type and filter arrive as their own enum types, so SetParameters keeps them instead
            /// of falling back to 0.
            /// </summary>
            public void ItemCountAsync(ItemType type, ItemFilter filter, object us)
            {
                ItemCountAsync(Token, type, filter, us);
            }
            public void ItemCountAsync(string token, ItemType type, ItemFilter filter, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSIItemCount", token, type, filter), 0);
            }
        #endregion ItemCount







        #region ItemExpiration
            /// <summary>
            /// exp is boxed as an int and stored unchanged as the expiration parameter.
            /// </summary>
            public void ItemExpirationAsync(string id, int exp, object us)
            {
                ItemExpirationAsync(Token, id, exp, us);
            }
            public void ItemExpirationAsync(string token, string id, int exp, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSIItemExpiration", token, id, exp), 0);
            }
        #endregion ItemExpiration





        #region DownloadFile
            /// <summary>
            /// The shorter overloads default to a null password and 0 for bytes, and use the
            /// instance Token.
            /// </summary>
            public void DownloadFileAsync(string url, string fn, object us)
            {
                DownloadFileAsync(Token, url, fn, (string)null, 0, us);
            }
            public void DownloadFileAsync(string url, string fn, string password, object us)
            {
                DownloadFileAsync(Token, url, fn, password, 0, us);
            }
            public void DownloadFileAsync(string url, string fn, string password, int bytes, object us)
            {
                DownloadFileAsync(Token, url, fn, password, bytes, us);
            }
            /// <summary>
            /// The four arguments after the token map in order to OP1 through OP4 in SetParameters:
            /// URL, file name, password, bytes.
            /// </summary>
            public void DownloadFileAsync(string token, string url, string fn, string password, int bytes, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSIDownloadFile", token, url, fn, password, bytes), 0);
            }
        #endregion DownloadFile







        #region UploadFile
            /// <summary>
            /// fn goes in as OP3 and OP4 is not passed, so generic results are never requested from
            /// here.
            /// </summary>
            public void UploadFileAsync(string id, string url, string fn, object us)
            {
                UploadFileAsync(Token, id, url, fn, us);
            }
            /// <summary>
            /// An empty url leaves the request unsigned, because SetParameters signs only a
            /// non-empty upload URL.
            /// </summary>
            public void UploadFileAsync(string token, string id, string url, string fn, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSIUploadFile", token, id, url, fn), 0);
            }
        #endregion UploadFile







        #region UserInfo
            /// <summary>
            /// The email to look up travels as OP1, with the instance Token sent as the token.
            /// </summary>
            public void UserInfoAsync(string email, object us)
            {
                UserInfoAsync(Token, email, us);
            }
            public void UserInfoAsync(string token, string email, object us)
            {
                TrackingObject t = us as TrackingObject;
                if (t != null)
                    Table.Run(SetParameters(t, "YSIUserInfo", token, email), 0);
            }
        #endregion UserInfo
    }
}
