using System.Collections;

namespace PluginInterface
{
    /// <summary>
    /// 宿主接口：宿主程序实现它，并交给每个插件
    /// </summary>
    public interface IPluginHost
    {
        /// <summary>
        /// 插件名称 到 PluginConfigInfo
        /// </summary>
        Hashtable HtConfigInfo { get; }
        Configuration ConfigurationInfo { get; }
        LogonInfo SysLogonInfo { get; }
    }
}
