/*
 * Holds the settings for one HTTP call, the record of its outcome and helpers for cookies. A
 * caller fills a WebCallExecParam: Init or LoadHeaders merges headers, SetFormData turns
 * name/value pairs into a URL-encoded body and sets its length and content type, and SetCookie
 * installs a new container. HttpMethod is worked out from the body length and the send flags.
 * WebCallResult holds the status, headers, cookies, body and failure flags, and GetCookieValue
 * looks up a response cookie by name.
 */
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Text;

namespace ObvoRia.Comm
{
    public class WebCallExecParam
    {
        /// <summary>
        /// FormatKey cuts a form key at its first "#", so keys such as "to#1" and "to#2" are both
        /// sent as "to".
        /// </summary>
        public const string Supress = "#";
        enum HttpMethodName { GET, PUT, POST };

        // client side tweaking
        internal bool ExpectCookie { get; set; }
        internal int Timeout { get; set; }
        internal int ReadWriteTimeout { get; set; }
        internal int BlockSize { get; set; }

        internal long RequestLength { get; set; }
        internal Stream StreamToSend { get; set; }
        internal string RequestContentType { get; set; }
        internal CookieContainer cookieContainer { get; set; }
        internal bool SendData { get; set; }
        internal bool SendDataViaPut { get; set; }
        internal bool DisableBuffer { get; set; }
        internal WebHeaderCollection RequestHeaders { get; set; }
        internal WebCallTransmit TransmitProgress { get; set; }
        internal WebRequestHandler RequestSetup { get; set; }

        internal string HttpMethod
        {
            // GET is chosen only when RequestLength is 0 and SendData is false; any other case
            // gives PUT or POST. For example, length 0 with SendData true and SendDataViaPut false
            // gives POST.
            get
            {
                if (RequestLength == 0 && SendData == false)
                {
                    return HttpMethodName.GET.ToString();
                }
                if ( SendDataViaPut)
                {
                    return HttpMethodName.PUT.ToString();
                }
                else
                {
                    return HttpMethodName.POST.ToString();
                }
            }
        }

        private string FormatKey(string Key)
        {
            int p;
            p = Key.IndexOf(Supress);
            // With no "#", p is -1 and the key is kept whole. A "#" at index 0 also keeps the
            // whole key, because cutting there would leave an empty name. "a#b" becomes "a".
            if ( p <= 0)
            {
                return Key;
            }
            else
            {
                return Key.Substring(0, p);
            }
        }
        internal WebCallExecParam()
        {
            DisableBuffer = false;
        }

        /// <summary>
        /// The indexer overwrites existing values, so a later duplicate key replaces an earlier
        /// one. The return value is true if the collection holds any header, including headers
        /// loaded before this call. Null headers leave the collection unchanged.
        /// </summary>
        internal bool LoadHeaders(NameValueList headers)
        {
            if (RequestHeaders == null)
            {
                RequestHeaders = new WebHeaderCollection();
            }
            if (headers != null)
            {
                foreach (var kvp in headers)
                {
                    RequestHeaders[kvp.Key] = kvp.Value;
                }
            }
            return RequestHeaders.Count > 0;
        }

        internal bool Init(NameValueList headers, int clen, Stream stream)
        {
            bool ReturnVal;
            // Length and stream are stored without checking that they agree, and a later
            // SetFormData replaces both.
            ReturnVal = LoadHeaders(headers);
            RequestLength = clen;
            StreamToSend = stream;
            return ReturnVal;
        }

        internal void SetCookie()
        {
            // Both overloads replace the current container, which drops any cookies set earlier.
            cookieContainer = Cookies.SetContainer();
        }
        internal void SetCookie(string cookieName, string value, Uri uri)
        {
           cookieContainer = Cookies.SetCookie(cookieName, value, uri);
        }
        internal void SetFormData(NameValueList nvc)
        {
            // An empty list returns at once and leaves the stream, length and content type as they
            // were.
            if (nvc.Count == 0)
            {
                return;
            }

            var fs = new MemoryStream();
            // UTF8Encoding(false) writes no byte-order mark, so the body starts at the first key.
            var streamWriter = new StreamWriter(fs, new UTF8Encoding(false));

            int i = 0;
            foreach (var kvp in nvc)
            {
                // The "&" goes before every pair except the first. Only values are encoded:
                // {a:"1", b:"x y"} gives "a=1&b=x+y".
                if (i++ > 0)
                {
                    streamWriter.Write("&");
                }

                streamWriter.Write(FormatKey(kvp.Key));
                streamWriter.Write("=");
                streamWriter.Write(HttpUtility.UrlEncode(kvp.Value));
            }
            // Flush must come before reading Length, or buffered text would be left out. The
            // stream is then rewound so the reader starts at byte 0. Disposing streamWriter would
            // also close fs.
            streamWriter.Flush();
            fs.Seek(0, SeekOrigin.Begin);
            StreamToSend = fs;
            // Convert.ToInt32 throws OverflowException for a body larger than int.MaxValue bytes.
            RequestLength = Convert.ToInt32(fs.Length);
            RequestContentType = ApiNames.ReqContentType;
        }
    }

    internal class WebCallResult : EventArgs
    {
        public Exception UnknownException{ get; set; }
        public bool HadResponseBody
        { 
            get
            { 
                // A ContentLength of zero or below counts as no body.
                return ContentLength > 0;
            }
        }
        public long ContentLength { get; set; }
        public MemoryStream ResponseStream { get; set; }
        public StreamReader BodyTextReader { get; set; }

        public HttpStatusCode? ResponseStatusCode{ get; set; }
        public CookieCollection ResponseCookies { get; set; }
        public WebHeaderCollection ResponseHeaders{ get; set; }

        public bool ConnectFailed{ get; set; }
        public bool ContinueWaitTimeout{ get; set; }
        public bool TransmitFailed{ get; set; }
        public bool WasAborted{ get; set; }
        public WebExceptionStatus WebExceptionStatus{ get; set; }
        public Exception exception{ get; set; }
        internal WebCallResult()
        {
            BodyTextReader = null;
            ConnectFailed = false;
            ContinueWaitTimeout = false;
            TransmitFailed = false;
        }

        /// <summary>
        /// An empty string is returned when the collection is null or the cookie is missing, which
        /// looks the same as a cookie whose value is empty.
        /// </summary>
        public string GetCookieValue(string cn)
        {
            return Cookies.GetCookieValue(ResponseCookies, cn);
        }

    } // WebCallResult

    internal class Cookies
    {
        public static CookieContainer SetContainer()
        {
            return new CookieContainer();
        }
        public static CookieContainer SetCookie(string cn, string value, Uri uri)
        {
           CookieContainer tmp = SetContainer();
           Cookie cook = new Cookie(cn, value);
           // The cookie is scoped to uri, so the container only sends it with requests that match
           // that host and path.
           tmp.Add(uri, cook);
           return tmp;
        }
        public static string GetCookieValue(CookieCollection cc, string cn)
        {
            string val = string.Empty;
            if (cc != null)
            {
                Cookie cookie = cc[cn];
                if (cookie != null)
                {
                    val = cookie.Value;
                }
            }
            return val;
        }
    }
}
