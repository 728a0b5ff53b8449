/*
 * The host fills TraderID and Password before logon; after a successful plugin Logon, the tests
 * read LastTime, LastIP and ChgPWD back from here.
 */
namespace PluginInterface
{
    /// <summary>
    /// 交易员的登录信息
    /// </summary>
    public class LogonInfo
    {
        public string TraderID { get; set; }
        public string Password { get; set; }
        public string RegisterWord { get; set; }
        public string LastTime { get; set; }
        public string LastIP { get; set; }
        public bool ChgPWD { get; set; }
    }
}
