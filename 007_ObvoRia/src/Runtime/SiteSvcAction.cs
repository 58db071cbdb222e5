/*
 * Each action makes one web call and turns its reply into a call status, an error number and a
 * message. DoAction resets the action through the overridable Setup, then hands the URI and
 * parameters to the runner. The runner's completion arrives in CallCompleted, which stores the
 * response parts, sorts the outcome into a status and raises Done. Subclasses shape the parsing by
 * overriding GetList, FormatResponse and ParseError.
 */
namespace ObvoRia.SiteSvc
{
    using System;
    using System.IO;
    using System.Net;
    using ObvoRia.Comm;

    /// <summary>
    /// Base of the actions: one web call whose reply is read into keys. A reply with an "error"
    /// key (or an HTTP error status) is an application error; otherwise FormatResponse decides
    /// whether the reply holds what the action needs. Done is raised once the outcome is known.
    /// </summary>
    internal class SiteSvcAction : IWZCApiResult
    {
        protected Client _cc;
        protected Uri _uri;
        protected WebCallRunner _runner;
        protected WebCallExecParam _param;
        protected IClientTask _task;
        protected NameValueList _postData = new NameValueList();
        protected CallStatus _call_status;
        protected int? _parsedErrorNo;
        protected string _value_sep = ApiNames.KVSep1;
        protected string _zap_del = string.Empty;
        protected string _serverMessage = string.Empty;

        public event EventHandler Done;
        public event EventHandler<ClientEventArgs> EventComplete;

        internal SiteSvcAction(Client cc, Uri u, WebCallRunner runner, WebCallExecParam param, IClientTask task)
        {
            _cc = cc;
            _uri = u;
            _runner = runner;
            _param = param;
            _task = task;
            // CallCompleted is reached only through this subscription, so it is the only route by
            // which Done fires once a request has been sent.
            _runner.CallComplete += CallCompleted;
        }

        #region Reply

        internal ProgressEvents PEvents { get; set; }
        internal object ResponseStream { get; private set; }
        internal HttpStatusCode? ResponseStatusCode { get; private set; }
        internal WebHeaderCollection ResponseHeaders { get; private set; }
        internal CookieCollection ResponseCookies { get; private set; }

        public CallStatus Status { get { return _call_status; } }
        public bool OK { get { return _call_status == CallStatus.OK; } }
        /// <summary>
        /// Reads 0 both when there was no error and when the error text was not a number.
        /// </summary>
        public int ServerErrorId { get { return _parsedErrorNo ?? 0; } }
        public string ServerMessage { get { return _serverMessage; } }

        public void RepresentException(Exception ex)
        {
            // A null exception leaves the current status and message as they are.
            if (ex == null) return;
            _call_status = CallStatus.Exception;
            _serverMessage = ex.Message;
        }

        #endregion

        protected virtual void Setup()
        {
            // Resetting to OK clears an earlier run's error; an override that skips the base call
            // keeps the previous outcome.
            _call_status = CallStatus.OK;
            _parsedErrorNo = null;
            _serverMessage = string.Empty;
        }

        internal void DoAction()
        {
            try
            {
                Setup();
            }
            catch (Exception ex)
            {
                // If Setup throws, the request is never sent, but Done is still raised, with
                // status Exception.
                RepresentException(ex);
                Events.Raise(this, EventArgs.Empty, Done);
                return;
            }
            _runner.RunRequest(_uri, _param);
        }

        private void CallCompleted(object sender, WebCallResult r)
        {
            // The response parts are stored before the outcome is sorted, so Done handlers can
            // read them even when the call failed.
            ResponseStatusCode = r.ResponseStatusCode;
            ResponseHeaders = r.ResponseHeaders;
            ResponseCookies = r.ResponseCookies;
            ResponseStream = r.ResponseStream;
            try
            {
                if (r.UnknownException != null)
                {
                    RepresentException(r.UnknownException);
                }
                else if (!r.ResponseStatusCode.HasValue)
                {
                    // No status code means no HTTP reply arrived; the WebExceptionStatus name
                    // becomes the server message.
                    RepresentException(new WebException(r.WebExceptionStatus.ToString(), r.WebExceptionStatus));
                }
                else
                {
                    SimpleValueList keys = r.BodyTextReader != null ? GetList(r.BodyTextReader) : new SimpleValueList();
                    // An "error" key takes precedence over the HTTP status. For example, a 200
                    // reply with error "12" gives AppError, ServerErrorId 12 and the status text
                    // as the message. A 404 reply without the key gives ServerErrorId 404 and the
                    // message "NotFound".
                    if (!string.IsNullOrEmpty(keys[ApiNames.ErrorMsg]))
                        ParseError(keys[ApiNames.ErrorMsg], keys[ApiNames.ErrorStatus]);
                    else if ((int)r.ResponseStatusCode.Value >= 400)
                        ParseError(((int)r.ResponseStatusCode.Value).ToString(), r.ResponseStatusCode.Value.ToString());
                    else
                        _call_status = FormatResponse(keys) ? CallStatus.OK : CallStatus.MessageError;
                }
            }
            catch (Exception ex)
            {
                // Failures while reading the reply or in FormatResponse become status Exception,
                // and Done is still raised below.
                RepresentException(ex);
            }
            Events.Raise(this, EventArgs.Empty, Done);
        }

        protected virtual SimpleValueList GetList(StreamReader r)
        {
            // With the default empty _zap_del, no quote characters are trimmed from keys or
            // values.
            return SimpleValueList.GetList(r, _value_sep, _zap_del);
        }

        /// <summary>
        /// Takes what the action needs from the reply; false when it is not there.
        /// </summary>
        protected virtual bool FormatResponse(SimpleValueList keys)
        {
            return true;
        }

        /// <summary>
        /// An application error: msg holds its number, sts its text.
        /// </summary>
        protected virtual void ParseError(string msg, string sts = null)
        {
            int number;
            _call_status = CallStatus.AppError;
            // Text that is not a number gives error number 0; when sts is empty, the message falls
            // back to msg itself.
            _parsedErrorNo = int.TryParse(msg, out number) ? number : 0;
            _serverMessage = string.IsNullOrEmpty(sts) ? msg : sts;
        }

        internal void onComplete(ClientEventArgs e)
        {
            Events.Raise(this, e, EventComplete);
        }

        public virtual void EventCompleted(object sender, ClientEventArgs e) { }

        /// <summary>
        /// Writes a downloaded stream to the file, reporting progress against its length.
        /// </summary>
        protected void CreateFile(string fn, Stream s, long len)
        {
            // Progress runs from 0 to len and carries the task's user state, or null when there is
            // no task.
            if (PEvents != null) PEvents.InitProgress(0, len, _task != null ? _task.UserState : null);
            ObvoRia.Util.Streams.CreateFile(fn, s, _runner);
        }
    }
}
