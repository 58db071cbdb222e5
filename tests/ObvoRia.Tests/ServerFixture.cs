using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObvoRia.SiteSvc;

namespace ObvoRia.Tests
{
    /// <summary>
    /// Runs the server stand-in (stubs/server/server.py) for the tests, with one user, and stops it
    /// afterwards. It listens on a free port and, for the fixed addresses the client uses, on port
    /// 80 and on 8443 (HTTPS); the setup maps their names to 127.0.0.1.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string User = "ann@example.org";
        public const string Password = "s3cret pw";
        public const int BlockSize = 64 * 1024;
        /// <summary>
        /// Where the setup keeps the certificate of api.ysi-test.example.
        /// </summary>
        public const string Tls = "/usr/local/share/obvoria-stub";
        private readonly Process process;

        public ServerFixture() : this(true, -1) { }

        protected ServerFixture(bool fixedPorts, int sessionUses)
        {
            Port = FreePort();
            Store = Path.Combine(Path.GetTempPath(), "obvoria-store-" + Guid.NewGuid().ToString("N"));
            string root = RepositoryRoot();
            string args = string.Format("\"{0}\" --port {1} --store \"{2}\" --block-size {3} --session-uses {4} --user \"{5}:{6}:Ann\" --user bob@example.org:bobs-pw:Bob --ysi-api-key {7} --ysi-access-key {8}",
                Path.Combine(root, "stubs/server/server.py"), Port, Store, BlockSize, sessionUses, User, Password,
                SA.ReadConfigurationKey("YSI_API_KEY"), SA.ReadConfigurationKey("YSI_ACCESS_KEY"));
            if (fixedPorts)
                args += string.Format(" --port 80 --tls-port 8443 --cert \"{0}\" --key \"{1}\"",
                    Path.Combine(Tls, "cert.pem"), Path.Combine(Tls, "key.pem"));
            process = Process.Start(new ProcessStartInfo("python3", args) { UseShellExecute = false, RedirectStandardOutput = true });
            string line = process.StandardOutput.ReadLine();
            if (line != "listening") throw new InvalidOperationException("server stand-in did not start: " + line);
        }

        public int Port { get; private set; }
        public string Store { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/courier/"; } }

        public string Post(string path, string form)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return wc.UploadString("http://127.0.0.1:" + Port + path, form);
            }
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            Directory.Delete(Store, true);
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static string RepositoryRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs/server/server.py"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    /// <summary>
    /// A second server whose Courier sessions each serve a given number of commands, then answer
    /// error 451.
    /// </summary>
    public class ShortSessionServer : ServerFixture
    {
        public ShortSessionServer(int uses) : base(false, uses) { }
    }
}
