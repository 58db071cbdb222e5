/*
 * Checks the licence on one TORSARAService, then sets up a second service with the text
 * watermark's look and placement and stamps the given file. The result is printed with the
 * service's error code and description. Returns 2 on too few arguments, otherwise 0 or 1 according
 * to AddWatermark's result.
 */
using System;
using TORSARA;

namespace Example
{
    /// <summary>
    /// TORSARA: a text watermark on an image or a PDF, set up as the component's COM callers do.
    /// </summary>
    static class WatermarkExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: Example.exe watermark FILE TEXT [location 0-8] [angle 0|45|90]");
                return 2;
            }
            TORSARAService service = new TORSARAService();
            Console.WriteLine("InitLicense        = " + service.InitLicense() + " (error " + service.GetErrorCode() + ": " + service.GetErrorDescription() + ")");

            // A fresh service is used for the watermark, so whatever state or error the licence
            // check left stays on the first object.
            service = new TORSARAService();
            service.SetText(args[2]);
            service.SetFont("Arial");
            service.SetSize(36);
            service.SetFontStyle((int)FontStyle.BOLD);
            service.SetColor(0x0000FF);
            service.SetOpacity(80);
            // int.Parse throws on a non-numeric location or angle. When neither is given, location
            // 4 and direction 0 are used.
            service.SetLocation(args.Length > 3 ? int.Parse(args[3]) : 4);
            service.SetDirection(args.Length > 4 ? int.Parse(args[4]) : 0);
            service.SetDateStamp(true);
            bool done = service.AddWatermark(args[1]);
            Console.WriteLine("AddWatermark       = " + done + " (error " + service.GetErrorCode() + ": " + service.GetErrorDescription() + ")");
            return done ? 0 : 1;
        }
    }
}
