/*
 * Runs one HTTP request asynchronously with HttpWebRequest and reports the outcome through the
 * CallComplete event as a WebCallResult. RunRequest builds the request, then either uploads a body
 * first (Transmit, then EndGetRequest, which writes the body and moves on to DownloadResponse) or
 * goes straight to DownloadResponse. EndGetResponse copies status, headers, cookies and body into
 * fields, and Complete packs those fields into the result. Errors at every stage are recorded in
 * _WebExceptionStatus or _UnhandledException rather than thrown, and ShouldContinue reads them to
 * decide whether the upload leg goes on. AbortTransmit may run on another thread; _ProtectCritical
 * guards the stored request that it shares with the callbacks.
 */
using System;
using System.IO;
using System.Net;
using ObvoRia.Util;
using System.Text;

namespace ObvoRia.Comm
{
  /// <summary>
  /// Receives the live response stream and its reported length, which can be -1, when an OK
  /// response is streamed instead of buffered.
  /// </summary>
  internal delegate void StreamHandler(Stream input, long length);
  /// <summary>
  /// Called from EndGetRequest with this runner, the open request stream and true for both flags;
  /// when set, it replaces copying _TransmitStream.
  /// </summary>
  internal delegate void TransmitHandler(WebCallRunner wcr, Stream output,
                                         bool readFile, bool canSeek);

  internal class WebCallRunner : IWebCallRunner, IWebCallStatus
  {
    /// <summary>
    /// Chunk size handed to Streams.Transfer: 16 × 1024 = 16384 bytes.
    /// </summary>
    public const int BLOCK_SIZE = 16 * 1024; //16K Blocks
    /// <summary>
    /// When ResponseHandler consumed the body, one of these two texts becomes the buffered response
    /// instead; FILE_CANCELED is used if an abort was seen after the handler returned.
    /// </summary>
    public const string FILE_OK = "File Downloaded Successfully";
    public const string FILE_CANCELED = "File Download Canceled";

    public event EventHandler<WebCallResult> CallComplete;

    // can be null if we are not streaming.
    public StreamHandler ResponseHandler;
    public TransmitHandler RequestFileHandler;

    /// <summary>
    /// Replaced from the exec parameters at the start of every run.
    /// </summary>
    private WebCallTransmit TransmitProgress;

    /// <summary>
    /// Volatile because AbortTransmit can set it from another thread while the async callbacks read
    /// it.
    /// </summary>
    private volatile bool _AbortTransmit;
    private volatile bool _RequestFinish;
    /// <summary>
    /// Non-null only between Transmit and Complete, and read or written only under
    /// _ProtectCritical.
    /// </summary>
    private HttpWebRequest _CancellableRequest;
    private WebExceptionStatus _WebExceptionStatus;
    private Exception _UnhandledException;
    private WebHeaderCollection _ResponseHeaders;
    private Stream _TransmitStream;
    private CookieCollection _ResponseCookies;
    private MemoryStream _ResponseStream;
    private string _ResponseCharSet;
    private string _ContentType;
    /// <summary>
    /// The server reports -1 when the length is unknown; CopyResponseProperties then replaces it
    /// with the buffered length.
    /// </summary>
    private long _ContentLength;

    internal WebCallRunner() : this (false) { }
    internal WebCallRunner(bool err)
    {
      HTTPErrors = err;
      ProgressEvents = true;
    }

    //
    // These values control how we run the call, and can be adjusted
    // after construction, but before RunRequst method is called.
    //

    public bool HTTPErrors { get; set; }
    public bool ProgressEvents { get; set; }


    //
    // After the call is complete all of the following information is available.
    //

    public bool IsAborted
    {
      get { return _AbortTransmit; }
    }

    public bool IsRequestFinish
    {
      get { return _RequestFinish; }
    }

    private object _ProtectCritical = new object();
    private HttpStatusCode? _ResponseStatusCode = null;

