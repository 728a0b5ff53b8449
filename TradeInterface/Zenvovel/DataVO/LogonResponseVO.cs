/*
 * TradeLibrary.Logon fills these from same-named reply elements; a missing ChgPWD becomes false,
 * and missing strings become null.
 */
namespace TradeInterface.Zenvovel.DataVO
{
    /// <summary>
    /// 登录应答：上次登录的时间和IP，以及是否需要修改密码
    /// </summary>
    public class LogonResponseVO : ResponseVO
    {
        public string LastTime { get; set; }
        public string LastIP { get; set; }
        public bool ChgPWD { get; set; }
    }
}
