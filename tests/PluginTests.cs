/*
 * Exercises both plugin DLLs through Host against a TradeServer started on a free loopback port
 * for each test, since xUnit builds a new instance per test and disposes it afterwards. The
 * constructor resets Systems/CurServer to 0 in Configuration.xml, uses trader 1001 with password
 * 111111, and starts the server from traders.txt in the output directory. Load rewrites the
 * plugin's in-memory config so its telecom and netcom server lists point at chosen ports before
 * Initialize reads them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml;
using PluginHost;
using PluginInterface;
using ToolsLibrary.util;
using TradeServer;
using Xunit;

namespace PluginTests
{
    /// <summary>
    /// 两个插件的各项功能：由宿主示例加载，与在空闲端口上启动的交易服务器替身通讯
    /// </summary>
    public class PluginTests : IDisposable
    {
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        private readonly int port = FreePort();
        private readonly Server server;
        private readonly Host host;

        public PluginTests()
        {
            // This reset runs first because some tests save CurServer to the shared file, so each
            // test starts from 0 whatever an earlier one wrote.
            new Configuration().updateValue("Systems", "CurServer", "0");
            host = new Host();
            host.SysLogonInfo.TraderID = "1001";
            host.SysLogonInfo.Password = "111111";
            // traders.txt must list 1001 with 111111 for the logon tests to pass; server state
            // such as password and logon flag is fresh for each test.
            server = new Server(Path.Combine(BaseDir, "traders.txt"), new[] { port });
            server.Start();
        }

        public void Dispose()
        {
            // Closing the listener makes the server's accept loop return.
            server.Stop();
        }

        private static int FreePort()
        {
            // Binding port 0 lets the system pick an unused port. Because the listener stops at
            // once, the port is only likely to stay free. Tests also use such a port, with nothing
            // started on it, as an unreachable server.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>
        /// 宿主加载插件后，把其配置的电信、网通服务器指向给定端口，再初始化
        /// </summary>
        private IPlugin Load(string dll, string curTelecomServer, int netcomPort, params int[] telecomPorts)
        {
            // The document edited below is the same object the host keeps, so Initialize sees the
            // edits; nothing is written to disk, and a DLL without a config file beside it fails
            // here with a null document.
            IPlugin plugin = host.Load(Path.Combine(BaseDir, dll));
            XmlDocument doc = ConfigOf(plugin).XmlDoc;
            // With "0" the tests expect the single listed telecom server to be used; with "-1" any
            // one of the list is accepted.
            doc.SelectSingleNode("ConfigInfo/CurTelecomServer").InnerText = curTelecomServer;
            SetServers(doc.SelectSingleNode("ConfigInfo/AllTelecomServer"), telecomPorts);
            SetServers(doc.SelectSingleNode("ConfigInfo/AllNetcomServer"), netcomPort);
            plugin.Initialize();
            return plugin;
        }

        private IPlugin Load(string dll)
        {
            // By default, telecom and netcom both point at the running server.
            return Load(dll, "0", port, port);
        }

        private PluginConfigInfo ConfigOf(IPlugin plugin)
        {
            return (PluginConfigInfo)host.HtConfigInfo[plugin.Name];
        }

        private static void SetServers(XmlNode list, params int[] ports)
        {
            list.RemoveAll();
            foreach (int serverPort in ports)
            {
                XmlElement server = list.OwnerDocument.CreateElement("Server");
                server.InnerXml = "<IPAddress>127.0.0.1</IPAddress><Port>" + serverPort + "</Port>";
                list.AppendChild(server);
            }
        }

        private string Page(IPlugin plugin, string page, int pagePort)
        {
            return "http://127.0.0.1:" + pagePort + ConfigOf(plugin).XmlDoc.SelectSingleNode("ConfigInfo/" + page).InnerText;
        }

        [Theory, InlineData("DelayPlugin.dll"), InlineData("ReportPlugin.dll")]
        public void Initialize_FixedServer_TakesAddressFromConfig(string dll)
        {
            IPlugin plugin = Load(dll);
            Assert.True(plugin.IsEnable);
            Assert.Equal("127.0.0.1", plugin.IpAddress);
            Assert.Equal(port, plugin.Port);
            Assert.Equal("http://127.0.0.1:" + port + "/tradeweb/httpXmlServlet", plugin.CommunicationUrl);
        }

        [Theory, InlineData("DelayPlugin.dll"), InlineData("ReportPlugin.dll")]
        public void Initialize_RandomServer_PicksOneOfTheList(string dll)
        {
            int[] ports = { 17001, 17002, 17003 };
            // Nothing listens on these ports; only the choice made by Initialize is checked, not a
            // connection.
            Assert.Contains(Load(dll, "-1", port, ports).Port, ports);
        }

        [Theory, InlineData("DelayPlugin.dll"), InlineData("ReportPlugin.dll")]
        public void Initialize_WithoutConfig_DisablesPlugin(string dll)
        {
            IPlugin plugin = host.Load(Path.Combine(BaseDir, dll));
            // Both a missing table entry and an entry whose XmlDoc is null must leave the plugin
            // disabled.
            host.HtConfigInfo.Remove(plugin.Name);
            plugin.Initialize();
            Assert.False(plugin.IsEnable);
            host.HtConfigInfo[plugin.Name] = new PluginConfigInfo();
            plugin.Initialize();
            Assert.False(plugin.IsEnable);
        }

        [Fact]
        public void Configuration_UpdateValue_IsReadByNewConfiguration()
        {
            new Configuration().updateValue("Systems", "CurServer", "1");
            Assert.Equal("1", new Configuration().getSection("Systems")["CurServer"]);
        }

        [Fact]
        public void Tools_TextThatIsNoNumberOrBoolean_GivesZeroOrFalse()
        {
            Assert.Equal(-1, Tools.StrToInt("-1"));
            Assert.Equal(0, Tools.StrToInt("abc"));
            Assert.True(Tools.StrToBool("true"));
            Assert.False(Tools.StrToBool("yes"));
        }

        [Theory, InlineData("DelayPlugin.dll"), InlineData("ReportPlugin.dll")]
        public void Logon_NothingListening_FalseWithFailureMessage(string dll)
        {
            // The only telecom server is a port with no listener, so Logon must return false with
            // a message rather than throw.
            IPlugin plugin = Load(dll, "0", port, FreePort());
            string info = string.Empty;
            Assert.False(plugin.Logon(ref info));
            Assert.NotEmpty(info);
        }

        [Theory, InlineData("DelayPlugin.dll"), InlineData("ReportPlugin.dll")]
        public void Logon_CopiesPreviousLogonAndRejectsWrongPassword(string dll)
        {
            IPlugin plugin = Load(dll);
            string info = string.Empty;
            Assert.True(plugin.Logon(ref info), info);
            // On the first logon the password still equals the file's, so the server replies with
            // an empty LastTime and ChgPWD true. The second logon then reports the first one's
            // time and the loopback IP.
            Assert.Equal(string.Empty, host.SysLogonInfo.LastTime);
            Assert.True(host.SysLogonInfo.ChgPWD);
            Assert.True(plugin.Logon(ref info), info);
            Assert.NotEmpty(host.SysLogonInfo.LastTime);
            Assert.Equal("127.0.0.1", host.SysLogonInfo.LastIP);

            host.SysLogonInfo.Password = "wrong";
            Assert.False(plugin.Logon(ref info));
            Assert.Contains("密码错误", info);
        }

        [Theory, InlineData("DelayPlugin.dll"), InlineData("ReportPlugin.dll")]
        public void ChgPWD_NewPasswordLogsOnAndWrongOldPasswordFails(string dll)
        {
            IPlugin plugin = Load(dll);
            string info = string.Empty;
            // A wrong old password fails before the right one changes it. Afterwards the password
            // differs from the file's, so the next logon reports ChgPWD false.
            Assert.False(plugin.chgPWD("654321", "wrong", ref info));
            Assert.Contains("原密码错误", info);
            Assert.True(plugin.chgPWD("654321", "111111", ref info), info);
            host.SysLogonInfo.Password = "654321";
            Assert.True(plugin.Logon(ref info), info);
            Assert.False(host.SysLogonInfo.ChgPWD);
        }

        [Theory, InlineData("DelayPlugin.dll"), InlineData("ReportPlugin.dll")]
        public void GetFormLogined_ChecksTraderThenOpensLoginedUrl(string dll)
        {
            IPlugin plugin = Load(dll);
            string info = string.Empty;
            // The server reports a trader as logged on only after Logon, so the first call must
            // give no form and a message.
            Assert.Null(plugin.GetForm(true, ref info));
            Assert.Contains("没有权限登陆", info);
            Assert.True(plugin.Logon(ref info), info);
            Assert.Equal(Page(plugin, "LoginedUrl", port), plugin.GetForm(true, ref info).Text);
        }

        [Theory, InlineData("DelayPlugin.dll"), InlineData("ReportPlugin.dll")]
        public void Dispose_ClosesFormsAndLogsOff(string dll)
        {
            IPlugin plugin = Load(dll);
            string info = string.Empty;
            Assert.True(plugin.Logon(ref info), info);
            Form form = plugin.GetForm(true, ref info);
            // After Dispose the earlier form is disposed, and a freshly loaded plugin gets no
            // logged-on form, which shows the trader was logged off on the server.
            plugin.Dispose();
            Assert.True(form.IsDisposed);
            Assert.Null(Load(dll).GetForm(true, ref info));
        }

        [Theory, InlineData("DelayPlugin.dll"), InlineData("ReportPlugin.dll")]
        public void GetFormPreLogin_FallsOverToNetcomAndSavesCurServer(string dll)
        {
            // closed is a port nothing listens on, used as the only telecom server, while the
            // netcom host name is made unresolvable.
            int closed = FreePort();
            string info = string.Empty;
            IPlugin plugin = Load(dll, "-1", port, closed);
            ConfigOf(plugin).XmlDoc.SelectSingleNode("ConfigInfo/AllNetcomServer/Server/IPAddress").InnerText = "no.such.host.invalid";
            Form form = plugin.GetForm(false, ref info);
            // With netcom unresolvable, the form stays on the telecom address and CurServer
            // remains 0.
            Assert.Equal(Page(plugin, "PreLoginUrl", closed), form.Text);
            Assert.Equal("0", new Configuration().getSection("Systems")["CurServer"]);
            form.Dispose();
            // Once the first form is disposed, GetForm must hand out a new, undisposed form.
            Assert.False(plugin.GetForm(false, ref info).IsDisposed);

            // Reloading replaces the config entry, so netcom points at the running server again;
            // the form then uses it, and CurServer is saved as 1.
            plugin = Load(dll, "-1", port, closed);
            Assert.Equal(Page(plugin, "PreLoginUrl", port), plugin.GetForm(false, ref info).Text);
            Assert.Equal("1", new Configuration().getSection("Systems")["CurServer"]);
        }
    }
}