    public HttpStatusCode? StatusCode
    {
      get { return _ResponseStatusCode; }
    }

    public WebExceptionStatus ExceptionStatus
    {
      get { return _WebExceptionStatus; }
    }

    public WebCallTransmit ReportProgress
    {
      get { return TransmitProgress; }
    }

    /// <summary>
    /// On the download-only path no request is stored, so only the flag is set;
    /// CopyResponseProperties sees it after ResponseHandler returns.
    /// </summary>
    public void AbortTransmit()
    {
      // Note the ordering here is actually very important. We MUST
      // define _AbortTransmit before we use the _CancellableRequest.
      _AbortTransmit = true;
      lock(_ProtectCritical)
      {
        if (_CancellableRequest != null)
          _CancellableRequest.Abort();
      }
    }

    /// <summary>
    /// Returns as soon as the first async operation has started; the result arrives later through
    /// CallComplete on a callback thread. A positive RequestLength picks the upload path, while
    /// zero or less goes straight to the response. Failures thrown synchronously by CreateRequest
    /// or a Begin call end in Complete here.
    /// </summary>
    public void RunRequest(Uri u, WebCallExecParam param) 
    {
      try
      {
        // Cleared on every run so a status or exception left by an earlier call cannot stop
        // ShouldContinue. An abort stays: it may have been asked for before this run began.
        _WebExceptionStatus = WebExceptionStatus.Success;
        _UnhandledException = null;
        TransmitProgress = param.TransmitProgress;
        var wr = CreateRequest(u, param);
        if (param.RequestLength > 0)
          UploadRequestData(wr, param);
        else
          DownloadResponse(wr);
      }
      catch (WebException wex)
      {
        ReadWebException(wex);
        Complete();
      }
      catch (Exception e)
      {
        StoreException(e);
        Complete();
      }
    }

    /// <summary>
    /// Clearing the stored request under the lock means a later AbortTransmit cannot abort a
    /// request that has already finished; WasAborted still reports the flag.
    /// </summary>
    private void Complete()
    {
      WebCallResult wr;

      lock(_ProtectCritical)
        _CancellableRequest = null;
      wr = new WebCallResult()
      {
        UnknownException = _UnhandledException,
        WebExceptionStatus = _WebExceptionStatus,
        ContentLength = _ContentLength,
        ResponseCookies = _ResponseCookies,
        ResponseHeaders = _ResponseHeaders,
        ResponseStatusCode = _ResponseStatusCode,
        BodyTextReader = _StreamReader,
        ResponseStream = _ResponseStream,
        WasAborted = _AbortTransmit
      };
      // Set before the event is raised, so handlers already see IsRequestFinish as true.
      _RequestFinish = true;
      OnCallComplete(wr);
    }


    private void DownloadResponse(HttpWebRequest wr)
    {
      _ContentLength = 0;
      wr.BeginGetResponse(new System.AsyncCallback(EndGetResponse), wr);
    }

    private void UploadRequestData(HttpWebRequest wr,
                                   WebCallExecParam param)
    {
      if( !String.IsNullOrEmpty(param.RequestContentType) )
        wr.ContentType = param.RequestContentType;

      // -1 is HttpWebRequest's value for an unset length, so a length set by other setup code is
      // kept.
      if( wr.ContentLength == -1 )
        wr.ContentLength = param.RequestLength;

      // An unbuffered body cannot be sent again, and a redirect would need it resent, so redirects
      // are turned off with buffering.
      if (param.DisableBuffer)
      {
        wr.AllowWriteStreamBuffering = false;
        wr.AllowAutoRedirect = false;
      }

      _TransmitStream = param.StreamToSend;
      Transmit(wr);
    }

