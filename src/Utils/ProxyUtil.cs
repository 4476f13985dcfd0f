/*
 * Supplies directory and form helpers for the windows: checking domain membership, listing
 * computer names from Active Directory, laying out labelled fields, and building and saving the
 * proxy form. The proxy form keeps its input boxes in static fields. CreateProxyWindow must
 * therefore run before SaveProxy, which reads those boxes and copies their values onto
 * RemoteInstall's static proxy fields.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace GarmeRo.Utils
{
    class ProxyUtil
    {
        #region Declarations
        private static TextBox proxyServerBox;
        private static TextBox proxyUserNameBox;
        private static PasswordBox proxyPasswordBox;
        #endregion

        #region Check_ActiveDirectory
        public static bool Check_ActiveDirectory()
        {
            try
            {
                // This call throws when the machine is not joined to a domain or the domain cannot
                // be reached, and the catch turns that into false.
                Domain.GetComputerDomain();
                return true;
            }
            catch (Exception e)
            {
                Util.LogPrint("Check_ActiveDirectory::" + e.ToString());
                return false;
            }
        }
        #endregion

        #region GetADSystemList
        public static List<string> GetADSystemList()
        {
            List<string> systems = new List<string>();
            try
            {
                // With no search root given, the searcher searches the current domain. Only the
                // name attribute is loaded.
                using (DirectorySearcher searcher = new DirectorySearcher("(objectCategory=computer)"))
                {
                    searcher.PropertiesToLoad.Add("name");
                    // Setting a page size makes FindAll page through the results, so a large
                    // domain is not cut off at the server's result size limit.
                    searcher.PageSize = 1000;
                    using (SearchResultCollection results = searcher.FindAll())
                    {
                        foreach (SearchResult result in results)
                        {
                            systems.Add(result.Properties["name"][0].ToString());
                        }
                    }
                }
                // A failure in the search or in this file write is only logged, and the names
                // gathered so far are still returned, possibly none.
                Directory.CreateDirectory(RemoteInstall.SystemListDir);
                File.WriteAllLines(RemoteInstall.SystemListFile, systems);
            }
            catch (Exception e)
            {
                Util.LogPrint("GetADSystemList::" + e.ToString());
            }
            return systems;
        }
        #endregion

        #region CreateProxyWindow
        public static StackPanel CreateProxyWindow()
        {
            StackPanel panel = new StackPanel();
            proxyServerBox = new TextBox();
            proxyServerBox.Text = RemoteInstall.remoteproxyServer;
            proxyUserNameBox = new TextBox();
            proxyUserNameBox.Text = RemoteInstall.remoteproxyUserName;
            proxyPasswordBox = new PasswordBox();
            proxyPasswordBox.Password = RemoteInstall.remoteproxyPassword;
            AddField(panel, "Proxy Server (host:port)", proxyServerBox);
            AddField(panel, "User Name", proxyUserNameBox);
            AddField(panel, "Password", proxyPasswordBox);
            panel.Children.Add(ButtonUtil.Button_Create_Center_Bottom("Save", new Thickness(0, 15, 0, 0)));
            return panel;
        }

        public static void AddField(Panel panel, string label, Control field)
        {
            panel.Children.Add(TextBlockUtil.Create_TextBlock_Center_Top(label, "MS Shell Dlg", new Thickness(0, 10, 0, 0)));
            // Every field gets the same fixed width, so the boxes line up in one column under
            // their labels.
            field.Width = 250;
            panel.Children.Add(field);
        }
        #endregion

        #region SaveProxy
        public static void SaveProxy(Window window)
        {
            // An empty server field stops the save with a popup, leaving the window open and the
            // stored settings unchanged.
            if (string.IsNullOrEmpty(proxyServerBox.Text))
            {
                ButtonUtil.Create_Popup("Enter the proxy server", "MS Shell Dlg");
                return;
            }
            // Saving always marks the proxy as enabled. The user name and password may be left
            // empty.
            RemoteInstall.remoteisProxyEnabled = "yes";
            RemoteInstall.remoteproxyServer = proxyServerBox.Text;
            RemoteInstall.remoteproxyUserName = proxyUserNameBox.Text;
            RemoteInstall.remoteproxyPassword = proxyPasswordBox.Password;
            window.Close();
        }
        #endregion
    }
}
