/*
 * Carries the user ID and the old and new passwords that TradeLibrary.ChangePwd sends as elements
 * of the same names.
 */
namespace TradeInterface.Zenvovel.DataVO
{
    /// <summary>
    /// 修改密码请求
    /// </summary>
    public class ChgPwdRequestVO
    {
        public string UserID { get; set; }
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
