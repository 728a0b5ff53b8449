namespace PluginInterface
{
    /// <summary>
    /// 插件之间交换的信息
    /// </summary>
    public class PluginCommunicateInfo
    {
    }
}
