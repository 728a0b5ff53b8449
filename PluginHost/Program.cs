// 宿主程序的示例：宿主程序本身不在这里，这个小程序只做宿主的那部分，加载一个插件并按宿主的方式调用它的各项功能。
using System;
using System.Windows.Forms;
using PluginInterface;

namespace PluginHost
{
    public static class Program
    {
        /// <summary>
        /// Arguments are the plugin DLL, then optionally a trader ID, a password and a new
        /// password; the method returns 1 only when no DLL is given.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: PluginHost <plugin dll> [traderId password [newPassword]]");
                return 1;
            }
            Host host = new Host();
            IPlugin plugin = host.Load(args[0]);
            if (args.Length > 1)
            {
                // Logon info goes into the host before Initialize, so the plugin can already read
                // it then; a trader ID without a password gives an empty password.
                host.SysLogonInfo.TraderID = args[1];
                host.SysLogonInfo.Password = args.Length > 2 ? args[2] : string.Empty;
            }
            plugin.Initialize();
            Console.WriteLine("Name: " + plugin.Name);
            Console.WriteLine("Text: " + plugin.Text);
            Console.WriteLine("IsEnable: " + plugin.IsEnable);
            Console.WriteLine("CommunicationUrl: " + plugin.CommunicationUrl);
            if (!plugin.IsEnable)
            {
                Console.WriteLine("插件未启用");
                return 0;
            }

            string info = string.Empty;
            Form form;
            // With only the DLL, the pre-login form is requested; otherwise Logon runs first, an
            // optional password change follows, and then the logged-on form is requested.
            if (args.Length == 1)
            {
                form = plugin.GetForm(false, ref info);
            }
            else
            {
                Console.WriteLine("Logon: " + plugin.Logon(ref info) + " " + info);
                Console.WriteLine("LastTime: " + host.SysLogonInfo.LastTime + " LastIP: " + host.SysLogonInfo.LastIP + " ChgPWD: " + host.SysLogonInfo.ChgPWD);
                if (args.Length > 3)
                {
                    // chgPWD takes the new password first and the old one second.
                    Console.WriteLine("chgPWD: " + plugin.chgPWD(args[3], args[2], ref info) + " " + info);
                }
                form = plugin.GetForm(true, ref info);
            }
            Console.WriteLine(form == null ? info : "Form: " + form.Text);
            if (form != null)
            {
                // Application.Run blocks until the form is closed, so Dispose runs only after the
                // user leaves the page.
                Application.Run(form);
            }
            plugin.Dispose();
            return 0;
        }
    }
}
