/*
 * Shows a centred, topmost window whose whole content is the proxy settings view that ProxyUtil
 * builds. The shared registry key is set before that view is created. Errors are only logged.
 */
using System;
using System.Windows;
using GarmeRo.Utils;

namespace GarmeRo
{
    /// <summary>
    /// CS for Proxy Window
    /// </summary>
    public partial class ProxyWindow : Window
    {
        public ProxyWindow()
        {
            try
            {
                double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                double screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
                // Set before the content is built, since the proxy view may read registry values
                // under this key.
                RemoteInstall.regKey = RegistryUtil.GetRegKey();
                InitializeComponent();
                this.Left = (screenWidth / 2 - this.Width / 2);
                this.Top = (screenHeight / 2 - this.Height / 2);
                proxyWindow.Content = ProxyUtil.CreateProxyWindow();
                proxyWindow.Topmost = true;
                
            }
            catch (Exception e)
            {
                Util.LogPrint("ProxyWindow::" + e.ToString());
            }
        }
    }
}
