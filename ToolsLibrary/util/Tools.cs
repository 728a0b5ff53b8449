/*
 * StrToInt gives 0 for null, empty, overflowing or non-integer text, so 0 and bad input look
 * alike. StrToBool is true only for text parsing as true, case-insensitively and ignoring
 * surrounding whitespace.
 */
namespace ToolsLibrary.util
{
    /// <summary>
    /// 配置文本的转换，不抛出异常
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// 不是整数的文本返回0
        /// </summary>
        public static int StrToInt(string str)
        {
            int value;
            return int.TryParse(str, out value) ? value : 0;
        }

        /// <summary>
        /// 不是true/false的文本返回false
        /// </summary>
        public static bool StrToBool(string str)
        {
            bool value;
            return bool.TryParse(str, out value) && value;
        }
    }
}
