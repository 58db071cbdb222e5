/*
 * Runs the YouSendIt client's calls end to end over HTTPS, each test in its own temporary folder
 * from TempFiles. Every call follows one pattern: subscribe a handler that hands the completion
 * args to a Wait, start the async call, then block in Wait.Get. Login stores the returned token on
 * the shared client, so it has to come before the calls that follow it. Send chains prepare,
 * upload and commit, passing the item id and upload URL from prepare into the next two steps.
 * Results come back either in the args' ServiceResult or on the TrackingObject given to the call.
 */
using System;
using System.IO;
using System.Linq;
using ObvoRia;
using ObvoRia.Comm.YSI;
using ObvoRia.SiteSvc;
using Xunit;

namespace ObvoRia.Tests
{
    /// <summary>
    /// YouSendIt's jobs against the server stand-in's YSI API, over HTTPS.
    /// </summary>
    [Collection("server")]
    public class YouSendItTests : TempFiles
    {
        private const string Host = "api.ysi-test.example:8443";
        /// <summary>
        /// xUnit builds a new test class instance for each test, so the token and handlers added to
        /// this client last for one test only.
        /// </summary>
        private readonly YouSendIt ysi = new YouSendIt(null, Host);

        /// <summary>
        /// Asking for the collection fixture makes xUnit create it once for the whole "server"
        /// collection; the instance is not kept.
        /// </summary>
        public YouSendItTests(ServerFixture server)
        {
        }

        /// <summary>
        /// A null password selects the overload without one, which the tests use for guest logins.
        /// Each call binds a new handler to its own local Wait, so later completions also reach
        /// earlier handlers but only set Waits that were already read.
        /// </summary>
        private ServiceResult Login(string user, string password)
        {
            Wait<LoginYCompletedArgs> login = new Wait<LoginYCompletedArgs>();
            ysi.LoginYCompleted += (s, e) => login.Set(e);
            if (password == null) ysi.LoginAsync(user, new TrackingObject());
            else ysi.LoginAsync(user, password, new TrackingObject());
            // Get throws TimeoutException after 30 seconds instead of returning a default value.
            ServiceResult sr = login.Get().ServiceResult;
            ysi.Token = sr.Values["token"];
            return sr;
        }

        /// <summary>
        /// Logs in, prepares a send, uploads a file of the given length and commits it; returns the
        /// item id and the file.
        /// </summary>
        private string Send(int length, out string path, out string downloadUrl)
        {
            Login(ServerFixture.User, ServerFixture.Password);
            Wait<PrepareSendYCompletedArgs> prepare = new Wait<PrepareSendYCompletedArgs>();
            ysi.PrepareSendYCompleted += (s, e) => prepare.Set(e);
            ysi.PrepareSendAsync("bob@example.org", 1, "files", "see attached", false, true, null, new TrackingObject());
            ServiceResult prepared = prepare.Get().ServiceResult;
            Assert.Equal(ResultCode.Success, prepared.Result.Code);
            // The item id names the send for both the upload and the commit, and it is what the
            // other tests look up later.
            string id = prepared.Values["itemId"];

            // The fixed name is what ItemInfo is checked against. The bytes are seeded by the
            // length, so the same length always gives the same content.
            path = MakeFile(length, "report.bin");
            Wait<UploadFileYCompletedArgs> upload = new Wait<UploadFileYCompletedArgs>();
            ysi.UploadFileYCompleted += (s, e) => upload.Set(e);
            ysi.UploadFileAsync(id, prepared.Values["uploadUrl"], path, new TrackingObject());
            Assert.Equal(ResultCode.Success, upload.Get().Result.Code);

            Wait<CommitSendYCompletedArgs> commit = new Wait<CommitSendYCompletedArgs>();
            ysi.CommitSendYCompleted += (s, e) => commit.Set(e);
            TrackingObject to = new TrackingObject();
            // The commit delivers the download URL on this TrackingObject, so it is held in a
            // local and read after completion.
            ysi.CommitSendAsync(id, to);
            Assert.Equal(ResultCode.Success, commit.Get().Result.Code);
            downloadUrl = to.DownloadURL;
            return id;
        }