    /// <summary>
    /// Callback of BeginGetRequestStream: writes the body, records any error, then either asks for
    /// the response or finishes the call.
    /// </summary>
    private void EndGetRequest(IAsyncResult asynResult)
    {
      Stream requestStream = null;
      HttpWebRequest callingRequest = asynResult.AsyncState as HttpWebRequest;
      try
      {
        requestStream = callingRequest.EndGetRequestStream(asynResult);

        if (RequestFileHandler != null)
        {
          RequestFileHandler(this, requestStream, true, true);
        }
        else if (_TransmitStream != null)
        {
          Streams.Transfer(_TransmitStream, requestStream,
            BLOCK_SIZE, this);
        }
        requestStream.Close();
      }
      catch (WebException webex)
      {
        ReadWebException(webex);
      }
      catch (Exception ex)
      {
        StoreException(ex);
      }
      finally
      {
        if (requestStream != null)
          CleanupRequestStream(requestStream);
      }

      // For example, after an abort ShouldContinue is false, so no response is requested and the
      // result reports WasAborted.
      if (ShouldContinue)
      {
        DownloadResponse(callingRequest);
      }
      else
      {
        Complete();
      }
    }

    /// <summary>
    /// True only while no abort, no stored exception and no failed web status has been seen on this
    /// run.
    /// </summary>
    private bool ShouldContinue 
    {
      get
      {
        return (!_AbortTransmit &&
                _UnhandledException == null &&
                _WebExceptionStatus == WebExceptionStatus.Success);
      }
    }

    private void CleanupRequestStream(Stream requestStream)
    {
      try
      {
        requestStream.Close();
      }
      catch (WebException e)
      {
        if (!IsExpectedStreamCloseError(e))
        {
          ReadWebException(e);
        }
      }
      catch (Exception e)
      {
        StoreException(e);
      }
    }

    /// <summary>
    /// Closing the stream after Abort throws RequestCanceled with no response; that error comes
    /// from the abort itself, so it is not recorded.
    /// </summary>
    private bool IsExpectedStreamCloseError(WebException e)
    {
      return _AbortTransmit &&
             e.Status == WebExceptionStatus.RequestCanceled &&
             e.Response == null;
    }

    /// <summary>
    /// Callback of BeginGetResponse; it always ends in Complete, whether the response was read or
    /// an error was recorded.
    /// </summary>
    private void EndGetResponse(IAsyncResult r)
    {
      WebResponse resp = null;
      bool completed = false;
      try
      {
        var wr = r.AsyncState as HttpWebRequest;
        resp = wr.EndGetResponse(r);
        var hr = resp as HttpWebResponse;
        if (hr != null)
          CopyResponseProperties(hr);
      }
      catch (WebException wex)
      {
        ReadWebException(wex);
      }
      catch (Exception e)
      {
        StoreException(e);
      }
      finally
      {
        // Closes a response that was not an HttpWebResponse or that threw before
        // CopyResponseProperties could close it.
        if (resp != null && !completed)
          resp.Close ();
      }
      Complete();
    }

    // Copies the response data stored locally. This will permit the user
    // to examine the last request/response after the call has completed.
    private void CopyResponseProperties(HttpWebResponse httpResponse)
    {
      try
      {
        _ResponseStatusCode = httpResponse.StatusCode;
        _ContentType = httpResponse.ContentType;
        _ResponseHeaders = httpResponse.Headers;

        if (String.IsNullOrEmpty(_ResponseCharSet))
          _ResponseCharSet = Encoding.UTF8.WebName;

        _ResponseCookies = httpResponse.Cookies;
        _ContentLength = httpResponse.ContentLength;

        using (Stream responseStream = httpResponse.GetResponseStream())
        {
          if (responseStream != null)
          {
            _ResponseStream = new MemoryStream();
            // The body is streamed only for an OK response with a handler; for example, a 404 is
            // buffered even when a handler is set, so the error body stays readable.
            if (ResponseHandler == null ||
                _ResponseStatusCode != HttpStatusCode.OK)
            {
              _ResponseStream = new MemoryStream();
              Streams.Copy(responseStream, _ResponseStream);
            }
            else
            {
              ResponseHandler(responseStream, _ContentLength);
              // An abort during streaming is reported as PartialContent.
              if (_AbortTransmit)
                _ResponseStatusCode = HttpStatusCode.PartialContent;
              _ResponseStream = new MemoryStream(
                Encoding.UTF8.GetBytes(
                  _AbortTransmit ? FILE_CANCELED : FILE_OK));
            }
            responseStream.Close();
            _ResponseStream.Flush();
            _ResponseStream.Seek(0, SeekOrigin.Begin); 

            // For example, a response sent with -1 that buffers 5000 bytes reports ContentLength
            // 5000.
            if (_ContentLength == -1)
              _ContentLength = _ResponseStream.Length;
          }
        }
      }
      finally
      {
        httpResponse.Close();
      }
    }

