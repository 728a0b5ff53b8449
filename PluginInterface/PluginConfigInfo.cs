/*
 * Host.Load stores one per plugin name, with XmlDoc null when no config file exists.
 */
using System.Xml;

namespace PluginInterface
{
    /// <summary>
    /// 插件的配置信息：插件配置文件的内容，宿主没有时为null
    /// </summary>
    public class PluginConfigInfo
    {
        public XmlDocument XmlDoc { get; set; }
    }
}
