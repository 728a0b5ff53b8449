/*
 * The base of every reply object; TradeLibrary.Read fills both fields and throws when RetCode is
 * missing.
 */
namespace TradeInterface.Zenvovel.DataVO
{
    /// <summary>
    /// 交易服务器的应答：RetCode为0表示成功，否则RetMessage说明原因
    /// </summary>
    public class ResponseVO
    {
        public int RetCode { get; set; }
        public string RetMessage { get; set; }
    }
}
