/*
 * The contract the host drives: Host.Load sets Host, then Initialize runs, after which the
 * properties and calls are used. Logon, chgPWD and GetForm report a message through info, and
 * Dispose ends the session.
 */
using System.Windows.Forms;

namespace PluginInterface
{
    /// <summary>
    /// 插件接口：宿主程序通过它加载并调用每个插件
    /// </summary>
    public interface IPlugin
    {
        IPluginHost Host { get; set; }
        int PluginNO { get; }
        string Name { get; }
        string ConfigFileName { get; }
        string Description { get; }
        string Author { get; }
        string Version { get; }
        string Text { get; }
        bool IsEnable { get; }
        bool IsNeedLoad { get; }
        DisplayTypes DisplayType { get; }
        string IpAddress { get; }
        int Port { get; }
        string CommunicationUrl { get; }

        void Initialize();
        bool Logon(ref string info);
        /// <summary>
        /// The new password comes before the old one.
        /// </summary>
        bool chgPWD(string newPWD, string oldPWD, ref string info);
        Form GetForm(bool isLoad, ref string info);
        void AcceptInfo(PluginCommunicateInfo pluginCommunicateInfo, IPlugin Plugin);
        void Dispose();
    }
}
