using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ObvoRia;
using Xunit;

namespace ObvoRia.Tests
{
    /// <summary>
    /// The name must match the Collection("server") attributes on the test classes.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>
    /// Courier's public async API against the server stand-in.
    /// </summary>
    [Collection("server")]
    public class CourierTests : TempFiles
    {
        private readonly ServerFixture server;

        public CourierTests(ServerFixture server)
        {
            this.server = server;
        }

        private Courier LoggedIn(string url = null)
        {
            // A null service makes the Courier run on its own, with results arriving only through
            // its events.
            Courier courier = new Courier(null, url ?? server.BaseUrl);
            Wait<SetLoginCompletedArgs> login = new Wait<SetLoginCompletedArgs>();
            courier.SetLoginCompleted += (s, e) => login.Set(e);
            courier.SetLoginAsync(ServerFixture.User, ServerFixture.Password, new TrackingObject());
            Assert.Equal(ResultCode.Success, login.Get().Result.Code);
            return courier;
        }

        private static IClientResult1 Profile(Courier courier)
        {
            Wait<GetProfileCompletedArgs> profile = new Wait<GetProfileCompletedArgs>();
            courier.GetProfileCompleted += (s, e) => profile.Set(e);
            courier.GetProfileAsync(new TrackingObject());
            GetProfileCompletedArgs args = profile.Get();
            // The email is checked only on success, so callers can still inspect a failed result.
            if (args.Result.OK) Assert.Equal(ServerFixture.User, args.Data["emailaddr"]);
            return args.Result;
        }

        private InitUploadCompletedArgs Init(Courier courier, string path, IDeliveryOptions options = null)
        {
            Wait<InitUploadCompletedArgs> init = new Wait<InitUploadCompletedArgs>();
            courier.InitUploadCompleted += (s, e) => init.Set(e);
            // Without options, the defaults from Client.CreateDeliveryOptions are sent.
            courier.InitUploadAsync(path, options ?? Client.CreateDeliveryOptions(), new TrackingObject());
            return init.Get();
        }

        [Fact]
        public void SetLoginGivesTheAccountHashOfThePermanentSalt()
        {
            Courier courier = new Courier(null, server.BaseUrl);
            Wait<SetLoginCompletedArgs> login = new Wait<SetLoginCompletedArgs>();
            courier.SetLoginCompleted += (s, e) => login.Set(e);
            TrackingObject to = new TrackingObject();
            courier.SetLoginAsync(ServerFixture.User, ServerFixture.Password, to);

            SetLoginCompletedArgs args = login.Get();
            string psalt = server.Post("/courier/psalt", "emailaddr=" + Uri.EscapeDataString(ServerFixture.User))
                .Split('\n').First(l => l.StartsWith("psalt=")).Substring(6);
            // The expected hash is SHA-256 over the UTF-8 bytes of the salt followed by the
            // password.
            byte[] expected = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(psalt + ServerFixture.Password));
            Assert.Same(to, args.UserState);
            Assert.Equal(expected, args.Hash);
            // The same hash also reaches the TrackingObject, Base64-encoded.
            Assert.Equal(Convert.ToBase64String(expected), ((ILoginResult1)to.EventResult).PasswordHash);
            Assert.Equal(ServerFixture.User, courier.LastUser);
        }

        [Fact]
        public void EmptyCredentialsAnswerNoCredentialsWithoutACall()
        {
            Courier courier = new Courier(null, "http://127.0.0.1:1/courier/");
            Wait<SetLoginCompletedArgs> login = new Wait<SetLoginCompletedArgs>();
            courier.SetLoginCompleted += (s, e) => login.Set(e);
            courier.SetLoginAsync(ServerFixture.User, "", new TrackingObject());
            Assert.Equal(ResultCode.NoCredentials, login.Get().Result.Code);
        }

        [Fact]
        public void WrongPasswordFailsAtTheSessionLogin()
        {
            Courier courier = new Courier(null, server.BaseUrl);
            Wait<SetLoginCompletedArgs> login = new Wait<SetLoginCompletedArgs>();
            courier.SetLoginCompleted += (s, e) => login.Set(e);
            courier.SetLoginAsync(ServerFixture.User, "wrong", new TrackingObject());
            // The login itself succeeds with a wrong password; the failure appears only when the
            // profile call opens a session.
            Assert.Equal(ResultCode.Success, login.Get().Result.Code);

            IClientResult1 profile = Profile(courier);
            Assert.Equal(ResultCode.ServiceError, profile.Code);
            Assert.Equal(403, profile.ServerErrorId);
            Assert.Equal("login failed", profile.ServerMessage);
        }

