/*
 * Drives the plain Client through its handler table by key name and checks the settings access.
 * SetParameters builds the argument set for a key, Table.Run starts it, and each Wait<T> blocks
 * until the matching Completed event hands over its arguments. The settings test reads keys from
 * the configuration, from a resource set, from an ApplicationSettingsBase object and from a
 * caller's fallback, then reads from two instances on two threads at once.
 */
using System.Configuration;
using System.Threading.Tasks;
using ObvoRia;
using ObvoRia.SiteSvc;
using Xunit;

namespace ObvoRia.Tests
{
    /// <summary>
    /// The plain Client's own keys, reached through its handler table, and the settings access.
    /// </summary>
    [Collection("server")]
    public class ClientTests
    {
        [Fact]
        public void ZSLoginThenZSCheckInOnTheSendHost()
        {
            Client client = new Client();
            Wait<LoginZCompletedArgs> login = new Wait<LoginZCompletedArgs>();
            Wait<CheckInZCompletedArgs> checkIn = new Wait<CheckInZCompletedArgs>();
            client.LoginZCompleted += (s, e) => login.Set(e);
            client.CheckInZCompleted += (s, e) => checkIn.Set(e);

            // The result of the login arrives only through LoginZCompleted, which the Wait
            // captures.
            client.Table.Run("ZSLogin", true, client.SetParameters(new TrackingObject(), "ZSLogin", ServerFixture.User, ServerFixture.Password, 1));
            LoginZCompletedArgs loggedIn = login.Get();
            Assert.Equal(ResultCode.Success, loggedIn.Result.Code);
            Assert.Equal("member", loggedIn.Data["accounttype"]);
            // A successful login records its user on the client.
            Assert.Equal(ServerFixture.User, client.LastUser);

            // The session id returned by the login is what the check-in is given.
            client.Table.Run("ZSCheckIn", true, client.SetParameters(new TrackingObject(), "ZSCheckIn", loggedIn.Data["session_id"]));
            CheckInZCompletedArgs checkedIn = checkIn.Get();
            Assert.Equal(ResultCode.Success, checkedIn.Result.Code);
            Assert.Equal(ServerFixture.User, checkedIn.Data["addr"]);
        }

        [Fact]
        public void ZSLoginWithoutAPasswordSendsNothing()
        {
            Client client = new Client();
            Wait<LoginZCompletedArgs> login = new Wait<LoginZCompletedArgs>();
            client.LoginZCompleted += (s, e) => login.Set(e);
            // An empty password yields NoCredentials through the same completion event.
            client.Table.Run("ZSLogin", true, client.SetParameters(new TrackingObject(), "ZSLogin", ServerFixture.User, "", 1));
            Assert.Equal(ResultCode.NoCredentials, login.Get().Result.Code);
        }

        class TestSettings : ApplicationSettingsBase
        {
            /// <summary>
            /// With no stored user value, the DefaultSettingValue attribute supplies "dev".
            /// </summary>
            [UserScopedSetting, DefaultSettingValue("dev")]
            public string YSIAddress { get { return (string)this["YSIAddress"]; } }
        }

        [Fact]
        public void KeysComeFromTheConfigResourcesOrSettings()
        {
            Assert.Equal("false", SA.ReadConfigurationKey("UseHTTPS"));
            // This resource source answers "test" for the same key that the settings source
            // answers as "dev".
            Assert.Equal("test", new SettingsAccess("ObvoRia.Tests.TestKeys", typeof(ClientTests)).ReadKey("YSIAddress"));
            Assert.Equal("dev", new SettingsAccess(new TestSettings()).ReadKey("YSIAddress"));
            // For a key found nowhere, ReplaceValue returns the fallback it was given.
            Assert.Equal("fallback", new SettingsAccess().ReplaceValue("NoSuchKey", "fallback"));
            Assert.Equal("false", SA.ReadKey("UseHTTPS"));

            // Two instances read at once, each from its own source.
            SettingsAccess resources = new SettingsAccess("ObvoRia.Tests.TestKeys", typeof(ClientTests));
            SettingsAccess settings = new SettingsAccess(new TestSettings());
            // Each loop counts reads that came back with the other instance's value; joining both
            // counts into one string shows both in a single failure message.
            Task<int> other = Task.Run(() => { int wrong = 0; for (int i = 0; i < 50000; i++) if (resources.ReadKey("YSIAddress") != "test") wrong++; return wrong; });
            int mine = 0;
            for (int i = 0; i < 50000; i++) if (settings.ReadKey("YSIAddress") != "dev") mine++;
            Assert.Equal("0 0", other.Result + " " + mine);
            // After the concurrent reads, the static SA still answers from the configuration.
            Assert.Equal("false", SA.ReadKey("UseHTTPS"));
        }
    }
}
