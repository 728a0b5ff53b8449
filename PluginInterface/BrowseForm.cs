/*
 * Shows a WebBrowser filling the whole form, already navigating to the given address, with that
 * address as the form's Text.
 */
using System;
using System.Windows.Forms;

namespace PluginInterface
{
    /// <summary>
    /// 浏览窗体：整窗的WebBrowser打开给定地址，标题显示该地址
    /// </summary>
    public class BrowseForm : Form
    {
        public BrowseForm(Uri url)
        {
            Text = url.ToString();
            WebBrowser browser = new WebBrowser();
            browser.Dock = DockStyle.Fill;
            Controls.Add(browser);
            browser.Navigate(url);
        }
    }
}