    /// <summary>
    /// Builds a new reader on every read over a NoCloseStream, so disposing the reader leaves
    /// _ResponseStream open; it rewinds first and returns null when there is no body.
    /// </summary>
    private StreamReader _StreamReader
    {
      get 
      {
        StreamReader reader = null;
        if (_ResponseCharSet != String.Empty && 
            _ContentType != String.Empty && _ResponseStream != null)
        {
          _ResponseStream.Seek(0, SeekOrigin.Begin);
          var resStream = new NoCloseStream(_ResponseStream);
          reader = new StreamReader(resStream,
                             Encoding.GetEncoding(_ResponseCharSet));
        }
        return reader;
      }
    }

    private void Transmit(HttpWebRequest wr)
    {
      lock(_ProtectCritical)
      {
        // The request is stored inside the same lock that AbortTransmit uses, so an abort either
        // sees it or has already set the flag that ShouldContinue checks. It is stored before the
        // call, since a callback that completes at once on this thread clears it again.
        _CancellableRequest = wr;
        wr.BeginGetRequestStream(
          new System.AsyncCallback(EndGetRequest),
          wr);
      }
    }

    /// <summary>
    /// Records the status; for RequestCanceled it stops there, and otherwise it copies any HTTP
    /// error response, such as a 500 with a body, so the caller sees its status and content.
    /// Failures while reading are stored as the unhandled exception.
    /// </summary>
    protected void ReadWebException(System.Net.WebException wex)
    {
      try
      {
        _WebExceptionStatus = wex.Status;
        if (_WebExceptionStatus == WebExceptionStatus.RequestCanceled)
          return;
        WebResponse resp = wex.Response;
        if (resp != null)
        {
          try
          {
            var httpResponse = resp as HttpWebResponse;
            if (httpResponse != null)
              CopyResponseProperties(httpResponse);
          }
          finally
          {
            resp.Close();
          }
        }
      }
      catch (Exception genex)
      {
        StoreException(genex);
      }
    }

    private HttpWebRequest CreateRequest(Uri url, WebCallExecParam param)
    {
      // Process-wide setting that affects every later request; bodies are sent without first
      // waiting for a 100 Continue reply.
      ServicePointManager.Expect100Continue = false;
      
      HttpWebRequest httpWebReq = (HttpWebRequest)WebRequest.Create(url);
      httpWebReq.Method = param.HttpMethod;

      if (!String.IsNullOrEmpty(param.RequestContentType))
        httpWebReq.ContentType = param.RequestContentType;
      httpWebReq.CookieContainer = param.cookieContainer;

      if (param.RequestHeaders != null)
      {
        foreach (var k in param.RequestHeaders.AllKeys)
          httpWebReq.Headers[k] = param.RequestHeaders[k];
      }

      // Runs last, so it can override anything set above.
      if (param.RequestSetup != null)
        param.RequestSetup(this, httpWebReq, param);

      return httpWebReq;
    }

    private void OnCallComplete(WebCallResult r)
    {
      ObvoRia.Util.Events.Raise(this, r, CallComplete);
    }

    private void StoreException(Exception e)
    {
      _UnhandledException = e;
    }
  }
}
