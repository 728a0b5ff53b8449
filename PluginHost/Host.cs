/*
 * Plays the plugin host: it owns the config table, the host Configuration and the logon info that
 * every loaded plugin reaches through IPluginHost. Constructing a Host loads Configuration.xml at
 * once. Load creates the plugin and records its config under the plugin's name. Only then does it
 * set Host, so a plugin's constructor, Name and ConfigFileName run before it has a host.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using PluginInterface;

namespace PluginHost
{
    /// <summary>
    /// 宿主示例：实现IPluginHost，按宿主的方式加载插件
    /// </summary>
    public class Host : IPluginHost
    {
        private readonly Hashtable htConfigInfo = new Hashtable();
        private readonly Configuration configurationInfo = new Configuration();
        private readonly LogonInfo sysLogonInfo = new LogonInfo();

        public Hashtable HtConfigInfo { get { return htConfigInfo; } }
        public Configuration ConfigurationInfo { get { return configurationInfo; } }
        public LogonInfo SysLogonInfo { get { return sysLogonInfo; } }

        /// <summary>
        /// 用反射创建插件DLL中的IPlugin，把DLL旁的插件配置文件（没有时为null）放入HtConfigInfo，并设置插件的Host
        /// </summary>
        public IPlugin Load(string dllPath)
        {
            // A DLL with no type assignable to IPlugin makes First throw
            // InvalidOperationException; the chosen type needs a public parameterless constructor.
            Type type = Assembly.LoadFrom(dllPath).GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t));
            IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
            string configFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dllPath)), plugin.ConfigFileName);
            XmlDocument xmlDoc = null;
            if (File.Exists(configFile))
            {
                xmlDoc = new XmlDocument();
                xmlDoc.Load(configFile);
            }
            // Loading a plugin with the same Name again replaces its earlier entry, which the
            // tests rely on when they reload a DLL.
            htConfigInfo[plugin.Name] = new PluginConfigInfo { XmlDoc = xmlDoc };
            plugin.Host = this;
            return plugin;
        }
    }
}
