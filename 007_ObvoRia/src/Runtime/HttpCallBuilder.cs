namespace ObvoRia.SiteSvc
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using ObvoRia.Comm;

    /// <summary>
    /// Builds an action for a request: a fresh runner and call parameters, handed to the action
    /// factory the request's Execute has set.
    /// </summary>
    internal class HttpCallBuilder
    {
        private readonly Client _cc;
        private readonly bool _errs;

        internal HttpCallBuilder(Client cc, URIBuilder ul, bool errs)
        {
            _cc = cc;
            _errs = errs;
            UList = ul;
        }

        internal URIBuilder UList { get; private set; }

        internal T Create<T>(TrackingObject to) where T : class
        {
            return (T)to.ActionFactory(_cc, new WebCallRunner(_errs), new WebCallExecParam(), to);
        }

        /// <summary>
        /// Prepares a signed YSI call: the given headers, length and body, the signature in
        /// X-YSI-Signature, the token in Authorization, and the signed date in the Date header.
        /// </summary>
        internal static void SetYSICall(TrackingObject to, WebCallExecParam p, int clen = 0, NameValueList headers = null, Stream stream = null)
        {
            p.Init(headers, clen, stream);
            if (to == null) return;
            if (to.Signature != null) p.RequestHeaders[ApiNames.YSISignature] = to.Signature;
            if (!string.IsNullOrEmpty(to.Token)) p.RequestHeaders[ApiNames.YSIAuthorization] = to.Token;
            string date = to.Parameter(ApiNames.YSIDate) as string;
            if (date != null)
            {
                WebRequestHandler setup = p.RequestSetup;
                p.RequestSetup = (wcr, wr, wp) =>
                {
                    wr.Date = DateTime.Parse(date).ToUniversalTime();
                    if (setup != null) setup(wcr, wr, wp);
                };
            }
        }

        /// <summary>
        /// The same, for a POST whose fields setPOSTParams adds.
        /// </summary>
        internal static void SetYSICall(TrackingObject to, WebCallExecParam p, Action<TrackingObject> setPOSTParams)
        {
            setPOSTParams(to);
            SetYSICall(to, p);
        }
    }

    /// <summary>
    /// Turns the bytes a transfer has moved into the percentage of its whole, scaled by a factor
    /// when the transfer is only part of the job, and raises the client's progress event when
    /// the percentage grows.
    /// </summary>
    internal class ProgressEvents
    {
        /// <summary>
        /// Files up to this size are sent without polling the service for progress.
        /// </summary>
        internal const long SmallFileLimit = 4 * 1024 * 1024;
        internal const int PollInterval = 1000;

        private readonly Client _cc;
        private readonly float _factor;
        private long _done;
        private long _total;
        private object _us;
        private int _lastPct = -1;

        internal ProgressEvents(Client cc, WebCallExecParam param, long total, float factor)
        {
            _cc = cc;
            _total = total;
            _factor = factor;
            param.TransmitProgress = Transmitted;
        }

        internal bool IsSmallFile
        {
            get { return _total <= SmallFileLimit; }
        }

        /// <summary>
        /// Counts from done bytes of total, reporting with the user state us.
        /// </summary>
        internal void InitProgress(long done, long total, object us)
        {
            _done = done;
            _total = total;
            _us = us;
            _lastPct = -1;
        }

        private void Transmitted(IWebCallStatus sender, long bytes)
        {
            Report(_done + bytes, _factor);
        }

        /// <summary>
        /// While a large upload runs, asks the service every PollInterval how many bytes it has
        /// taken, and reports what the last answer said. The polls complete like any
        /// UploadStatusAsync, with their own tracking object.
        /// </summary>
        internal void SetPollEvents(WebCallRunner runner, string token, string url)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                TrackingObject poll = null;
                while (true)
                {
                    Thread.Sleep(PollInterval);
                    if (runner.IsRequestFinish) break;
                    object bytes = poll != null ? poll.Result(ApiNames.YSIBytes) : null;
                    if (bytes is long) Report((long)bytes, _factor);
                    poll = _cc.SetParameters(null, "YSIUploadStatus", token, url);
                    _cc.Table.Run(poll, 0);
                }
            });
        }

        /// <summary>
        /// Reports bytes moved, or the whole (-1), scaled by factor.
        /// </summary>
        internal void RaiseEvent(WebCallRunner runner, int bytes, float factor)
        {
            Report(bytes < 0 ? _total : _done + bytes, factor);
        }

        private void Report(long bytes, float factor)
        {
            if (_total <= 0) return;
            int pct = Percent(bytes, _total, factor);
            if (pct <= _lastPct) return;
            _lastPct = pct;
            _cc.Event(new ProgressChangedEventArgs(pct, _us));
        }

        static int Percent(long done, long total, float factor)
        {
            return (int)(100 * factor * Math.Min(done, total) / total);
        }

        /// <summary>
        /// Raises progress for a block transfer once the block is acknowledged; returns the
        /// percentage now reported, which is only raised when it grew past cpct.
        /// </summary>
        internal static int TransferFileProgress(Client cc, object us, long done, long total, int cpct, float factor)
        {
            int pct = total > 0 ? Percent(done, total, factor) : 0;
            if (pct > cpct)
            {
                cc.Event(new ProgressChangedEventArgs(pct, us));
                return pct;
            }
            return cpct;
        }
    }
}