        [Fact]
        public void MemberAndGuestLogInWithTheirKind()
        {
            ServiceResult member = Login(ServerFixture.User, ServerFixture.Password);
            Assert.Equal(ResultCode.Success, member.Result.Code);
            Assert.Equal("member", member.Values["type"]);

            ServiceResult guest = Login("guest@example.org", null);
            Assert.Equal(ResultCode.Success, guest.Result.Code);
            Assert.Equal("guest", guest.Values["type"]);
            Assert.NotEqual(member.Values["token"], guest.Values["token"]);

            // A wrong password still completes rather than throwing, with a service error whose
            // server error id is 401.
            ServiceResult wrong = Login(ServerFixture.User, "wrong");
            Assert.Equal(ResultCode.ServiceError, wrong.Result.Code);
            Assert.Equal(401, wrong.Result.ServerErrorId);
        }

        [Fact]
        public void UploadStatusReportsTheBytesTaken()
        {
            Login(ServerFixture.User, ServerFixture.Password);
            Wait<PrepareSendYCompletedArgs> prepare = new Wait<PrepareSendYCompletedArgs>();
            ysi.PrepareSendYCompleted += (s, e) => prepare.Set(e);
            // This overload takes a parameter object and sets only the recipients and the file
            // count, before anything has been uploaded, so the status below is none and the byte
            // count is zero.
            ysi.PrepareSendAsync(new PrepareSendParams { Recipients = "bob@example.org", Files = 1 }, new TrackingObject());
            string uploadUrl = prepare.Get().ServiceResult.Values["uploadUrl"];

            Wait<UploadStatusYCompletedArgs> status = new Wait<UploadStatusYCompletedArgs>();
            ysi.UploadStatusYCompleted += (s, e) => status.Set(e);
            TrackingObject to = new TrackingObject();
            ysi.UploadStatusAsync(uploadUrl, to);
            Assert.Equal(ResultCode.Success, status.Get().Result.Code);
            Assert.Equal("none", to.Result("status"));
            Assert.Equal(0L, to.Result("bytes"));
        }

        [Fact]
        public void ItemsAndCountFollowTheFilter()
        {
            string path, url;
            string id = Send(1000, out path, out url);

            Wait<ItemsYCompletedArgs> items = new Wait<ItemsYCompletedArgs>();
            ysi.ItemsYCompleted += (s, e) => items.Set(e);
            // The result holds a count and entries item1 to itemN, which are joined so the new id
            // can be searched for as a substring.
            ysi.ItemsAsync(ItemType.Sent, ItemFilter.Null, OptionBool.True, OptionBool.Null, 0, 0, new TrackingObject());
            IDataPairList sent = items.Get().ServiceResult.Values;
            int count = int.Parse(sent["count"]);
            Assert.True(count >= 1);
            Assert.Contains(id, string.Join(",", Enumerable.Range(1, count).Select(n => sent["item" + n])));

            Wait<ItemCountYCompletedArgs> counted = new Wait<ItemCountYCompletedArgs>();
            ysi.ItemCountYCompleted += (s, e) => counted.Set(e);
            TrackingObject active = new TrackingObject();
            // ItemCount leaves its answer as a string in ResultValue. With the Active filter it
            // must equal the listed count, so every listed item is still active.
            ysi.ItemCountAsync(ItemType.Sent, ItemFilter.Active, active);
            counted.Get();
            Assert.Equal(count.ToString(), active.ResultValue);

            // The event inside the last Wait stays set, so reusing it would make Get return at
            // once. The handler added above captures this variable and therefore also delivers
            // into the new Wait.
            counted = new Wait<ItemCountYCompletedArgs>();
            ysi.ItemCountYCompleted += (s, e) => counted.Set(e);
            TrackingObject expired = new TrackingObject();
            ysi.ItemCountAsync(ItemType.Sent, ItemFilter.Expired, expired);
            counted.Get();
            Assert.Equal("0", expired.ResultValue);
        }

