/*
 * Connects a host application to a trade server over HTTP and shows pages of the server's web site
 * in browser forms. Initialize reads the plugin's XML config from the host, picks a server list by
 * network type and a fixed or randomly ordered server, and GetCommunicationUrl builds the server
 * URL and a fresh TradeLibrary. Logon, chgPWD, CheckUser and Logoff first check for a host and a
 * library, then map a RetCode of 0 to success and put a message in info. GetForm probes servers
 * with IsConnection, a TCP connect raced against a timed sleep, and falls back to ConnServer.
 * Dispose closes the forms, logs off after a successful Logon or CheckUser, then disposes the
 * library.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PluginInterface;
using System.IO;
using System.Net;
using HttpTrade.Zenvovel.MEBS.Lib;
using ToolsLibrary.util;
using TradeInterface.Zenvovel.DataVO;
using ToolsLibrary.IO;
using System.Collections;
using System.Xml;
using System.Threading;
using System.Net.Sockets;


namespace DelayPlugin
{
    public class DelayPlugin:IPlugin
    {
        #region 成员变量
        private int myPluginNO = 11;
        private string myName = "Delay";
        private string myConfigFileName = "Delay.xml";
        private string myDescription = "递延交收插件";
        private string myAuthor = "李明";
        private string myText = string.Empty;
        private bool myIsEnable = true;
        private bool myIsNeedLoad = true;
        private DisplayTypes myDisplayType;
        private string myIpAddress = string.Empty;
        private int myPort;
        private string myCommunicationUrl = string.Empty;

        /// <summary>
        /// Defaults for the URL scheme and the two page paths; Initialize replaces each with its
        /// config node when present.
        /// </summary>
        private string strHttp = "http://";
        private string PreLoginUrl = "/tradeweb/delay/delayTrade.jsp";
        private string LoginedUrl = "/tradeweb/delay/delayTrade.jsp";
        private System.Windows.Forms.Form myPreLoginForm = null;
        private System.Windows.Forms.Form myLoginedForm = null;

        /// <summary>
        /// Raw text of config nodes as read by Initialize, before conversion.
        /// </summary>
        private string strEnable = string.Empty;
        private string strText = string.Empty;
        private string strCurTelecomServer = string.Empty;
        private string strCurNetcomServer = string.Empty;
        private string strCommunicationUrl = string.Empty;
        private int timeout;
        /// <summary>
        /// Network type in use: 0 selects the AllTelecomServer list, any other value the
        /// AllNetcomServer list.
        /// </summary>
        private int ServerType = -1;

        private IPluginHost myHost;
        private XmlNode xnAllServer = null;
        private int RandNum = -1;//随机产生的服务器序号

        /// <summary>
        /// Random order of server indices, filled by Initialize when no fixed server is configured;
        /// GetForm and ConnServer try them in this order.
        /// </summary>
        private List<int> NumList = new List<int>();
        /// <summary>
        /// Set by ConnServer so that the next Initialize takes its network type from connServer
        /// instead of the host's CurServer setting.
        /// </summary>
        private bool isconn = false;
        /// <summary>
        /// The network type not in use, set by Initialize as the one to switch to: 1 after choosing
        /// type 0, otherwise 0.
        /// </summary>
        private int connServer = -1;
        private bool IsRandServer = false;
        /// <summary>
        /// True until GetCommunicationUrl first runs; it also limits reading the TimeOut setting to
        /// the first Initialize.
        /// </summary>
        private bool first = true;
        /// <summary>
        /// Address and port of the first server chosen, used by GetForm as the last fallback when
        /// no server answers.
        /// </summary>
        private string Fir_myIpAddress = string.Empty;
        private string Fir_myPort = string.Empty;

        #endregion

        #region IPlugin 成员
        /// <summary>
        /// Replaced by a new instance on each GetCommunicationUrl call, so it always talks to the
        /// server chosen last; null until Initialize reaches a server.
        /// </summary>
        HttpTrade.Zenvovel.MEBS.Lib.TradeLibrary tradeLibrary = null;//交易辅助类

        public string Description
        {
            get
            {
                return myDescription;
            }
        }

        public string Author
        {
            get
            {
                return myAuthor;
            }
        }

        /// <summary>
        /// Must be set before Initialize; without a host no config is found and the plugin disables
        /// itself.
        /// </summary>
        public IPluginHost Host//网站为宿主框架，此时，Host与PluginHost建立联系，方便调用宿主框架中的方法
        {
            get
            {
                return myHost;
            }
            set
            {
                myHost = value;
            }
        }

        public int PluginNO
        {
            get
            {
                return myPluginNO;
            }
        }

        public string Name
        {
            get
            {
                return myName;
            }
        }

        public string ConfigFileName
        {
            get
            {
                return myConfigFileName;
            }
        }

        public string Version
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string Text
        {
            get
            {
                return myText;
            }
        }

        public bool IsEnable
        {
            get
            {
                return myIsEnable;
            }
        }

        public bool IsNeedLoad
        {
            get
            {
                return myIsNeedLoad;
            }
        }

        public DisplayTypes DisplayType
        {
            get
            {
                return myDisplayType;
            }
        }

        public string IpAddress
        {
            get
            {
                return myIpAddress;
            }
        }

        public int Port
        {
            get
            {
                return myPort;
            }
        }

        public string CommunicationUrl
        {
            get
            {
                return myCommunicationUrl;
            }
        }

        /// <summary>
        /// Reads settings, chooses a server and initializes the library; ConnServer calls it again
        /// to switch network type.
        /// </summary>
        public void Initialize()//初始化函数
        {
            XmlDocument xdoc = null;


            //从配置文件中读取配置信息
            if (myHost != null && myHost.HtConfigInfo != null)
            {
                PluginConfigInfo pci = (PluginConfigInfo)myHost.HtConfigInfo[myName];
                if (pci != null)
                    xdoc = pci.XmlDoc;
            }

            // With no config, the plugin is disabled and tradeLibrary stays null, so Logon and the
            // other calls report that no connection object exists.
            if (xdoc == null)
            {
                myIsEnable = false;
                return;
            }

            XmlElement rootElement = (XmlElement)xdoc.SelectSingleNode("ConfigInfo");

            if (rootElement.SelectSingleNode("Enable") != null)
            {
                strEnable = rootElement.SelectSingleNode("Enable").InnerText.Trim();
            }
            if (rootElement.SelectSingleNode("Text") != null)
            {
                strText = rootElement.SelectSingleNode("Text").InnerText.Trim();
            }
            if (rootElement.SelectSingleNode("Http") != null)
            {
                strHttp = rootElement.SelectSingleNode("Http").InnerText.Trim();
            }
            if (rootElement.SelectSingleNode("CommunicationUrl") != null)
            {
                strCommunicationUrl = rootElement.SelectSingleNode("CommunicationUrl").InnerText.Trim();
            }
            if (rootElement.SelectSingleNode("PreLoginUrl") != null)
            {
                PreLoginUrl = rootElement.SelectSingleNode("PreLoginUrl").InnerText.Trim();
            }
            if (rootElement.SelectSingleNode("LoginedUrl") != null)
            {
                LoginedUrl = rootElement.SelectSingleNode("LoginedUrl").InnerText.Trim();
            }
            if (rootElement.SelectSingleNode("CurTelecomServer") != null)
            {
                strCurTelecomServer = rootElement.SelectSingleNode("CurTelecomServer").InnerText.Trim();
            }
            if (rootElement.SelectSingleNode("CurNetcomServer") != null)
            {
                strCurNetcomServer = rootElement.SelectSingleNode("CurNetcomServer").InnerText.Trim();
            }
            if (rootElement.SelectSingleNode("DisplayTypes") != null)
            {
                // Int32.Parse throws on a non-numeric value, which ends Initialize before a server
                // is chosen.
                myDisplayType = (DisplayTypes)Int32.Parse(rootElement.SelectSingleNode("DisplayTypes").InnerText.Trim());
            }

            myIsEnable = Tools.StrToBool(strEnable);
            myText = strText;



            Hashtable ht_Systems = myHost.ConfigurationInfo.getSection("Systems");
            // TimeOut is read only on the first call, since GetCommunicationUrl clears first;
            // later calls from ConnServer keep the same timeout.
            if (first)
            {
                this.timeout = Tools.StrToInt((string)ht_Systems["TimeOut"]);
            }


            if (!this.isconn)
            {
                ServerType = Tools.StrToInt((string)ht_Systems["CurServer"]);
            }
            else
            {
                ServerType = connServer;
            }

            int CurServer = -1;//当前服务器的序号
            // Example: with CurServer 0 in Systems, the first call uses the telecom list and sets
            // connServer to 1; a later ConnServer call then uses type 1, the netcom list, and sets
            // connServer back to 0.
            if (ServerType == 0)
            {
                connServer = 1;
                CurServer = Tools.StrToInt(strCurTelecomServer);
                xnAllServer = rootElement.SelectSingleNode("AllTelecomServer");
            }
            else
            {
                connServer = 0;
                CurServer = Tools.StrToInt(strCurNetcomServer);
                xnAllServer = rootElement.SelectSingleNode("AllNetcomServer");
            }

            // A configured index of -1 means no fixed server: every index is tried in random
            // order.
            if (CurServer == -1)
            {
                this.IsRandServer = true;
                // Draws until each index from 0 to Count-1 is in NumList once; a repeated draw is
                // undone by k-- and drawn again. With three servers NumList might become [2, 0,
                // 1], and server 2 is loaded first.
                for (int k = 0; k < xnAllServer.ChildNodes.Count; k++)//随机产生所有服务器的序号
                {
                    Random rand = new Random();
                    RandNum = rand.Next(xnAllServer.ChildNodes.Count);
                    if (!NumList.Contains(RandNum))
                    {
                        NumList.Add(RandNum);
                    }
                    else
                    {
                        k--;
                    }

                }
                CurServer = NumList[0];
            }
            GetCommunicationUrl(CurServer);
        }

        /// <summary>
        /// Loads the server at the given child index of xnAllServer; a missing IPAddress or Port
        /// node keeps the value left by the previous server.
        /// </summary>
        private void GetCommunicationUrl(int curServer)
        {
            XmlElement server = (XmlElement)xnAllServer.ChildNodes[curServer];
            if (server.SelectSingleNode("IPAddress") != null)
            {
                myIpAddress = server.SelectSingleNode("IPAddress").InnerText.Trim();
            }

            if (server.SelectSingleNode("Port") != null)
            {
                myPort = Tools.StrToInt(server.SelectSingleNode("Port").InnerText.Trim());
            }
            // Records only the first server ever loaded, which stays the GetForm fallback after
            // later probes have moved to other servers.
            if (first)
            {
                Fir_myIpAddress = myIpAddress;
                Fir_myPort = myPort.ToString();
                first = false;
            }
            myCommunicationUrl = strHttp + myIpAddress + ":" + myPort + "/" + strCommunicationUrl;
            tradeLibrary = new TradeLibrary();
            tradeLibrary.CommunicationUrl = myCommunicationUrl;
            tradeLibrary.Initialize();
        }

        /// <summary>
        /// Sends the host's trader ID, password and register word; on RetCode 0 it copies the
        /// last-login details back to the host's logon info.
        /// </summary>
        public bool Logon(ref string info)//登入函数
        {
            bool logon = false;

            if (myHost == null)
            {
                info = "没有发现插件拥有者，登陆失败！";
            }
            else if (tradeLibrary == null)
            {
                info = "没有初始化通讯对象，登陆失败！";
            }
            else
            {
                LogonRequestVO logonRequestVO = new LogonRequestVO();
                logonRequestVO.UserID = myHost.SysLogonInfo.TraderID;
                logonRequestVO.Password = myHost.SysLogonInfo.Password;
                logonRequestVO.RegisterWord = myHost.SysLogonInfo.RegisterWord;
                try
                {
                    LogonResponseVO lrv = tradeLibrary.Logon(logonRequestVO);
                    if (lrv != null)
                    {
                        if (lrv.RetCode == 0)
                        {
                            logon = true;
                            // Marks a live session so Dispose will log off.
                            isLogin = true;
                            myHost.SysLogonInfo.LastTime = lrv.LastTime;
                            myHost.SysLogonInfo.LastIP = lrv.LastIP;
                            myHost.SysLogonInfo.ChgPWD = lrv.ChgPWD;
                            info = "登录成功！";
                        }
                        else
                        {
                            info = lrv.RetMessage;
                        }
                    }
                    else
                    {
                        info = "没有返回包，登陆失败！";
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the library are returned as text, never rethrown.
                    info = e.Message;
                }
            }
            return logon;
        }

        /// <summary>
        /// Sends the host's trader ID with the given old and new passwords; the server's reason is
        /// appended to info on failure.
        /// </summary>
        public bool chgPWD(string newPWD, string oldPWD, ref string info)//修改密码
        {
            bool boolchgPWD = false;

            if (myHost == null)
            {
                info = "没有发现插件拥有者，验证失败！";
            }
            else if (tradeLibrary == null)
            {
                info = "没有初始化通讯对象，验证失败！";
            }
            else
            {
                try
                {
                    ChgPwdRequestVO chgPwdRequestVO = new ChgPwdRequestVO();
                    chgPwdRequestVO.UserID = myHost.SysLogonInfo.TraderID;
                    chgPwdRequestVO.OldPassword = oldPWD;
                    chgPwdRequestVO.NewPassword = newPWD;
                    ResponseVO rs = tradeLibrary.ChangePwd(chgPwdRequestVO);
                    if (rs.RetCode == 0)
                    {
                        boolchgPWD = true;
                        info = "密码修改信息：成功！";
                    }
                    else
                    {
                        info = "密码修改信息：失败！原因：" + rs.RetMessage;
                    }
                }
                catch (Exception e)
                {
                    info = e.Message;
                }
            }
            return boolchgPWD;
        }

        /// <summary>
        /// Asks the server whether the host's trader is valid; GetForm requires this before showing
        /// the logged-in page.
        /// </summary>
        private bool CheckUser(ref string info)//验证用户
        {
            bool boolCheckUser = false;

            if (myHost == null)
            {
                info = "没有发现插件拥有者，验证失败！";
            }
            else
                if (tradeLibrary == null)
                {
                    info = "没有初始化通讯对象，验证失败！";
                }
                else
                {
                    try
                    {
                        ResponseVO rs = tradeLibrary.CheckUser(myHost.SysLogonInfo.TraderID);
                        if (rs != null && rs.RetCode == 0)
                        {
                            boolCheckUser = true;
                            // Like Logon, success here marks a session that Dispose will end.
                            isLogin = true;
                            info = "通过身份验证！";
                        }
                        else
                        {
                            info = "身份验证失败！" + rs.RetMessage;
                        }
                    }
                    catch (Exception e)
                    {
                        info = e.Message;
                    }
                }
            return boolCheckUser;
        }

        /// <summary>
        /// Called only from Dispose, to end the session opened by Logon or CheckUser.
        /// </summary>
        private bool Logoff(ref string info)//注销函数
        {
            bool logoff = false;

            if (myHost == null)
            {
                info = "没有发现插件拥有者，注销失败！";
            }
            else
                if (tradeLibrary == null)
                {
                    info = "没有初始化通讯对象，注销失败！";
                }
                else
                {
                    try
                    {
                        ResponseVO rs = tradeLibrary.Logoff(myHost.SysLogonInfo.TraderID);
                        if (rs != null && rs.RetCode == 0)
                        {
                            logoff = true;
                            info = "注销成功！";
                        }
                        else
                        {
                            info = "注销失败！" + rs.RetMessage;
                        }
                    }
                    catch (Exception e)
                    {
                        info = e.Message;
                    }
                }
            return logoff;
        }

        /// <summary>
        /// With isLoad false it returns the pre-login page, with isLoad true the logged-in page;
        /// each form is reused until it is disposed.
        /// </summary>
        public System.Windows.Forms.Form GetForm(bool isLoad, ref string info)//获取注册换登录的窗体
        {
            if (!isLoad)
            {
                if (myPreLoginForm == null || myPreLoginForm.IsDisposed)
                {
                    // A fixed server is used without any connection test.
                    if (!IsRandServer)
                    {
                        myPreLoginForm = new BrowseForm(new Uri(strHttp + this.myIpAddress + ":" + myPort + PreLoginUrl));
                    }
                    else
                    {
                        // Position 0 is the server Initialize already loaded, so only later
                        // positions reload the address; the first server that accepts a connection
                        // gives the form.
                        for (int position = 0; position < NumList.Count; position++)
                        {
                            if (position >= 1)
                                GetCommunicationUrl(NumList[position]);

                            if (IsConnection())
                            {
                                myPreLoginForm = new BrowseForm(new Uri(strHttp + this.myIpAddress + ":" + myPort + PreLoginUrl));
                                break;
                            }
                        }
                        // No server in the list answered, so the other network type is tried.
                        if (myPreLoginForm == null || myPreLoginForm.IsDisposed)
                        {
                            if (ConnServer())
                            {

                                // Saves the switched network type as CurServer, so the next start
                                // uses the type that answered.
                                config.updateValue("Systems", "CurServer", ServerType.ToString());
                                myPreLoginForm = new BrowseForm(new Uri(strHttp + this.myIpAddress + ":" + myPort + PreLoginUrl));
                            }
                            else
                            {
                                // Neither list answered; the form points at the first server
                                // recorded, without a test.
                                myPreLoginForm = new BrowseForm(new Uri(strHttp + this.Fir_myIpAddress + ":" + this.Fir_myPort + PreLoginUrl));
                        
                            }

                        }
                    }

                }
                return myPreLoginForm;
            }
            else
            {
                if (CheckUser(ref info))
                {
                    if (myLoginedForm == null || myLoginedForm.IsDisposed)
                    {
                        myLoginedForm = new BrowseForm(new Uri(strHttp + this.myIpAddress + ":" + myPort + LoginedUrl));
                    }
                    return myLoginedForm;
                }
                else
                {
                    // The reason from CheckUser is kept at the end of the message.
                    info = "没有权限登陆" + myText + "错误原因：" + info;
                    return null;
                }
            }
        }

        /// <summary>
        /// 连接服务器
        /// </summary>
        private bool ConnServer()
        {
            bool isConnServer = false;
            // Makes Initialize choose the other network type and its server list.
            isconn = true;
            IsRandServer = false;
            // Initialize only adds to NumList, so the old order must be cleared before it is
            // filled again.
            NumList.Clear();
            this.Initialize();
            // A fixed server is tested once; in that case NumList stays empty and the loop below
            // does nothing.
            if (!this.IsRandServer)
            {
                if (IsConnection())
                {
                    isConnServer = true;
                }

            }

            // Same walk as in GetForm, over the new list's random order.
            for (int position = 0; position < NumList.Count; position++)
            {
                if (position >= 1)
                    GetCommunicationUrl(NumList[position]);
                if (IsConnection())
                {
                    isConnServer = true;
                    break;
                }
            }

            return isConnServer;
        }

        /// <summary>
        /// The current probe's socket and endpoint; TestConnServer compares against socket to tell
        /// a stale probe from the current one.
        /// </summary>
        private Socket socket;
        private IPEndPoint hostEP;
        Thread timer;
        Thread thread;
        private bool testConn = true;

        /// <summary>
        /// Starts a connect on one thread and a sleep of timeout milliseconds on another, waits
        /// until the sleep ends, then counts success only if the connect thread has finished and
        /// has not cleared testConn. Example: with timeout 3000, a connect done after 500 ms
        /// returns true; one still pending at 3000 ms returns false and its socket is closed.
        /// </summary>
        private bool IsConnection()
        {
            try
            {
                IPAddress[] ipAddresses = Dns.GetHostAddresses(this.myIpAddress);

                // Only the first address that DNS returns is tried; a failed lookup or an empty
                // result lands in the catch below and gives false.
                hostEP = new IPEndPoint(ipAddresses[0], myPort);
                socket = new Socket(hostEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                testConn = true;
                timer = new Thread(TimerOut);
                thread = new Thread(TestConnServer);
                thread.Start(socket);

                timer.Start();
                do
                {

                } while (timer.ThreadState != ThreadState.Stopped);
                // A connect that failed also ends its thread, but then testConn is already false.
                if (thread.ThreadState == ThreadState.Stopped && testConn)
                {
                    testConn = true;
                }
                else
                {
                    testConn = false;
                    socket.Close();
                }
            }
            catch (Exception e)
            {
                WriteLog.WriteMsg(e.Message);
                testConn = false;
            }
            return testConn;
        }

        /// <summary>
        /// Runs on its own thread with the socket of its attempt. A failure to connect clears
        /// testConn, which IsConnection reads after the timer ends, only while that socket is still
        /// the current attempt's.
        /// </summary>
        private void TestConnServer(object probe)
        {
            Socket probeSocket = (Socket)probe;
            try
            {
                probeSocket.Connect(hostEP);
                probeSocket.Close();
            }
            catch (Exception e)
            {
                WriteLog.WriteMsg(e.Message);
                if (probeSocket == socket)
                    testConn = false;
            }

        }

        /// <summary>
        /// Sleeps for the TimeOut setting in milliseconds; with 0 it ends at once, so only a
        /// connect already finished can count.
        /// </summary>
        private void TimerOut()
        {
            Thread.Sleep(timeout);
        }

        /// <summary>
        /// Messages from other plugins are ignored.
        /// </summary>
        public void AcceptInfo(PluginCommunicateInfo pluginCommunicateInfo, IPlugin Plugin)//接收通信数据函数
        {
        }

        /// <summary>
        /// Forms are closed first, then the session is ended, then the library is disposed.
        /// </summary>
        public void Dispose()//插件卸载时，会先调用此方法
        {
            if (myPreLoginForm != null && !myPreLoginForm.IsDisposed)
            {
                myPreLoginForm.Close();
            }

            if (myLoginedForm != null && !myLoginedForm.IsDisposed)
            {
                myLoginedForm.Close();
            }

            if (isLogin)
            {
                String info = String.Empty;
                bool bLogoff = Logoff(ref info);//注销
                // A failed logoff is only logged, so unloading still goes on.
                if (!bLogoff)
                {
                    WriteLog.WriteMsg(myText + "注销用户时发生错误，错误信息：" + info);
                }
            }

            if (tradeLibrary != null)
            {
                tradeLibrary.Dispose();
            }
        }

        #endregion
        /// <summary>
        /// Used by GetForm to store the network type that answered.
        /// </summary>
        Configuration config = new Configuration();//创建配置文件对象
        /// <summary>
        /// Set by a successful Logon or CheckUser; Dispose logs off only when it is true.
        /// </summary>
        bool isLogin;
    }
}
