/*
 * Copies data between streams in fixed-size chunks. It can report running byte totals to a web
 * call status and stops once that status reports an abort. CreateFile rewinds a seekable source
 * and writes it to a new file in 32 KB chunks, while CopyBlock moves only one read's worth.
 */
using System;
using System.IO;

using ObvoRia.Comm;

namespace ObvoRia.Util {
    public class Streams {
        public const int BLOCK_SIZE0 = 64;
        public const int BLOCK_SIZE1 = 1024;
        public const int BLOCK_SIZE10 = 10240;
        public const int BLOCK_SIZE32 = 32768;

        public static bool CreateFile(string fn, Stream ds) {
            return CreateFile(fn, ds, null);
        }
        public static bool CreateFile(string fn, Stream ds, IWebCallStatus wcs) {
            bool result = false;
            if (ds != null) {
                // Closed here, or on leaving the block when the copy throws.
                using FileStream ts = File.Create(fn);
                if (ds.CanSeek) {
                    ds.Seek(0, SeekOrigin.Begin);
                }
                Transfer(ds, ts, BLOCK_SIZE32, wcs);
                ts.Close();
                // This is set whatever Transfer returns, so an aborted or empty copy still reports
                // true; the result is false only when ds is null.
                result = true;
            }
            return result;
        }
        public static void CopyBlock(Stream src, Stream dest) {
            CopyBlock(src, dest, BLOCK_SIZE0);
        }
        public static void CopyBlock(Stream src, Stream dest, int bs) {
            byte[] b = new byte[bs];
            // One Read may return fewer bytes than bs, or zero at the end of the stream, and only
            // that many bytes are written.
            dest.Write(b, 0, src.Read(b, 0, bs));
        }
        public static void Copy(Stream src, Stream dest) {
            Copy(src, dest, BLOCK_SIZE1);
        }
        public static void Copy(Stream src, Stream dest, int bs) {
            Transfer(src, dest, bs);
        }

        public static bool Transfer(Stream ss, Stream ts, IWebCallStatus wcs) {
            return Transfer(ss, ts, BLOCK_SIZE32, wcs);
        }
        public static bool Transfer(Stream ss, Stream ts, int bs, IWebCallStatus wcs = null) {
            if (ts == null) {
                throw new ArgumentNullException("targetStream");
            }
            int read = 0;
            long totalRead = 0;
            bool result = false;
            byte[] buffer = null;

            // A size of -1 selects the 10240-byte default, and any other size is used as given.
            if (bs == -1) {
                bs = BLOCK_SIZE10;
            }
            buffer = new byte[bs];

            read = ss.Read(buffer, 0, bs);
            while (read > 0 && (wcs == null || !wcs.IsAborted)){
                totalRead += read;
                ts.Write(buffer, 0, read);
                if (wcs != null && wcs.ProgressEvents) {
                    Events.Raise(wcs, (long)totalRead, wcs.ReportProgress);
                }
                read = ss.Read(buffer, 0, bs);
                // The result becomes true only when a later read reaches end of stream. An empty
                // source, whose first Read returns 0, skips the loop and returns false.
                if(read == 0) { result = true; }
            }
            return result; // set to false if aborted (loop condition was false, but did not exit due to EOS)
        }
    }
}
