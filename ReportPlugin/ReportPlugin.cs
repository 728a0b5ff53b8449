/*
 * Hosts web report pages in browser forms and carries out logon, password change, user check and
 * logoff through a TradeLibrary object. Initialize reads the plugin's XML settings and the host's
 * Systems section, picks carrier 0 or 1 and a server index in that carrier's list (fixed, or a
 * random visiting order kept in NumList), and GetCommunicationUrl turns the index into address,
 * port, URL and a new TradeLibrary. GetForm probes servers with IsConnection, which races a
 * connect thread against a sleep thread, and switches carrier through ConnServer, which re-runs
 * Initialize. Initialize must run before Logon, chgPWD or GetForm, and Dispose logs off only after
 * a logon or user check has succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using ToolsLibrary.util;
using ToolsLibrary.IO;
using PluginInterface;
using TradeInterface.Zenvovel.DataVO;
using HttpTrade.Zenvovel.MEBS.Lib;

namespace ReportPlugin
{
    /// <summary>
    /// 插件接口实现类
    /// </summary>
    public class ReportPlugin : IPlugin
    {
        //定义成员变量==Start
        #region

        #region 静态定义。
        private int myPluginNO = 10;
        /// <summary>
        /// Used as the key into the host's HtConfigInfo table in Initialize, so it must match the
        /// name the host stores this plugin's configuration under.
        /// </summary>
        private string myName = "Report";
        private string myConfigFileName = "Report.xml";//插件配置文件名
        private string myDescription = "远期报表系统插件";
        private string myAuthor = "李华";
        private string myText = string.Empty;
        private bool myIsEnable = true;
        private bool myIsNeedLoad = true;
        #endregion

        #region 动态定义。
        /// <summary>
        /// Overwritten in Initialize by the integer in the DisplayTypes config element when that
        /// element is present.
        /// </summary>
        private DisplayTypes myDisplayType = DisplayTypes.None;//插件在鹰眼平台上显示方式.一般为None.
        private Form myPreLoginForm = null;
        private Form myLoginedForm = null;
        private string myIpAddress = string.Empty;
        private int myPort = 0;
        private string myCommunicationUrl = string.Empty;
        /// <summary>
        /// Passed to Thread.Sleep in TimerOut, so it is in milliseconds; it is read from the host's
        /// Systems section only on the first Initialize call.
        /// </summary>
        private int timeout = 0;//访问超时
        #endregion
        
        #region 变量

        /// <summary>
        /// 请求Url字头
        /// </summary>
        private string strHttp = "http://";
        /// <summary>
        /// 未登陆显示页面
        /// </summary>
        private string PreLoginUrl = "/tradeweb/report/navigator.jsp";
        /// <summary>
        /// 已登录显示页面
        /// </summary>
        private string LoginedUrl = "/tradeweb/report/navigator.jsp";

        /// <summary>
        /// Set by the host through the Host property; every public operation returns failure while
        /// it is null.
        /// </summary>
        private IPluginHost myHost = null;
        /// <summary>
        /// 从配置文件中获取的值
        /// </summary>
        private string strEnable = string.Empty;//插件是否是有效的
        /// <summary>
        /// Copied into myText, which is also used as a prefix in GetForm and Dispose messages.
        /// </summary>
        private string strText = string.Empty;//插件对应的菜单名称
        /// <summary>
        /// 从配置文件中获取的值,电信服务器
        /// </summary>
        private string strCurTelecomServer = string.Empty;//电信当前服务器
        /// <summary>
        /// 从配置文件中获取的值,网通服务器
        /// </summary>
        private string strCurNetcomServer = string.Empty;//网通当前服务器
        /// <summary>
        /// 从配置文件中获取的值
        /// </summary>
        private string strCommunicationUrl = string.Empty;

        /// <summary>
        /// The child list of AllTelecomServer or AllNetcomServer chosen in Initialize;
        /// GetCommunicationUrl indexes into its ChildNodes by server number.
        /// </summary>
        XmlNode xnAllServer = null;
        /// <summary>
        /// Copied from the host's CurServer setting, or from connServer when ConnServer forces a
        /// carrier switch; any value other than 0 selects the second carrier.
        /// </summary>
        int ServerType = -1;//服务器类型 0电信1网通
        /// <summary>
        /// Holds the last index drawn in the shuffle loop of Initialize.
        /// </summary>
        int RandNum = -1;//随机访问系统随机数

        /// <summary>
        /// A random visiting order of server indices; GetForm and ConnServer walk it from index 0,
        /// and ConnServer clears it before Initialize rebuilds it.
        /// </summary>
        List<int> NumList = new List<int>();

        /// <summary>
        /// 标记是否重新连接
        /// </summary>
        bool isconn = false;
        /// <summary>
        /// 标记所连接的服务器类型：0电信，1网通
        /// </summary>
        int connServer = -1;
        /// <summary>
        /// 标记服务器是否随即
        /// </summary>
        bool IsRandServer = false;
        /// <summary>
        /// 标记第一次连接的服务器
        /// </summary>
        bool first = true;

        /// <summary>
        /// Replaced by a new instance on every GetCommunicationUrl call, so it always talks to the
        /// most recently selected server.
        /// </summary>
        private TradeLibrary tradeLibrary = null;

        /// <summary>
        /// 记录第一次连接的服务器地址
        /// </summary>
        string Fir_myIpAddress = string.Empty;
        /// <summary>
        /// 记录第一次连接的服务器端口
        /// </summary>
        string Fir_myPort = string.Empty;

        /// <summary>
        /// Set by a successful Logon or CheckUser; Dispose calls Logoff only when it is true.
        /// </summary>
        bool isLogin = false;

        /// <summary>
        /// Used by GetForm to save the carrier that answered after a switch as the new CurServer
        /// preference.
        /// </summary>
        Configuration config = new Configuration();
        /// <summary>
        /// Result flag of the connection probe, written by IsConnection on the calling thread and
        /// by TestConnServer on the probe thread.
        /// </summary>
        bool testConn = true;

        /// <summary>
        /// 连接对象
        /// </summary>
        Socket socket = null;
        /// <summary>
        /// 远程地址
        /// </summary>
        IPEndPoint hostEP;
        /// <summary>
        /// 连接超时计时器
        /// </summary>
        Thread timer;

        /// <summary>
        /// The probe thread running TestConnServer; IsConnection counts a connect as finished once
        /// this thread has stopped.
        /// </summary>
        Thread thread;

        #endregion

        #endregion
         
        #region 属性
        public string Description { get { return myDescription; } }
        public string Author { get { return myAuthor; } }
        public IPluginHost Host
        {
            get { return myHost; }
            set { myHost = value; }
        }
        public int PluginNO { get { return myPluginNO; } }
        public string Name { get { return myName; } }
        public string ConfigFileName { get { return myConfigFileName; } }
        /// <summary>
        /// Taken from the executing assembly's version, not from configuration.
        /// </summary>
        public string Version { get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }
        public string Text { get { return myText; } }
        /// <summary>
        /// False when Initialize finds no configuration for this plugin; otherwise the parsed
        /// Enable setting.
        /// </summary>
        public bool IsEnable { get { return myIsEnable; } }
        public bool IsNeedLoad { get { return myIsNeedLoad; } }
        public DisplayTypes DisplayType { get { return myDisplayType; } }
        /// <summary>
        /// IpAddress, Port and CommunicationUrl show whichever server GetCommunicationUrl selected
        /// last, which can change during GetForm probing.
        /// </summary>
        public string IpAddress { get { return myIpAddress; } }
        public int Port { get { return myPort; } }
        public string CommunicationUrl { get { return myCommunicationUrl; } }
        #endregion
        /// <summary>
        /// 初始化插件
        /// </summary>
        public void Initialize() 
        {
            XmlDocument myXmlDocument = null;
            // Configuration is looked up by myName; a missing host, table or entry all end in the
            // disabled branch below.
            if (myHost != null && myHost.HtConfigInfo != null)
            {
                PluginConfigInfo myPluginConfigInfo = (PluginConfigInfo)myHost.HtConfigInfo[myName];
                if (myPluginConfigInfo != null) myXmlDocument = myPluginConfigInfo.XmlDoc;
            }
            // Without a configuration document the plugin marks itself disabled and skips server
            // selection, so tradeLibrary stays null and later calls report an uninitialized
            // communication object.
            if (myXmlDocument == null)
            {
                myIsEnable = false;
                return;
            }
            // Each optional element read below overrides the field's default only when present;
            // absent elements keep the prior value, including values from an earlier Initialize
            // call.
            XmlElement myElement = (XmlElement)myXmlDocument.SelectSingleNode("ConfigInfo");

            //读取配置项
            if (myElement.SelectSingleNode("Enable") != null)
                strEnable = myElement.SelectSingleNode("Enable").InnerText.Trim();
            if (myElement.SelectSingleNode("Text") != null)
                strText = myElement.SelectSingleNode("Text").InnerText.Trim();
            if (myElement.SelectSingleNode("Http")!=null)
                strHttp=myElement.SelectSingleNode("Http").InnerText.Trim();

            if (myElement.SelectSingleNode("CommunicationUrl") != null)
                strCommunicationUrl = myElement.SelectSingleNode("CommunicationUrl").InnerText.Trim();
            if (myElement.SelectSingleNode("PreLoginUrl") != null)
                PreLoginUrl = myElement.SelectSingleNode("PreLoginUrl").InnerText.Trim();
            if (myElement.SelectSingleNode("LoginedUrl") != null)
                LoginedUrl = myElement.SelectSingleNode("LoginedUrl").InnerText.Trim();
            if (myElement.SelectSingleNode("CurTelecomServer") != null)
                strCurTelecomServer = myElement.SelectSingleNode("CurTelecomServer").InnerText.Trim();
            if (myElement.SelectSingleNode("CurNetcomServer") != null)
                strCurNetcomServer = myElement.SelectSingleNode("CurNetcomServer").InnerText.Trim();
          
            if (myElement.SelectSingleNode("DisplayTypes") != null)
            {
                // int.Parse throws FormatException on a non-numeric value, which propagates out of
                // Initialize.
                myDisplayType = (DisplayTypes)int.Parse(myElement.SelectSingleNode("DisplayTypes").InnerText.Trim());
            }

            myIsEnable = Tools.StrToBool(strEnable);
            myText = strText;

            // The host's Systems section supplies both the timeout and the preferred carrier.
            Hashtable sysInfo=myHost.ConfigurationInfo.getSection("Systems");
            // first is cleared by the first GetCommunicationUrl call, so a re-run of Initialize
            // from ConnServer keeps the original timeout.
            if (first)
            {
                //设置连接超时
                timeout = Tools.StrToInt((string)sysInfo["TimeOut"]);
            }
            // On a normal start the carrier comes from host settings; during a reconnect it comes
            // from connServer, which the previous run set to the other carrier.
            if (!isconn)
            {
                ServerType = Tools.StrToInt((string)sysInfo["CurServer"]); //0电信1网通
            }
            else
            {
                ServerType = connServer;
            }
            int curServer = -1;
            // connServer is set to the opposite of the carrier chosen here, so the next ConnServer
            // switches carriers: starting on 0 stores 1, and the reconnect run on 1 stores 0
            // again.
            if (ServerType == 0)
            {
                connServer = 1;
                curServer = Tools.StrToInt(strCurTelecomServer); //电信
                xnAllServer = myElement.SelectSingleNode("AllTelecomServer");
            }
            else
            {
                connServer = 0;
                curServer = Tools.StrToInt(strCurNetcomServer); //网通
                xnAllServer = myElement.SelectSingleNode("AllNetcomServer");
            }
            // A configured index of -1 turns on random mode, in which every server in the
            // carrier's list is visited once in a shuffled order.
            if (curServer == -1)
            {
                IsRandServer = true;
                for (int i = 0; i < xnAllServer.ChildNodes.Count; i++)
                {
                    // The loop draws indices in the range 0 to Count-1 until NumList holds each
                    // one exactly once; with three servers, draws 2, 2, 0, 1 give NumList 2, 0, 1
                    // and a first server of 2.
                    Random myRand = new Random();
                    RandNum = myRand.Next(xnAllServer.ChildNodes.Count); //获取随机服务器
                    if (!NumList.Contains(RandNum))
                    {
                        NumList.Add(RandNum);//记录随机访问过：序号方法链表.
                    }
                    else
                    {
                        // A repeated draw does not count, so the loop keeps drawing until every
                        // index has been added.
                        i--;
                    }
                }
                // With an empty server list NumList stays empty and this read throws
                // ArgumentOutOfRangeException.
                curServer = NumList[0];
            }
            // Loads address, port and a fresh TradeLibrary for the chosen index; in random mode
            // later indices are loaded only as GetForm or ConnServer walk NumList.
            GetCommunicationUrl(curServer);
        }
        /// <summary>
        /// 获取对应服务器地址
        /// </summary>
        /// <param name="curServer">当前服务器序号</param>
        private void GetCommunicationUrl(int curServer)
        {
            // The index counts child nodes of the carrier's server list, so it must be below
            // ChildNodes.Count.
            XmlElement xeServer = (XmlElement)xnAllServer.ChildNodes[curServer];
            if (xeServer.SelectSingleNode("IPAddress") != null)
                myIpAddress = xeServer.SelectSingleNode("IPAddress").InnerText.Trim();
            // A missing IPAddress or Port element leaves the previous server's value in place.
            if (xeServer.SelectSingleNode("Port") != null)
                myPort = Tools.StrToInt(xeServer.SelectSingleNode("Port").InnerText.Trim());

            // The first server ever loaded is recorded as the last resort GetForm uses when no
            // server in either carrier answers.
            if (first)
            {
                Fir_myIpAddress = myIpAddress;
                Fir_myPort = myPort.ToString();
                first = false;
            }
            myCommunicationUrl = strHttp + myIpAddress + ":" + myPort + "/" + strCommunicationUrl;
            tradeLibrary = new TradeLibrary();
            tradeLibrary.CommunicationUrl = myCommunicationUrl;
            // TradeLibrary is configured before Initialize, so Logon and the other calls go to the
            // server selected just above.
            tradeLibrary.Initialize();
        }
        /// <summary>
        /// 用户登陆
        /// </summary>
        /// <param name="info"></param>
        /// <returns>返回是否成功,true成功,false是失败</returns>
        public bool Logon(ref string info)
        {
            bool res = false;

            // Both guards fail without contacting any server, and info carries the reason back
            // through the ref parameter.
            if (myHost == null)
            {
                info = "没有发现插件拥有者，登陆失败！";
                return res;
            }
            if (tradeLibrary == null)
            {
                info = "没有初始化通讯对象，登陆失败！";

                return res;
            }

            // The URL is logged so failed logons can be matched to the server that was tried.
            WriteLog.WriteMsg(myCommunicationUrl);

            // Credentials come from the host's shared logon info rather than from parameters.
            LogonRequestVO myRequest = new LogonRequestVO();
            myRequest.UserID = myHost.SysLogonInfo.TraderID;
            myRequest.Password = myHost.SysLogonInfo.Password;
            myRequest.RegisterWord = myHost.SysLogonInfo.RegisterWord;
            try
            {
                LogonResponseVO myResponse = tradeLibrary.Logon(myRequest);
                if (myResponse != null)
                {
                    // Only RetCode 0 counts as success; on success the server's last-logon details
                    // are copied back into the host's logon info.
                    if (myResponse.RetCode == 0)
                    {
                        res = true;
                        isLogin = true;

                        myHost.SysLogonInfo.LastTime = myResponse.LastTime;
                        myHost.SysLogonInfo.LastIP = myResponse.LastIP;
                        myHost.SysLogonInfo.ChgPWD = myResponse.ChgPWD;

                        info = "登录成功！";
                    }
                    else
                    {
                        info = "登陆失败！" + myResponse.RetMessage;
                    }
                }
                else
                {
                    info = "没有返回包，登陆失败！";
                }
            }
            catch (Exception myEX)
            {
                // Any exception from the call becomes a false result with its message in info, so
                // callers never see it thrown.
                info = myEX.Message;
            }
            return res;
        }
        /// <summary>
        /// 用户修改密码
        /// </summary>
        /// <param name="newPWD">新密码</param>
        /// <param name="oldPWD">旧密码</param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool chgPWD(string newPWD, string oldPWD, ref string info)
        {
            bool res = false;
            if (myHost == null)
            {
                info = "没有发现插件拥有者，验证失败！";

                return res;
            }

            if (tradeLibrary == null)
            {
                info = "没有初始化通讯对象，验证失败！";

                return res;
            }

            try
            {
                ChgPwdRequestVO myChgPwdRequest = new ChgPwdRequestVO();
                myChgPwdRequest.UserID = myHost.SysLogonInfo.TraderID;
                myChgPwdRequest.OldPassword = oldPWD;
                myChgPwdRequest.NewPassword = newPWD;
                // The user is identified by the host's TraderID, while both passwords come from
                // the caller.
                ResponseVO myResponse = tradeLibrary.ChangePwd(myChgPwdRequest);
                if (myResponse.RetCode == 0)
                {
                    res = true;
                    info = "密码修改信息：成功！";
                }
                else
                {
                    info = "密码修改信息：失败！原因：" + myResponse.RetMessage;
                }
            }
            catch (Exception myEX)
            {
                // Exceptions, including a failed request, end as a false result with the message
                // in info.
                info = myEX.Message;
            }

            return res;
        }

        /// <summary>
        /// 检验登陆用户是否合法
        /// </summary>
        /// <param name="info">info用于返回错误信息</param>
        /// <returns>返回true说明合法，false不合法</returns>
        private bool CheckUser(ref string info)
        {
            bool res = false;

            if (myHost == null)
            {
                info = "没有发现插件拥有者，验证失败！";
                return res;
            }

            if (tradeLibrary == null)
            {
                info = "没有初始化通讯对象，验证失败！";
                return res;
            }
            try
            {
                // Called by GetForm on every logged-in request, so each request checks the user
                // again with the server.
                ResponseVO myResponse = tradeLibrary.CheckUser(myHost.SysLogonInfo.TraderID);

                if (myResponse != null && myResponse.RetCode == 0)
                {
                    res = true;
                    // A successful check also sets isLogin, so Dispose logs off a user whose
                    // session was found through CheckUser and not through Logon.
                    isLogin = true;
                    info = "通过身份验证！";
                }
                else
                {
                    info = "身份验证失败！" + myResponse.RetMessage;
                }
            }
            catch (Exception myEX)
            {
                info = myEX.Message;
            }
            return res;
        }
        /// <summary>
        /// Called only from Dispose, and only while isLogin is true; it reports success through its
        /// return value and reason through info.
        /// </summary>
        private bool Logoff(ref string info)
        {
            bool flag = false;
            if (myHost == null)
            {
                info = "没有发现插件拥有者，注销失败！";
                return flag;
            }
            if (tradeLibrary == null)
            {
                info = "没有初始化通讯对象，注销失败！";
                return flag;
            }
            try
            {
                // The logoff goes to whichever server tradeLibrary was last pointed at.
                ResponseVO myResponse = tradeLibrary.Logoff(myHost.SysLogonInfo.TraderID);
                if (myResponse != null && myResponse.RetCode == 0)
                {
                    flag = true;
                    info = "注销成功！";
                }
                else
                {
                    info = "注销失败！" + myResponse.RetMessage;
                }
            }
            catch (Exception myEX)
            {
                info = myEX.Message;
            }
            return flag;
        }
        /// <summary>
        /// 获取界面
        /// </summary>
        /// <param name="isLoad">界面是否已经登陆，已登陆为true,没有为false</param>
        /// <param name="info">如果查询界面获取失败，返回错误信息</param>
        /// <returns>界面</returns>
        public Form GetForm(bool isLoad,ref string info )
        {
            // The pre-login form is cached and built again only once the earlier one is disposed.
            if (!isLoad)
            {
                if (myPreLoginForm == null || myPreLoginForm.IsDisposed)
                {
                    // Without random mode the form opens the configured server directly, with no
                    // probe.
                    if (!IsRandServer)//是否启用随机服务器访问
                    {
                        myPreLoginForm = new BrowseForm(new Uri(strHttp + myIpAddress + ":" + myPort + PreLoginUrl));
                    }
                    else
                    {
                        // NumList[0] is already loaded by Initialize, so only later entries need
                        // GetCommunicationUrl before each probe.
                        for (int i = 0; i < NumList.Count; i++)
                        {
                            if (i >= 1)
                            {
                                GetCommunicationUrl(NumList[i]);//获取传值方法
                            }
                            if (IsConnection()) //尝试连接
                            {
                                myPreLoginForm = new BrowseForm(new Uri(strHttp + myIpAddress + ":" + myPort + PreLoginUrl));//连接
                                break;
                            }
                        }
                        // Still no form means no server of this carrier answered within the
                        // timeout, so the other carrier is tried.
                        if (myPreLoginForm == null || myPreLoginForm.IsDisposed)
                        {
                            if (ConnServer())
                            {
                                // After ConnServer, ServerType holds the carrier that just
                                // answered, so it is stored as the preferred one.
                                config.updateValue("Systems", "CurServer", ServerType.ToString());//重设当前首选服务器
                                myPreLoginForm = new BrowseForm(new Uri(strHttp + myIpAddress + ":" + myPort + PreLoginUrl));
                            }
                            else
                            {
                                // When neither carrier answers, the form opens the first server
                                // ever loaded, so a form is still returned.
                                myPreLoginForm = new BrowseForm(new Uri(strHttp + Fir_myIpAddress + ":" + Fir_myPort + PreLoginUrl));
                            }
                            
                        }

                    }
                }
                return myPreLoginForm;
            }
            else
            {
                // Logged-in forms need a server-side user check on each call; failure returns null
                // with the reason in info.
                if (CheckUser(ref info))
                {
                    if (myLoginedForm == null || myLoginedForm.IsDisposed)
                    {
                        myLoginedForm = new BrowseForm(new Uri(strHttp + myIpAddress + ":" + myPort + LoginedUrl));
                    }
                    return myLoginedForm;
                }
                else
                {
                    // The reason from CheckUser is wrapped with the plugin's menu text.
                    info = "没有权限登陆" + myText + "错误原因：" + info;
                    return null;
                }
            }
        }
        /// <summary>
        /// 切换到另一类服务器并连接
        /// </summary>
        /// <returns>连接是否成功，true连接成功，false失败</returns>
        private bool ConnServer()
        {
            bool res = false;
            // isconn makes Initialize take the carrier from connServer, and clearing NumList and
            // IsRandServer lets the next run rebuild random mode from scratch.
            isconn = true;
            IsRandServer = false;
            NumList.Clear();
            // Re-running Initialize re-reads configuration and loads the first server of the other
            // carrier; timeout and the first-server record are left unchanged because first is
            // already false.
            Initialize();

            // Initialize sets IsRandServer again if the new carrier is in random mode.
            if (!IsRandServer)
            {
                if (IsConnection())
                {
                    res = true;
                }
            }
            else
            {
                // Same walk as in GetForm: index 0 is already loaded, later indices are loaded
                // before being probed.
                for (int i = 0; i < NumList.Count; i++)
                {
                    if (i >= 1)
                    {
                        GetCommunicationUrl(NumList[i]);
                    }
                    if (IsConnection())
                    {
                        res = true;
                        break;
                    }
                }
            }
            // On success the other carrier's server is left loaded; on failure the last one tried
            // is left loaded.
            return res;
        }
        /// <summary>
        /// 连接对server的连接
        /// </summary>
        /// <returns>对server的连接结果</returns>
        private bool IsConnection()
        {
            try
            {
                //获取主机IP地址
                IPAddress[] addresses = Dns.GetHostAddresses(myIpAddress);
                // Only the first resolved address is tried; an empty result or DNS failure ends in
                // the catch block as a failed probe.
                IPAddress myIp = addresses[0];
                //创建远程主机及端口对象
                hostEP = new IPEndPoint(myIp, myPort);
                //创建套接字对象
                socket = new Socket(hostEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // testConn is shared with the test thread. It must be reset before each attempt
                // because TestConnServer only ever sets it to false.
                testConn = true;
                //创建超时计时线程
                timer = new Thread(new ThreadStart(TimerOut));
                //创建测试连接线程
                thread = new Thread(new ParameterizedThreadStart(TestConnServer));
                //启动测试连接线程
                thread.Start(socket);
                //启动超时计时线程
                timer.Start();

                // The loop spins until the timer thread ends, so each probe takes the full timeout
                // even when the connect finishes earlier.
                while (true)
                {
                    if (timer.ThreadState == ThreadState.Stopped)
                    {
                        // Success needs both the connect thread to have finished and no failure
                        // recorded by TestConnServer. A connect still pending when the timeout
                        // ends counts as failure.
                        if (thread.ThreadState == ThreadState.Stopped && testConn)
                        {
                            testConn = true;//访问成功
                            break;
                        }
                        else
                        {
                            testConn = false; //访问失败
                            // Closing the socket ends a connect still pending in the probe thread.
                            socket.Close();
                            break;

                        }
                    }
                }
            }
            catch (Exception myEX)
            {
                WriteLog.WriteMsg(myEX.Message);//错误信息
                testConn = false;//异常，访问失败
            }
            // True only when the connect finished within the timeout without raising an error.
            return testConn;
        }
        /// <summary>
        /// 测试连接
        /// </summary>
        private void TestConnServer(object probe)
        {
            // The socket is passed in so the thread can tell whether it still belongs to the
            // current attempt.
            Socket probeSocket = (Socket)probe;
            try
            {
                // The connection is opened only to test reachability and is closed straight away.
                probeSocket.Connect(hostEP);
                //连接成功，注销连接
                probeSocket.Close();
            }
            catch (Exception ex)
            {
                WriteLog.WriteMsg(ex.Message);//错误信息
                // This flag is read by IsConnection after the timer stops. It is the only way the
                // thread reports failure, and only while its socket is still the current attempt's.
                if (probeSocket == socket) testConn = false;//连接失败，返回
            }
        }
        /// <summary>
        /// 连接超时计时器线程
        /// </summary>
        private void TimerOut()
        {
            // The timer thread's end marks the deadline IsConnection waits for; with a timeout of
            // 0 it ends almost at once, leaving the connect thread hardly any time to finish.
            Thread.Sleep(timeout);
        }
        /// <summary>
        /// 用于外挂传递参数
        /// </summary>
        /// <param name="pluginCommunicateInfo">交换信息</param>
        public void AcceptInfo(PluginCommunicateInfo pluginCommunicateInfo, IPlugin Plugin)
        {

        }
        /// <summary>
        /// 插件关闭时执行
        /// </summary>
        public void Dispose()
        {
            // Both forms are closed only when they exist and are not already disposed.
            if (myPreLoginForm != null && !myPreLoginForm.IsDisposed)
            {
                myPreLoginForm.Close();
            }
            if (myLoginedForm != null && !myLoginedForm.IsDisposed)
            {
                myLoginedForm.Close();
            }
            // Logoff runs only after a successful Logon or CheckUser; a failure is logged and does
            // not stop the rest of the shutdown.
            if (isLogin)
            {
                string info=string.Empty;
                bool isSuccess = Logoff(ref info);
                if (!isSuccess) WriteLog.WriteMsg(myText + "注销用户时发生错误，错误信息：" + info);
            }
            // Only the last TradeLibrary created by GetCommunicationUrl is disposed here.
            if (tradeLibrary != null)
            {
                tradeLibrary.Dispose();
            }
        }
    }
}
