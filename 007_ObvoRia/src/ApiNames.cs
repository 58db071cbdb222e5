/*
 * Holds the string constants the client uses to talk to its servers: URL pieces, query parameter
 * names and separators, operation names, response field keys, and header and body field names for
 * the YSI service. Some values are built from others at compile time by concatenation, while
 * others repeat the same text as literals. Because these are const, their values are copied into
 * any calling assembly when it is compiled, so changing one means rebuilding every assembly that
 * uses it.
 */
namespace ObvoRia
{
    public class ApiNames
    {
        #region URLs

        /// <summary>
        /// The scheme prefixes end at the colon and have no slashes; URIBase adds the "//" itself.
        /// </summary>
        public const string HTTPP = "http:";
        public const string HTTPSP = "https:";
        /// <summary>
        /// SetFormData in WebCall assigns this type to every form body it builds, and that body is
        /// UTF-8 text with URL-encoded values, as the charset here states.
        /// </summary>
        public const string ReqContentType = "application/x-www-form-urlencoded; charset=utf-8";

        public const string URIParam = "URI";
        public const string URIAddress = "transfer-host.example/";
        /// <summary>
        /// URIBase is HTTPP + "//" + URIAddress, so it uses the plain http scheme and ends with a
        /// slash; URIBaseC also ends with a slash, so the next segment should be appended without a
        /// leading slash.
        /// </summary>
        public const string URIBase = HTTPP + "//" + URIAddress;
        public const string URIBaseC = URIBase + "courier/";

        public const string CGISuffix = ".cgi";
        public const string ParDel = "?";
        public const string APIVerPar = "api_version";
        public const string ClientAPIPar = "client_api";
        public const string APIVerDef = "1.0";

        /// <summary>
        /// The numbered separators are different characters: the key/value forms are "=" and ":",
        /// and the value delimiters are semicolon, double quote and comma.
        /// </summary>
        public const string KVSep1 = "=";
        public const string KVSep2 = ":";
        public const string ValDel1 = ";";
        public const string ValDel2 = "\"";
        public const string ValDel3 = ",";
        /// <summary>
        /// SIStatus, ErrorStatus, StatusOperation and YSIStatus all hold "status", and salt and
        /// psalt likewise appear as both operation and value names; each role has its own constant
        /// so one can change without affecting the others.
        /// </summary>
        public const string SIStatus = "status";
        public const string SIBaseURL = "baseurl";

        public const string UploadOperation = "upload";
        public const string LoginOperation = "login";
        public const string TSaltOperation = "salt";
        public const string PSaltOperation = "psalt";
        public const string ProfileOperation = "profile";
        public const string SignatureOperation = "signature";
        public const string StatusOperation = "status";
        public const string InnerTask = "innertask";
        public const string EventHandler = "eventhnd";
        public const string UploadFS = "upload_fs";

        /// <summary>
        /// CookieName and ZSCookie are different session cookie names, so a value read under one
        /// name will not be found under the other.
        /// </summary>
        public const string CookieName = "wzcsid";

        public const string Filename = "filename";
        public const string Password = "password";
        public const string Filesize = "filesize";
        public const string SourceID = "source";
        public const string ErrorMsg = "error";
        public const string ErrorStatus = "status";
        public const string PSaltValue = "psalt";
        public const string SaltValue = "salt";
        public const string SessionID = "session_id";
        public const string EmailAddr = "emailaddr";
        public const string Success = "success";
        public const string Provider = "provider";
        public const string Pass = "pass";
        public const string Addr = "addr";
        public const string Name = "name";
        public const string Token = "authtoken";
        public const string Caste = "caste";
        public const string AcctType = "accounttype";
        public const string ServiceFileSize = "servicefilesize";
        public const string AccountFileSize = "acctmaxfilesize";
        public const string AccountAttach = "acctmaxattach";
        public const string FileID = "file_id";
        public const string URIList = "uri_list";
        public const string URL = "url";

        #endregion

        #region YouSendIt URLs

        public const string YSIPrefDev = "developer-api";
        public const string YSIPrefTest = "test-api";
        public const string YSIVer = "v2";
        public const string YSIBase = "yousendit.com";
        /// <summary>
        /// YSIBaseDev and YSIBaseTest are written out as literals rather than built from
        /// YSIPrefDev, YSIPrefTest, YSIBase and YSIVer, so editing those parts does not change
        /// them. They start with "//" and have no scheme, so one must be put in front.
        /// </summary>
        public const string YSIBaseDev = "//developer-api.yousendit.com/v2/";
        public const string YSIBaseTest = "//test-api.yousendit.com/v2/";
        public const string YSIAuth = "auth";
        public const string YSIGuest = "guest";
        /// <summary>
        /// YSIAuthGuest equals YSIAuth + "/" + YSIGuest but is written as a literal, and the same
        /// holds for YSIFileDLoad and its parts.
        /// </summary>
        public const string YSIAuthGuest = "auth/guest";
        public const string YSIItem = "item";
        public const string YSISend = "send";
        public const string YSICommit = "commit";
        public const string YSIStatus = "status";
        public const string YSIFile = "file";
        public const string YSIDLoad = "download";
        public const string YSIFileDLoad = "file/download";
        public const string YSIULoad = "upload";
        public const string YSIList = "list";
        public const string YSICount = "count";

        public const string YSIExp = "expiration";
        public const string YSIExpOr = "expirationoriginal";

        #endregion

        #region YouSendIt -- Headers

        /// <summary>
        /// HTTP header names compare case-insensitively, so lowercase entries such as date and
        /// content-type name the same headers as their capitalized forms.
        /// </summary>
        public const string YSISignature = "X-YSI-Signature";
        public const string YSIAuthorization = "Authorization";
        public const string YSIDate = "date";
        public const string YSIResource = "resource";
        public const string YSIContentType = "content-type";
        public const string YSIBytes = "bytes";

        public const string YSIRecipients = "recipients";
        public const string YSIFiles = "files";
        public const string YSISubject = "subject";
        public const string YSIMessage = "message";
        public const string YSIVerIdentity = "verifyIdentity";
        public const string YSIRetReceipt = "returnReceipt";
        public const string YSIPassword = "password";
        public const string YSIType = "type";

        public const string YSIFilter = "filter";
        public const string YSIUser = "user";
        public const string YSIVersion = "version";

        public const string YSISendNotifications = "sendEmailNotifications";

        #endregion

        #region ObvoRia URLs

        public const string ZSCGI = "cgi";
        public const string ZSBIN = "bin";
        public const string ZSAddress = "send-host.example";
        /// <summary>
        /// ZSBase evaluates to ZSAddress followed by "/cgi-bin", with no scheme and no trailing
        /// slash. ZSLogin and ZSCheckin already include ".cgi", so CGISuffix must not be added to
        /// them again.
        /// </summary>
        public const string ZSBase = ZSAddress + "/" + ZSCGI + "-" + ZSBIN;
        public const string ZSCookie = "zssid";
        public const string ZSClient = "ObvoRia-Client";
        public const string ZSLongSession = "long-session";
        public const string ZSCredentials = "credentials";
        public const string ZSUnconfirmed = "unconfirmed";
        public const string ZSSession = "session";
        public const string ZSLogin = "login.cgi";
        public const string ZSCheckin = "checkin.cgi";
        #endregion

    }
}
