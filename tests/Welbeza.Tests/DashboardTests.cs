/*
 * Starts the dashboard Windows service from its own executable in a second application domain and
 * calls it through a .NET Remoting TCP proxy, as an outside client would. The service is given a
 * copy of its config that names a free loopback port. xUnit's IClassFixture builds one
 * DashboardServiceFixture for all of DashboardTests, so every test talks to the same running
 * service and shares its cache. Test data is added inside the service's domain with
 * AppDomain.DoCallBack, because static state such as EntityStore.ForTenant exists separately in
 * each domain. Each added announcement gets a fresh title, so output left over from earlier tests
 * cannot satisfy the assertions.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Text;
using System.Threading;
using System.Xml;
using IDashboardServer;
using Welbeza.AppServer;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// The dashboard service (007) started by its own Main in an application domain of its own
    /// (its App.config with a free port), called over TCP on 127.0.0.1 like any client.
    /// </summary>
    public class DashboardServiceFixture : IDisposable
    {
        public readonly AppDomain ServiceDomain;
        public readonly IDashboardServer.IDashboardServer Server;

        public DashboardServiceFixture()
        {
            // Binding port 0 makes the OS choose a free loopback port. The listener is stopped
            // straight away so the service can bind that port itself.
            TcpListener obj_Listener = new TcpListener(IPAddress.Loopback, 0);
            obj_Listener.Start();
            int int_Port = ((IPEndPoint)obj_Listener.LocalEndpoint).Port;
            obj_Listener.Stop();

            string str_Folder = AppDomain.CurrentDomain.BaseDirectory;
            string str_Exe = Path.Combine(str_Folder, "Welbeza.Services.WindowsService.exe");
            XmlDocument obj_Config = new XmlDocument();
            obj_Config.Load(str_Exe + ".config");
            ((XmlElement)obj_Config.SelectSingleNode("configuration/appSettings/add[@key='DashboardServerPort']")).SetAttribute("value", int_Port.ToString());
            // The file name includes the port, so each fixture writes its own config file instead
            // of overwriting another run's.
            string str_ConfigPath = Path.Combine(Path.GetTempPath(), "DashboardTests_" + int_Port + ".config");
            obj_Config.Save(str_ConfigPath);

            AppDomainSetup obj_Setup = new AppDomainSetup();
            obj_Setup.ApplicationBase = str_Folder;
            obj_Setup.ConfigurationFile = str_ConfigPath;
            // ApplicationBase is the test output folder, so the service loads its assemblies from
            // there while reading the edited config.
            ServiceDomain = AppDomain.CreateDomain("DashboardService", null, obj_Setup);
            AppDomain obj_Domain = ServiceDomain;
            // ExecuteAssembly runs the service's Main with "-console" and blocks until Main
            // returns. It therefore runs on a background thread, which lets the constructor go on
            // and does not keep the test process alive.
            Thread obj_Thread = new Thread(() => obj_Domain.ExecuteAssembly(str_Exe, new string[] { "-console" }));
            obj_Thread.IsBackground = true;
            obj_Thread.Start();

            // The loop polls for up to 100 × 100 ms, about 10 seconds, until the port accepts a
            // connection. If it never does, the loop simply ends and the first remote call fails
            // instead.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", int_Port)) { }
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // The channel gets a name so Dispose can find it again through
            // ChannelServices.GetChannel.
            System.Collections.Hashtable obj_Properties = new System.Collections.Hashtable();
            obj_Properties["name"] = "DashboardTestsClient";
            ChannelServices.RegisterChannel(new TcpClientChannel(obj_Properties, null), false);
            // GetObject only builds a proxy; no connection is made until the first method call on
            // Server.
            Server = (IDashboardServer.IDashboardServer)Activator.GetObject(typeof(IDashboardServer.IDashboardServer), "tcp://127.0.0.1:" + int_Port + "/DashboardServer");
        }

        public void Dispose()
        {
            ChannelServices.UnregisterChannel(ChannelServices.GetChannel("DashboardTestsClient"));
        }
    }

    public class DashboardTests : IClassFixture<DashboardServiceFixture>
    {
        private readonly DashboardServiceFixture m_Fixture;

        public DashboardTests(DashboardServiceFixture Fixture)
        {
            m_Fixture = Fixture;
        }

        #region Helpers
        /// <summary>
        /// Every dashboard call uses session "S1", user "1", DemoTenant, en-US and no
        /// AdditionalInfo.
        /// </summary>
        private string Dashboard(string Name, string Page, out StringBuilder Html, out string ID)
        {
            return m_Fixture.Server.GenerateDashboard(Name, Page, out Html, out ID, "S1", "1", "DemoTenant", "en-US", null);
        }

        /// <summary>
        /// Channel calls always target dashboard 7001. Explicit is passed as the final argument;
        /// the cache tests below show that true regenerates the channel instead of serving it from
        /// cache.
        /// </summary>
        private string Channel(string PageID, string ChannelID, bool Explicit, out StringBuilder Html, string UserID = "1")
        {
            string str_Name;
            return m_Fixture.Server.GenerateDashboardChannel("7001", PageID, ChannelID, out Html, out str_Name, "S1", UserID, "DemoTenant", "en-US", null, Explicit);
        }

        // Runs in the service's domain: a new active announcement in the tenant's store.
        private static void AddAnnouncement()
        {
            XmlDocument obj_Doc = new XmlDocument();
            // DoCallBack's delegate takes no arguments, so the title travels through the domain
            // data slot that AddAnnouncementInService fills before the callback.
            obj_Doc.LoadXml("<ANNOUNCEMENT><ANNOUNCEMENTTITLE>" + AppDomain.CurrentDomain.GetData("Title") + "</ANNOUNCEMENTTITLE><ANNOUNCEMENTSTATUS>Active</ANNOUNCEMENTSTATUS></ANNOUNCEMENT>");
            EntityStore.ForTenant("DemoTenant").CreateEntity(obj_Doc.DocumentElement);
        }

        // Runs in the service's domain: user 3's personalisation of the announcements channel 7022.
        private static void AddPersonalisation()
        {
            XmlDocument obj_Doc = new XmlDocument();
            obj_Doc.LoadXml("<OBJECTPERSONALIZATION><USERID>3</USERID><OBJECTID>7022</OBJECTID><OBJPERSONALIZATIONDETAILS><CONFIGURATION><Rows>5</Rows></CONFIGURATION></OBJPERSONALIZATIONDETAILS></OBJECTPERSONALIZATION>");
            EntityStore.ForTenant("DemoTenant").CreateEntity(obj_Doc.DocumentElement);
        }

        private string AddAnnouncementInService()
        {
            // A GUID makes the title unique, so assertions cannot match an announcement added by
            // an earlier test on the shared service.
            string str_Title = "Notice " + Guid.NewGuid().ToString("N");
            m_Fixture.ServiceDomain.SetData("Title", str_Title);
            m_Fixture.ServiceDomain.DoCallBack(AddAnnouncement);
            return str_Title;
        }
        #endregion

        /// <summary>
        /// Invoke always throws, so every request run on this generator fails.
        /// </summary>
        private class FailingGenerator : Welbeza.Services.WindowsService.DashboardGenerator.Generator
        {
            public FailingGenerator() : base(1) { }

            public override void Invoke(object Context)
            {
                throw new InvalidOperationException("Channel failed");
            }
        }

        [Fact]
        public void Generator_FailingRequestFreesItsSlotForTheQueuedOne()
        {
            FailingGenerator objGenerator = new FailingGenerator();
            Welbeza.Services.WindowsService.DashboardGenerator.DashboardCacheManager.CacheManager objCache = null;
            Welbeza.Services.WindowsService.DashboardGenerator.GeneratorThreadContextData[] arr_Requests = new Welbeza.Services.WindowsService.DashboardGenerator.GeneratorThreadContextData[2];
            for (int i = 0; i < arr_Requests.Length; i++)
            {
                arr_Requests[i] = new Welbeza.Services.WindowsService.DashboardGenerator.GeneratorThreadContextData(
                    new Welbeza.Services.WindowsService.DashboardGenerator.DashboardCommon.InputParameters(1, "S1", "1", "DemoTenant", "en-US"), 1, ref objCache);
                // Both requests go to the same generator, which was constructed with 1; the second
                // is started while the first is failing.
                objGenerator.Run(arr_Requests[i]);
            }
            // Task.Run with Wait(10000) turns a hang in WaitForAll into a failed assertion rather
            // than a stuck test run.
            Assert.True(System.Threading.Tasks.Task.Run(() => objGenerator.WaitForAll()).Wait(10000));
        }

        [Fact]
        public void GenerateDashboard_TabbedPagesWithChannels_TwiceInARow()
        {
            // The second pass repeats the request after the first pass has run, and it must give
            // the same HTML.
            for (int i = 0; i < 2; i++)
            {
                StringBuilder obj_Html;
                string str_ID;
                Assert.Null(Dashboard("MyDashboard", "Default", out obj_Html, out str_ID));
                Assert.Equal("7001", str_ID);
                string str_Html = obj_Html.ToString();
                Assert.Contains(">Overview</a>", str_Html);
                Assert.Contains(">News</a>", str_Html);
                Assert.Contains("Welcome to the DemoTenant dashboard.", str_Html);
                Assert.Contains("<td>Spring campaign launched</td><td>Marketing office</td>", str_Html);
                Assert.DoesNotContain("Old price list", str_Html);
            }
        }

        [Fact]
        public void GenerateDashboardPage_PageWithItsChannels()
        {
            StringBuilder obj_Html;
            string str_Name;
            Assert.Null(m_Fixture.Server.GenerateDashboardPage("7001", "7012", out obj_Html, out str_Name, "S1", "1", "DemoTenant", "en-US", null));
            Assert.Equal("News", str_Name);
            // The channel's div id joins the dashboard, page and channel IDs, here
            // D7001_P7012_C7022.
            Assert.Contains("Div_Channel_D7001_P7012_C7022", obj_Html.ToString());
            Assert.Contains("Announcements are posted by the marketing office.", obj_Html.ToString());
        }

        [Fact]
        public void GenerateDashboardChannel_RendersTheChannel()
        {
            StringBuilder obj_Html;
            string str_Name;
            Assert.Null(m_Fixture.Server.GenerateDashboardChannel("7001", "7011", "7021", out obj_Html, out str_Name, "S1", "1", "DemoTenant", "en-US", null, false));
            Assert.Equal("Welcome", str_Name);
            Assert.Contains("<p class=\"Text\">Welcome to the DemoTenant dashboard.</p>", obj_Html.ToString());
        }

        [Fact]
        public void FailingChannel_AnswersTheConfiguredFailureHtmlWithItsError()
        {
            StringBuilder obj_Html;
            string str_Name;
            // AdditionalInfo must come encrypted; plain XML fails to decrypt.
            string str_Error = m_Fixture.Server.GenerateDashboardChannel("7001", "7011", "7021", out obj_Html, out str_Name, "S1", "1", "DemoTenant", "en-US", "<AdditionalInfo/>", false);
            // The error code comes back as the return value, and the configured failure text is
            // still written into the HTML.
            Assert.Contains("DASHBOARDGENERATOR_CHANNELGENERATOR_FAILED", str_Error);
            Assert.Contains("The channel could not be generated.", obj_Html.ToString());
        }

        [Fact]
        public void UnknownChannel_AnswersAnError()
        {
            StringBuilder obj_Html;
            Assert.Contains("Channel Information returned is null", Channel("7011", "8888", false, out obj_Html));
        }

        [Fact]
        public void DoInvalidateCache_NextChannelCallRegenerates()
        {
            StringBuilder obj_Html;
            // The first call fills the cache for channel 7022; the second call still lacks the new
            // title, which shows it was served from cache.
            Assert.Null(Channel("7011", "7022", false, out obj_Html));
            string str_Title = AddAnnouncementInService();
            Assert.Null(Channel("7011", "7022", false, out obj_Html));
            Assert.DoesNotContain(str_Title, obj_Html.ToString());

            // Invalidating by channel ID makes the next non-explicit call regenerate the channel,
            // which then shows the title.
            Assert.Null(m_Fixture.Server.DoInvalidateCache(InvalidateCache.Channel, "7022", "S1", "1", "DemoTenant", "en-US"));
            Assert.Null(Channel("7011", "7022", false, out obj_Html));
            Assert.Contains(str_Title, obj_Html.ToString());
        }

        [Fact]
        public void CachedChannel_ServedFromCache_UntilExplicitGenerate()
        {
            StringBuilder obj_Html;
            Assert.Null(Channel("7012", "7022", false, out obj_Html));
            string str_Title = AddAnnouncementInService();
            Assert.Null(Channel("7012", "7022", false, out obj_Html));
            Assert.DoesNotContain(str_Title, obj_Html.ToString());
            // The explicit call regenerates the channel, and the non-explicit call after it still
            // shows the title, so the explicit result also replaced the cached copy.
            Assert.Null(Channel("7012", "7022", true, out obj_Html));
            Assert.Contains(str_Title, obj_Html.ToString());
            Assert.Null(Channel("7012", "7022", false, out obj_Html));
            Assert.Contains(str_Title, obj_Html.ToString());
        }

        [Fact]
        public void PersonalisedChannel_NeitherServedFromNorStoredInTheSharedCache()
        {
            StringBuilder obj_Html;
            // The explicit call puts output without the new title into the shared cache. User 3,
            // who has a personalisation, then gets fresh output that includes the title. User 1's
            // next call still lacks it, so user 3's output was not stored in the shared cache.
            Assert.Null(Channel("7011", "7022", true, out obj_Html));
            m_Fixture.ServiceDomain.DoCallBack(AddPersonalisation);
            string str_Title = AddAnnouncementInService();
            Assert.Null(Channel("7011", "7022", false, out obj_Html, "3"));
            Assert.Contains(str_Title, obj_Html.ToString());
            Assert.Null(Channel("7011", "7022", false, out obj_Html));
            Assert.DoesNotContain(str_Title, obj_Html.ToString());
        }

        [Fact]
        public void Dashboard_UnpublishedOrUndefined_RendersItsMessage()
        {
            StringBuilder obj_Html;
            string str_ID;
            // An unpublished dashboard still returns its ID and a null error, and only its HTML
            // carries the message; an undefined one returns a null ID.
            Assert.Null(Dashboard("DraftDashboard", "Default", out obj_Html, out str_ID));
            Assert.Equal("7002", str_ID);
            Assert.Contains("The dashboard is not published.", obj_Html.ToString());

            Assert.Null(Dashboard("NoSuchDashboard", "Default", out obj_Html, out str_ID));
            Assert.Null(str_ID);
            Assert.Contains("The dashboard is not defined.", obj_Html.ToString());
        }

        [Fact]
        public void Page_RequestedSelectedOnly_UnknownFallsBackToAllWithDefaultSelected()
        {
            StringBuilder obj_Html;
            string str_ID;
            // Asking for page 7012 selects that page and leaves out the Overview text.
            Assert.Null(Dashboard("MyDashboard", "7012", out obj_Html, out str_ID));
            Assert.Contains("id=\"DSHB_SelectedPageUniqueID\" value=\"D7001_PID:7012\"", obj_Html.ToString());
            Assert.DoesNotContain("Welcome to the DemoTenant dashboard.", obj_Html.ToString());

            // Unknown page 9999 falls back to all pages with 7011 selected, so content from 7012
            // is present as well.
            Assert.Null(Dashboard("MyDashboard", "9999", out obj_Html, out str_ID));
            Assert.Contains("id=\"DSHB_SelectedPageUniqueID\" value=\"D7001_PID:7011\"", obj_Html.ToString());
            Assert.Contains("Announcements are posted by the marketing office.", obj_Html.ToString());

            string str_Name;
            // The single-page call does not fall back: it returns a null name and the "not
            // published" text.
            Assert.Null(m_Fixture.Server.GenerateDashboardPage("7001", "9999", out obj_Html, out str_Name, "S1", "1", "DemoTenant", "en-US", null));
            Assert.Null(str_Name);
            Assert.Contains("The page is not published.", obj_Html.ToString());
        }
    }
}
