// 交易服务器的替身（stand-in）：真正的交易服务器在这里无法获得。
// 它在127.0.0.1的各个端口上应答TradeLibrary的XML请求（登录、修改密码、验证用户、注销），
// 其他路径的GET返回一个写明该路径的HTML页面。所有端口共用一份状态，如同同一数据库上的多台服务器。
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace TradeServer
{
    public class Server
    {
        private class Trader
        {
            public string FilePassword;
            public string Password;
            public string LastTime = string.Empty;
            public string LastIP = string.Empty;
            public bool LoggedOn;
        }

        private readonly Dictionary<string, Trader> traders = new Dictionary<string, Trader>();
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// tradersFile每行一个交易员：交易员ID和密码，以空白分隔
        /// </summary>
        public Server(string tradersFile, IEnumerable<int> ports)
        {
            foreach (string line in File.ReadAllLines(tradersFile))
            {
                string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 2)
                {
                    traders[fields[0]] = new Trader { FilePassword = fields[1], Password = fields[1] };
                }
            }
            foreach (int port in ports)
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            }
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;//已停止
                }
                Handle(context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string body;
            string line = request.HttpMethod + " " + request.Url;
            if (request.HttpMethod == "POST")
            {
                XElement xml = XElement.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                XElement reply = Answer(xml, request.RemoteEndPoint.Address.ToString());
                line += " " + (string)xml.Attribute("Operation") + " " + (string)xml.Element("UserID") + " -> " + (string)reply.Element("RetCode");
                context.Response.ContentType = "text/xml; charset=utf-8";
                body = reply.ToString();
            }
            else
            {
                string path = WebUtility.HtmlEncode(request.Url.AbsolutePath);
                context.Response.ContentType = "text/html; charset=utf-8";
                body = "<html><head><title>" + path + "</title></head><body><h1>" + path + "</h1></body></html>";
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private XElement Answer(XElement request, string clientIP)
        {
            string operation = (string)request.Attribute("Operation");
            Trader trader;
            lock (traders)
            {
                if (!traders.TryGetValue((string)request.Element("UserID") ?? string.Empty, out trader))
                {
                    return Reply(1, "交易员不存在");
                }
                switch (operation)
                {
                    case "Logon":
                        if (trader.Password != (string)request.Element("Password"))
                        {
                            return Reply(2, "密码错误");
                        }
                        XElement reply = Reply(0, "登录成功", new XElement("LastTime", trader.LastTime), new XElement("LastIP", trader.LastIP),
                            new XElement("ChgPWD", trader.Password == trader.FilePassword));
                        trader.LastTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        trader.LastIP = clientIP;
                        trader.LoggedOn = true;
                        return reply;
                    case "ChangePwd":
                        if (trader.Password != (string)request.Element("OldPassword"))
                        {
                            return Reply(2, "原密码错误");
                        }
                        trader.Password = (string)request.Element("NewPassword");
                        return Reply(0, "密码已修改");
                    case "CheckUser":
                        return trader.LoggedOn ? Reply(0, "已登录") : Reply(3, "交易员未登录");
                    case "Logoff":
                        if (!trader.LoggedOn)
                        {
                            return Reply(3, "交易员未登录");
                        }
                        trader.LoggedOn = false;
                        return Reply(0, "已注销");
                }
                return Reply(9, "未知操作：" + operation);
            }
        }

        private static XElement Reply(int retCode, string retMessage, params XElement[] fields)
        {
            return new XElement("Response", new XElement("RetCode", retCode), new XElement("RetMessage", retMessage), fields);
        }
    }
}
