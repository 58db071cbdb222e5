/*
 * Takes the YouSendIt client through login, prepare, upload, commit, item info and download in
 * that order, then compares the downloaded copy with the original file. After each async call the
 * code waits on one AutoResetEvent, which every completion handler sets after storing its
 * ServiceResult in sr. This makes the calls run one at a time and leaves sr holding the latest
 * result. The token, item id, upload URL and download URL are each carried from one result into a
 * later call.
 */
using System;
using System.IO;
using System.Threading;
using ObvoRia;
using ObvoRia.Comm.YSI;

namespace Example
{
    /// <summary>
    /// ObvoRia, YSI side: log in, prepare a send, upload, commit, read the item back, download it.
    /// </summary>
    static class YouSendItExample
    {
        public static int Run(string[] args)
        {
            // Six entries are needed: the mode word, then host, email, password, file and
            // recipient.
            if (args.Length < 6)
            {
                Console.Error.WriteLine("usage: Example.exe yousendit HOST EMAIL PASSWORD FILE RECIPIENT");
                return 2;
            }
            YouSendIt ysi = new YouSendIt(null, args[1]);
            ServiceResult sr = null;
            AutoResetEvent done = new AutoResetEvent(false);
            // sr is written on the completing side before Set and read only after WaitOne returns,
            // so each read sees the call just waited on.
            EventHandler<YSIServiceCompletedArgs> completed = (s, e) => { sr = e.ServiceResult; done.Set(); };
            ysi.LoginYCompleted += (s, e) => completed(s, e);
            ysi.PrepareSendYCompleted += (s, e) => completed(s, e);
            ysi.UploadFileYCompleted += (s, e) => completed(s, e);
            ysi.CommitSendYCompleted += (s, e) => completed(s, e);
            ysi.ItemInfoYCompleted += (s, e) => completed(s, e);
            // GetStreamCompleted is tracked on its own, with a manual-reset event that stays set
            // once signalled.
            ManualResetEvent fetched = new ManualResetEvent(false);
            ysi.GetStreamCompleted += (s, e) => fetched.Set();

            ysi.LoginAsync(args[2], args[3], new TrackingObject());
            done.WaitOne();
            Console.WriteLine("Login       " + sr.Result.Code + " " + sr.Result.ServerMessage);
            if (!sr.Result.OK) return 1;
            // The token from the login result has to be on the client before PrepareSendAsync
            // runs.
            ysi.Token = sr.Values["token"];

            ysi.PrepareSendAsync(args[5], 1, "ObvoRia example", "A file for you.", false, false, null, new TrackingObject());
            done.WaitOne();
            Console.WriteLine("PrepareSend " + sr.Result.Code + " item " + sr.Values["itemId"]);
            // The item id is kept in a local because each later call replaces sr.
            string item = sr.Values["itemId"];

            // uploadUrl is read from the PrepareSend result before the next call overwrites sr.
            ysi.UploadFileAsync(item, sr.Values["uploadUrl"], Path.GetFullPath(args[4]), new TrackingObject());
            done.WaitOne();
            Console.WriteLine("UploadFile  " + sr.Result.Code + " " + sr.Result.ServerMessage);

            // This TrackingObject is kept so that its DownloadURL can be printed and then used for
            // the download.
            TrackingObject commit = new TrackingObject();
            ysi.CommitSendAsync(item, commit);
            done.WaitOne();
            Console.WriteLine("CommitSend  " + sr.Result.Code + " download " + commit.DownloadURL);

            TrackingObject info = new TrackingObject();
            ysi.ItemInfoAsync(item, info);
            done.WaitOne();
            Console.WriteLine("ItemInfo    " + sr.Result.Code + " " + sr.Values["name"] + ", " + sr.Values["size"] + " bytes, expires " + info.Expires);

            string copy = Path.GetFullPath(args[4]) + ".downloaded";
            // The download handler is attached only now, just before the one call that raises it.
            ysi.DownloadFileYCompleted += (s, e) => completed(s, e);
            ysi.DownloadFileAsync(commit.DownloadURL, copy, new TrackingObject());
            done.WaitOne();
            // Waits at most 30 seconds for GetStreamCompleted. On a timeout the run carries on,
            // and the byte comparison decides the exit code.
            fetched.WaitOne(30000);
            // Equal Base64 strings mean equal bytes. A missing copy counts as different.
            bool same = File.Exists(copy) && Convert.ToBase64String(File.ReadAllBytes(copy)) == Convert.ToBase64String(File.ReadAllBytes(args[4]));
            Console.WriteLine("Download    " + sr.Result.Code + " into " + copy + (same ? ": the same bytes as the upload" : ": differs from the upload"));
            return same ? 0 : 1;
        }
    }
}