        [Fact]
        public void ExpirationIsReadBackThroughItemInfo()
        {
            string path, url;
            string id = Send(1000, out path, out url);

            Wait<ItemExpirationYCompletedArgs> expiration = new Wait<ItemExpirationYCompletedArgs>();
            ysi.ItemExpirationYCompleted += (s, e) => expiration.Set(e);
            TrackingObject set = new TrackingObject();
            // The expiry is set 3 days out. The new expiry comes back on the TrackingObject and
            // starts with the UTC date in yyyy-MM-dd form.
            ysi.ItemExpirationAsync(id, 3, set);
            Assert.Equal(ResultCode.Success, expiration.Get().Result.Code);
            Assert.StartsWith(DateTime.UtcNow.AddDays(3).ToString("yyyy-MM-dd"), set.ResultValue);

            Wait<ItemInfoYCompletedArgs> info = new Wait<ItemInfoYCompletedArgs>();
            ysi.ItemInfoYCompleted += (s, e) => info.Set(e);
            TrackingObject read = new TrackingObject();
            ysi.ItemInfoAsync(id, read);
            ServiceResult sr = info.Get().ServiceResult;
            // ItemInfo must echo the expiry string just set, the file name used in Send, and a
            // download URL built from the id.
            Assert.Equal(set.ResultValue, read.Expires);
            Assert.Equal("report.bin", sr.Values["name"]);
            Assert.Equal("https://sendhost.example/download/" + id, read.DownloadURL);
            Assert.Equal("sendhost.example/download/" + id, URIBuilder.SubAddress(read.DownloadURL));
        }

        [Fact]
        public void UserInfoTellsMembersFromGuests()
        {
            // A guest login can still read a member's type and version, which arrive on the
            // TrackingObject.
            Login("guest@example.org", null);
            Wait<UserInfoYCompletedArgs> user = new Wait<UserInfoYCompletedArgs>();
            ysi.UserInfoYCompleted += (s, e) => user.Set(e);
            TrackingObject to = new TrackingObject();
            ysi.UserInfoAsync(ServerFixture.User, to);
            Assert.Equal(ResultCode.Success, user.Get().Result.Code);
            Assert.Equal("member", to.Result("type"));
            Assert.Equal("2.0", to.Result("version"));
        }

        [Fact]
        public void DownloadFetchesTheRedirectIntoTheFile()
        {
            string path, url;
            // The length is 200 KiB plus 17 bytes, so the content does not end on a whole
            // kilobyte.
            Send(200 * 1024 + 17, out path, out url);
            string target = Path.Combine(dir, "downloaded.bin");

            // Both handlers are attached before the call, so neither completion can be missed. A
            // download raises both events, and both must report success.
            Wait<GetStreamCompletedArgs> stream = new Wait<GetStreamCompletedArgs>();
            ysi.GetStreamCompleted += (s, e) => stream.Set(e);
            Wait<DownloadFileYCompletedArgs> download = new Wait<DownloadFileYCompletedArgs>();
            ysi.DownloadFileYCompleted += (s, e) => download.Set(e);
            ysi.DownloadFileAsync(url, target, new TrackingObject());

            Assert.Equal(ResultCode.Success, download.Get().Result.Code);
            Assert.Equal(ResultCode.Success, stream.Get().Result.Code);
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(target));

            // From an offset, the file is made anew with the bytes from there.
            stream = new Wait<GetStreamCompletedArgs>();
            // Only the Waits are replaced. The handlers above capture these variables, so they
            // deliver into the new ones.
            download = new Wait<DownloadFileYCompletedArgs>();
            // Starting from offset 1000 leaves 203817 bytes, the source's 204817 minus the first
            // 1000.
            ysi.DownloadFileAsync(url, target, null, 1000, new TrackingObject());
            Assert.Equal(ResultCode.Success, download.Get().Result.Code);
            Assert.Equal(ResultCode.Success, stream.Get().Result.Code);
            Assert.Equal(File.ReadAllBytes(path).Skip(1000), File.ReadAllBytes(target));

            // A download cut off midway leaves the file closed.
            Assert.Throws<IOException>(() => ObvoRia.Util.Streams.CreateFile(target, new CutOffStream()));
            // FileShare.None throws IOException while any handle to the file is still open, so
            // reaching the end of this line shows the failed CreateFile closed it.
            using (new FileStream(target, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        /// <summary>
        /// A response stream whose connection drops after the first block.
        /// </summary>
        private class CutOffStream : MemoryStream
        {
            public CutOffStream() : base(new byte[100000]) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // The first Read, at position 0, succeeds. Any later Read finds the position moved
                // and throws, however much the first Read took.
                if (Position > 0) throw new IOException("connection lost");
                return base.Read(buffer, offset, count);
            }
        }
    }
}
