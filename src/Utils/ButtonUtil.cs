/*
 * Creates buttons that all share one click handler, and the handler picks its action from the
 * button's caption, so renaming a caption changes what the button does. The Install path reads the
 * main window's checked servers and credentials and validates them. It then stores the credentials
 * on RemoteInstall, opens the progress window and calls DownloadMSI. Create_Popup builds a modal
 * message window whose OK button closes it through the same handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace GarmeRo.Utils
{
    class ButtonUtil
    {
        #region Declarations
        /// <summary>
        /// This field is public and static, and each install run replaces it. It keeps the latest
        /// ProgressWindow reachable after Install returns.
        /// </summary>
        public static ProgressWindow progresswindow;
        #endregion

        #region Button_Create_Center_Bottom
        public static Button Button_Create_Center_Bottom(string text, Thickness margin)
        {
            Button btn = new Button();
            btn.Content = text;
            btn.Width = 75;
            btn.HorizontalAlignment = HorizontalAlignment.Center;
            btn.VerticalAlignment = VerticalAlignment.Bottom;
            btn.Margin = margin;
            // Every button made here uses Button_Click, so a caption that matches no case in its
            // switch does nothing when clicked.
            btn.Click += Button_Click;
            return btn;
        }
        #endregion

        #region Button_Click
        private static void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = (Button)sender;
                Window window = Window.GetWindow(btn);
                // Matching is on the displayed text. For example, a button captioned "Install"
                // calls Install on its window, which must then be a MainWindow; otherwise the cast
                // throws and the catch below logs it.
                switch (btn.Content.ToString())
                {
                    case "Yes":
                        BulkInstall.OpenMainWindow();
                        window.Close();
                        break;
                    case "No":
                    case "OK":
                        window.Close();
                        break;
                    case "Proxy":
                        ProxyWindow proxyWindow = new ProxyWindow();
                        proxyWindow.Owner = window;
                        // ShowDialog blocks here until the proxy window closes, and setting Owner
                        // keeps that window above this one.
                        proxyWindow.ShowDialog();
                        break;
                    case "Save":
                        ProxyUtil.SaveProxy(window);
                        break;
                    case "Install":
                        Install((MainWindow)window);
                        break;
                }
            }
            catch (Exception ex)
            {
                Util.LogPrint("ButtonUtil::" + ex.ToString());
            }
        }
        #endregion

        #region Install
        private static void Install(MainWindow mw)
        {
            List<string> servers = new List<string>();
            // The loop casts each child to CheckBox, so any other kind of child in serverList
            // throws.
            foreach (CheckBox chk in mw.serverList.Children)
            {
                // IsChecked is a nullable bool, so comparing it with true leaves out both
                // unchecked and indeterminate boxes.
                if (chk.IsChecked == true)
                {
                    servers.Add(chk.Content.ToString());
                }
            }
            if (servers.Count == 0)
            {
                Create_Popup("Select at least one server", "MS Shell Dlg");
            }
            else if (string.IsNullOrEmpty(mw.userNameBox.Text) || string.IsNullOrEmpty(mw.passwordBox.Password))
            {
                Create_Popup("Enter the administrator's user name and password", "MS Shell Dlg");
            }
            else
            {
                // The credentials go onto these static fields before the download starts, because
                // the install loop in ProgressWindow reads them from there.
                RemoteInstall.userName = mw.userNameBox.Text;
                RemoteInstall.password = mw.passwordBox.Password;
                progresswindow = new ProgressWindow(servers);
                progresswindow.Show();
                RemoteInstall.DownloadMSI();
            }
        }
        #endregion

        #region Create_Popup
        public static void Create_Popup(string message, string font)
        {
            Window popup = new Window();
            popup.Width = 350;
            popup.SizeToContent = SizeToContent.Height;
            popup.ResizeMode = ResizeMode.NoResize;
            popup.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            popup.Topmost = true;
            StackPanel panel = new StackPanel();
            TextBlock txtblk = TextBlockUtil.Create_TextBlock_Center_Top(message, font, new Thickness(10, 20, 10, 0));
            txtblk.TextWrapping = TextWrapping.Wrap;
            panel.Children.Add(txtblk);
            panel.Children.Add(Button_Create_Center_Bottom("OK", new Thickness(0, 15, 0, 15)));
            popup.Content = panel;
            // ShowDialog makes the popup modal, so the caller waits until OK or the close box
            // dismisses it.
            popup.ShowDialog();
        }
        #endregion
    }
}
