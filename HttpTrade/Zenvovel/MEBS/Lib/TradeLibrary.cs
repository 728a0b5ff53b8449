/*
 * Turns each trade operation into one XML POST to CommunicationUrl and maps the XML reply onto
 * response objects. CommunicationUrl must be set and Initialize called first, because Send and
 * Dispose both use the Uri parsed there. Each public call builds its fields and goes through Send.
 * Read then copies RetCode and RetMessage, and Logon reads three extra elements on top of that.
 */
using System;
using System.Net;
using System.Text;
using System.Xml.Linq;
using TradeInterface.Zenvovel.DataVO;

namespace HttpTrade.Zenvovel.MEBS.Lib
{
    /// <summary>
    /// 交易辅助类：每个调用向CommunicationUrl发送一个HTTP POST的XML请求
    /// &lt;Request Operation="..."&gt;字段...&lt;/Request&gt;，并把XML应答
    /// &lt;Response&gt;&lt;RetCode/&gt;&lt;RetMessage/&gt;...&lt;/Response&gt;读入VO。
    /// 通讯失败时抛出异常。
    /// </summary>
    public class TradeLibrary : IDisposable
    {
        private Uri uri;

        public string CommunicationUrl { get; set; }

        public void Initialize()
        {
            // Throws UriFormatException for a malformed URL and ArgumentNullException when
            // CommunicationUrl is null, so a bad address fails here rather than on the first
            // request.
            uri = new Uri(CommunicationUrl);
        }

        public LogonResponseVO Logon(LogonRequestVO request)
        {
            XElement reply = Send("Logon", new XElement("UserID", request.UserID), new XElement("Password", request.Password),
                new XElement("RegisterWord", request.RegisterWord));
            LogonResponseVO response = Read(reply, new LogonResponseVO());
            response.LastTime = (string)reply.Element("LastTime");
            response.LastIP = (string)reply.Element("LastIP");
            // A missing ChgPWD element casts to null and becomes false; text that is not an XML
            // boolean throws FormatException. A missing LastTime or LastIP simply gives null.
            response.ChgPWD = (bool?)reply.Element("ChgPWD") ?? false;
            return response;
        }

        public ResponseVO ChangePwd(ChgPwdRequestVO request)
        {
            return Read(Send("ChangePwd", new XElement("UserID", request.UserID), new XElement("OldPassword", request.OldPassword),
                new XElement("NewPassword", request.NewPassword)), new ResponseVO());
        }

        public ResponseVO CheckUser(string traderId)
        {
            return Read(Send("CheckUser", new XElement("UserID", traderId)), new ResponseVO());
        }

        public ResponseVO Logoff(string traderId)
        {
            return Read(Send("Logoff", new XElement("UserID", traderId)), new ResponseVO());
        }

        /// <summary>
        /// 关闭与服务器保持的连接，之后的调用会建立新的连接
        /// </summary>
        public void Dispose()
        {
            // Without a prior Initialize, uri is still null and FindServicePoint throws.
            ServicePointManager.FindServicePoint(uri).CloseConnectionGroup(null);
        }

        private XElement Send(string operation, params XElement[] fields)
        {
            // A new WebClient is made per call. UploadString posts the body, and a failing HTTP
            // status or a connection error surfaces as WebException. A reply body that is not XML
            // throws XmlException from Parse.
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                XElement request = new XElement("Request", new XAttribute("Operation", operation), fields);
                return XElement.Parse(client.UploadString(uri, request.ToString()));
            }
        }

        private static T Read<T>(XElement reply, T response) where T : ResponseVO
        {
            // The explicit int cast throws ArgumentNullException when RetCode is absent and
            // FormatException when it is not an integer; a missing RetMessage just gives null.
            response.RetCode = (int)reply.Element("RetCode");
            response.RetMessage = (string)reply.Element("RetMessage");
            return response;
        }
    }
}