        [Fact]
        public void GetProfileLogsInWithinTheSession()
        {
            Courier courier = LoggedIn();
            Assert.Equal(ResultCode.Success, Profile(courier).Code);
            // A second profile call reuses the session and still succeeds.
            Assert.Equal(ResultCode.Success, Profile(courier).Code);
        }

        [Fact]
        public void GetStatusReadsTheStatusPage()
        {
            Courier courier = new Courier(null, server.BaseUrl);
            Wait<GetStatusCompletedArgs> status = new Wait<GetStatusCompletedArgs>();
            courier.GetStatusCompleted += (s, e) => status.Set(e);
            TrackingObject to = new TrackingObject();
            courier.GetStatusAsync("courier.example", to);

            GetStatusCompletedArgs args = status.Get();
            Assert.Equal(ResultCode.Success, args.Result.Code);
            // The status text is handed over on the TrackingObject, and the base URL arrives in
            // the result data.
            Assert.Equal("ok", to.ResultValue);
            Assert.Equal("http://courier.example/courier/", args.Data["baseurl"]);
        }

        [Fact]
        public void InitUploadSendsTheDeliveryOptions()
        {
            Courier courier = LoggedIn();
            IDeliveryOptions options = Client.CreateDeliveryOptions();
            options.Certified = true;
            options.DownloadPassword = "open sesame";
            options.MaxDownloads = 3;
            options.Expires = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            options.AddRecipient("bob@example.org");
            options.AddRecipient("eve@example.org");

            InitUploadCompletedArgs args = Init(courier, MakeFile(1000), options);

            Assert.Equal(ResultCode.Success, args.Result.Code);
            string meta = File.ReadAllText(Path.Combine(server.Store, args.FileID + ".json"));
            Assert.Contains("\"certified\": [\"1\"]", meta);
            Assert.Contains("\"passwd\": [\"open sesame\"]", meta);
            Assert.Contains("\"dl_limit\": [\"3\"]", meta);
            Assert.Contains("\"expires\": [\"2030-01-02T03:04:05\"]", meta);
            Assert.Contains("\"recipient\": [\"bob@example.org\", \"eve@example.org\"]", meta);
            // Receipt was never set, so no receipt field is sent.
            Assert.DoesNotContain("receipt", meta);
            Assert.StartsWith("http://127.0.0.1:" + server.Port + "/courier/get/", args.RecipientUrl);
        }

        [Fact]
        public void TransferFileSendsEveryBlockAndReportsProgress()
        {
            Courier courier = LoggedIn();
            // Three full blocks plus a 1234-byte tail, so the last block is short.
            string path = MakeFile(3 * ServerFixture.BlockSize + 1234);
            string id = Init(courier, path).FileID;
            List<int> progress = new List<int>();
            // Progress events can arrive from other threads, hence the lock.
            courier.UploadProgress += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
            Wait<UploadCompletedArgs> upload = new Wait<UploadCompletedArgs>();
            courier.UploadCompleted += (s, e) => upload.Set(e);
            TrackingObject to = new TrackingObject();
            courier.TransferFileAsync(id, to);

            UploadCompletedArgs args = upload.Get();
            Assert.Equal(ResultCode.Success, args.Result.Code);
            Assert.Same(to, args.UserState);
            Assert.Same(to, to.UserState);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(server.Store, id)));
            Assert.Equal(100, progress.Last());
            // Sorting leaves the list unchanged, so progress never went backwards.
            Assert.Equal(progress.OrderBy(p => p), progress);
        }

        [Fact]
        public void TransferOfAnUnknownFileIdEndsAtOnce()
        {
            Courier courier = new Courier(null, server.BaseUrl);
            Wait<UploadCompletedArgs> upload = new Wait<UploadCompletedArgs>();
            courier.UploadCompleted += (s, e) => upload.Set(e);
            // No login and no init come first; the unknown id alone ends the call with NotFound.
            courier.TransferFileAsync("no-such-id", new TrackingObject());
            Assert.Equal(ResultCode.NotFound, upload.Get().Result.Code);
        }
    }
}
