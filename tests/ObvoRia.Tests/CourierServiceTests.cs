using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ObvoRia;
using RalmeLia.Old;
using Xunit;

namespace ObvoRia.Tests
{
    /// <summary>
    /// The blocking, Async and End forms of CourierService, and the rules the transfer rests on.
    /// </summary>
    [Collection("server")]
    public class CourierServiceTests : TempFiles
    {
        private readonly ServerFixture server;

        public CourierServiceTests(ServerFixture server)
        {
            this.server = server;
        }

        private CourierService Service(string url = null)
        {
            CourierService svc = new CourierService();
            svc.ClientObject = new Courier(svc, url ?? server.BaseUrl);
            return svc;
        }

        [Fact]
        public void BlockingFormsLogInInitAndTransfer()
        {
            CourierService svc = Service();
            Assert.Equal(ResultCode.Success, svc.SetLogin(ServerFixture.User, ServerFixture.Password).Code);
            Assert.Equal(ServerFixture.User, svc.GetProfile().Data["emailaddr"]);

            // One full block plus 10 bytes, so the transfer needs two blocks.
            string path = MakeFile(ServerFixture.BlockSize + 10);
            IDeliveryOption1 options = svc.CreateIDeliveryOptions();
            options.Receipt = true;
            IInitResult1 init = svc.InitUpload(path, options);
            Assert.Equal(ResultCode.Success, init.Code);
            Assert.StartsWith("http://127.0.0.1:", init.UriList["url"]);

            Assert.Equal(ResultCode.Success, svc.TransferFile(init.FileID).Code);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(server.Store, init.FileID)));
        }

        [Fact]
        public void AsyncFormsRaiseTheirEventAndEndReadsTheResult()
        {
            CourierService svc = Service();
            // Set once more, the service still gets each completion once.
            ((Courier)svc.ClientObject).Service = svc;
            int logins = 0;
            List<string> done = new List<string>();
            Wait<string> login = new Wait<string>(), profile = new Wait<string>(), status = new Wait<string>();
            svc.SetLoginCompleted += id => { Interlocked.Increment(ref logins); login.Set(id); };
            svc.GetProfileCompleted += id => profile.Set(id);
            svc.GetStatusCompleted += id => status.Set(id);

            // The returned id is the one the Completed event later carries, which ties the event
            // to this call.
            string loginId = svc.SetLoginAsync(ServerFixture.User, ServerFixture.Password);
            Assert.Equal(loginId, login.Get());
            Assert.Equal(ResultCode.Success, svc.SetLoginEnd(loginId).Code);
            // A result can be taken only once; a second End for the same id gives null.
            Assert.Null(svc.SetLoginEnd(loginId));

            string profileId = svc.GetProfileAsync();
            Assert.Equal(profileId, profile.Get());
            Assert.Equal("Ann", svc.GetProfileEnd(profileId).Data["name"]);

            string statusId = svc.GetStatusAsync("courier.example");
            Assert.Equal(statusId, status.Get());
            Assert.Equal("ok", svc.GetStatusEnd(statusId).Data["status"]);
            Assert.Equal("ok", svc.GetStatus("courier.example"));
            Assert.Equal("http://courier.example/courier/", svc.GetBaseURL("courier.example"));

            // With no file the init still completes, with the failure.
            Wait<string> init = new Wait<string>();
            svc.InitUploadCompleted += id => init.Set(id);
            // An empty path still produces an id and a completion, and End reports
            // RuntimeException.
            string initId = svc.InitUploadAsync("", svc.CreateIDeliveryOptions());
            Assert.Equal(initId, init.Get());
            Assert.Equal(ResultCode.RuntimeException, svc.InitUploadEnd(initId).Code);
            // The login handler runs on another thread, hence the Interlocked count; 1 shows the
            // repeated Service assignment did not double the event.
            Assert.Equal(1, logins);
        }

        [Fact]
        public void DefaultServiceTalksToTheFixedHost()
        {
            // With no ClientObject set, the service uses its fixed address, which ServerFixture
            // also serves on port 80.
            CourierService svc = new CourierService();
            Wait<string> login = new Wait<string>();
            svc.SetLoginCompleted += id => login.Set(id);
            string id = svc.SetLoginAsync(ServerFixture.User, ServerFixture.Password);
            Assert.Equal(id, login.Get());
            Assert.Equal(ResultCode.Success, svc.SetLoginEnd(id).Code);
        }

        [Fact]
        public void SavedLoginFormsTakeTheSavedHash()
        {
            // The hash comes from a login on a separate service, so this service starts with
            // nothing but the saved hash.
            string hash = Service().SetLogin(ServerFixture.User, ServerFixture.Password).PasswordHash;

            CourierService svc = Service();
            // An empty saved hash is answered with NoCredentials.
            Assert.Equal(ResultCode.NoCredentials, svc.SetSavedLogin(ServerFixture.User, "").Code);
            Wait<string> saved = new Wait<string>();
            svc.SetSavedLoginCompleted += id => saved.Set(id);
            string savedId = svc.SetSavedLoginAsync(ServerFixture.User, hash);
            Assert.Equal(savedId, saved.Get());
            Assert.Equal(ResultCode.Success, svc.SetSavedLoginEnd(savedId).Code);
            // The profile call succeeds, so the saved hash alone was enough to open a session.
            Assert.Equal(ResultCode.Success, svc.GetProfile().Code);
        }

        [Fact]
        public void CancelStopsTheTransferAndReInitUploadResumesIt()
        {
            CourierService svc = Service();
            svc.SetLogin(ServerFixture.User, ServerFixture.Password);
            // Four blocks, so a cancel in the second block leaves the stored file partial.
            string path = MakeFile(4 * ServerFixture.BlockSize);
            string fileId = svc.InitUpload(path, svc.CreateIDeliveryOptions()).FileID;

            Wait<string> transferred = new Wait<string>();
            svc.TransferFileCompleted += id => transferred.Set(id);
            string transferId = null;
            // 16 KiB of a 64 KiB block make 6 %: 31 % is sent while the second block's put runs.
            svc.UploadProgress += (id, pct) => { if (id == transferId && pct > 25 && pct < 50) svc.CancelAsync(transferId); };
            transferId = svc.TransferFileAsync(fileId);
            Assert.Equal(transferId, transferred.Get());
            Assert.Equal(ResultCode.Cancelled, svc.TransferFileEnd(transferId).Code);
            // Only part of the file reached the store before the cancel.
            Assert.True(new FileInfo(Path.Combine(server.Store, fileId)).Length < 4 * ServerFixture.BlockSize);

            // After ReInitUpload with the same id and path, a blocking TransferFile completes the
            // stored file byte for byte.
            Assert.Equal(ResultCode.Success, svc.ReInitUpload(fileId, path).Code);
            Assert.Equal(ResultCode.Success, svc.TransferFile(fileId).Code);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(server.Store, fileId)));
        }

        [Fact]
        public void ABlockThatDoesNotMatchItsContentMD5IsRefused()
        {
            CourierService svc = Service();
            svc.SetLogin(ServerFixture.User, ServerFixture.Password);
            string path = MakeFile(2 * ServerFixture.BlockSize);
            string fileId = svc.InitUpload(path, svc.CreateIDeliveryOptions()).FileID;

            // Once the first block is hashed and a part of it sent, the rest of it changes on disk.
            bool changed = false;
            svc.UploadProgress += (id, pct) =>
            {
                // Only the first progress event alters the file.
                if (changed) return;
                changed = true;
                // Write access with ReadWrite sharing lets this open coexist with the upload's own
                // handle on the file.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    // Zeroes the last 100 bytes of the first block, the part not yet sent.
                    fs.Seek(ServerFixture.BlockSize - 100, SeekOrigin.Begin);
                    fs.Write(new byte[100], 0, 100);
                }
            };
            // The mismatch ends the transfer with ConsoleStop.
            Assert.Equal(ResultCode.ConsoleStop, svc.TransferFile(fileId).Code);
            // The refused block is not kept, so the stored file stays empty.
            Assert.Equal(0, new FileInfo(Path.Combine(server.Store, fileId)).Length);
        }
    }

    /// <summary>
    /// A session the service drops: one new login, and no more. In the server collection only to
    /// run after it: Mono's first read of the configuration is not safe from two threads.
    /// </summary>
    [Collection("server")]
    public class BadSessionTests
    {
        [Fact]
        public void OneNewLoginAfterABadSession()
        {
            // Each session serves one command, so the second GetProfile meets a spent session; its
            // success shows one new login and a retry.
            using (ShortSessionServer server = new ShortSessionServer(1))
            {
                CourierService svc = new CourierService();
                svc.ClientObject = new Courier(svc, server.BaseUrl);
                svc.SetLogin(ServerFixture.User, ServerFixture.Password);
                Assert.Equal(ResultCode.Success, svc.GetProfile().Code);
                Assert.Equal(ResultCode.Success, svc.GetProfile().Code);
            }
        }

        [Fact]
        public void ASessionRefusedAgainAfterItsNewLoginEndsWithTheError()
        {
            // No session serves any command, so the new login is refused as well, and the result
            // carries the server's 451 and its message.
            using (ShortSessionServer server = new ShortSessionServer(0))
            {
                CourierService svc = new CourierService();
                svc.ClientObject = new Courier(svc, server.BaseUrl);
                svc.SetLogin(ServerFixture.User, ServerFixture.Password);
                ICommandResult1 profile = svc.GetProfile();
                Assert.Equal(ResultCode.ServiceError, profile.Code);
                Assert.Equal(451, profile.ServerErrorId);
                Assert.Equal("bad session", profile.ServerMessage);
            }
        }
    }
}
