/*
 * Holds the fields TradeLibrary.Logon sends as UserID, Password and RegisterWord elements.
 */
namespace TradeInterface.Zenvovel.DataVO
{
    /// <summary>
    /// 登录请求
    /// </summary>
    public class LogonRequestVO
    {
        public string UserID { get; set; }
        public string Password { get; set; }
        public string RegisterWord { get; set; }
    }
}
