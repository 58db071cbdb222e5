/*
 * Logs in to the Courier service at the given URL, reads the profile, starts an upload of the file
 * and transfers it, printing each call's code and message. A failed login does not stop the run.
 * Returns 2 on too few arguments, 1 when InitUpload or TransferFile fails, and 0 otherwise.
 */
using System;
using ObvoRia;
using RalmeLia.Old;

namespace Example
{
    /// <summary>
    /// ObvoRia, Courier side: log in, read the profile, send a file in blocks.
    /// </summary>
    static class CourierExample
    {
        public static int Run(string[] args)
        {
            // args[0] is the mode word that Program switched on, so five entries are needed to
            // cover URL, user, password and file.
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: Example.exe courier URL USER PASSWORD FILE");
                return 2;
            }
            CourierService svc = new CourierService();
            svc.ClientObject = new Courier(svc, args[1]);
            int lastReport = -1;
            // A line prints only when pct reaches a new tens band. Since -1 / 10 is 0 in C#, the
            // reports 3, 8, 12 and 15 print only 12.
            svc.UploadProgress += (id, pct) => { if (pct / 10 != lastReport / 10) Console.WriteLine("  sent " + pct + " %"); lastReport = pct; };

            ILoginResult1 login = svc.SetLogin(args[2], args[3]);
            Console.WriteLine("SetLogin     " + login.Code + " " + login.ServerMessage);
            ICommandResult1 profile = svc.GetProfile();
            // Data is indexed only when OK is true; otherwise ServerMessage is shown.
            Console.WriteLine("GetProfile   " + profile.Code + (profile.OK ? " name=" + profile.Data["name"] + " transfers=" + profile.Data["transfers"] : " " + profile.ServerMessage));
            IInitResult1 init = svc.InitUpload(args[4], svc.CreateIDeliveryOptions());
            // UriList is checked for null before its url entry is read.
            Console.WriteLine("InitUpload   " + init.Code + " file id " + init.FileID + " link " + (init.UriList == null ? "" : init.UriList["url"]));
            if (!init.OK) return 1;
            IClientResult1 transfer = svc.TransferFile(init.FileID);
            Console.WriteLine("TransferFile " + transfer.Code + " " + transfer.ServerMessage);
            return transfer.OK ? 0 : 1;
        }
    }
}
