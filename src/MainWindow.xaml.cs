/*
 * Builds the server-selection window in code. A heading is docked at the top, and the credential
 * fields and the two buttons are docked at the bottom. A scrolling list with one checkbox per
 * computer name from the directory search fills the rest. The Install button handler later reads
 * the public serverList, userNameBox and passwordBox fields, so they must keep holding the
 * controls shown here. Any failure while building is only logged, which can leave the window
 * partly built.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GarmeRo.Utils;

namespace GarmeRo
{
    /// <summary>
    /// CS for Main Window: the servers to tick and the administrator's credentials
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each child is a CheckBox whose Content is a server name. The install handler casts every
        /// child to CheckBox, so no other kind of control may be added here.
        /// </summary>
        public StackPanel serverList = new StackPanel();
        public TextBox userNameBox = new TextBox();
        public PasswordBox passwordBox = new PasswordBox();

        public MainWindow()
        {
            try
            {
                InitializeComponent();
                DockPanel dock = new DockPanel();
                TextBlock txtblk = TextBlockUtil.Create_TextBlock_Center_Top("Select the servers to install the agent on", "MS Shell Dlg", new Thickness(0, 10, 0, 10));
                DockPanel.SetDock(txtblk, Dock.Top);
                dock.Children.Add(txtblk);
                StackPanel bottom = new StackPanel();
                ProxyUtil.AddField(bottom, "User Name", userNameBox);
                ProxyUtil.AddField(bottom, "Password", passwordBox);
                StackPanel buttons = new StackPanel();
                buttons.Orientation = Orientation.Horizontal;
                buttons.HorizontalAlignment = HorizontalAlignment.Center;
                buttons.Children.Add(ButtonUtil.Button_Create_Center_Bottom("Proxy", new Thickness(0, 15, 20, 15)));
                buttons.Children.Add(ButtonUtil.Button_Create_Center_Bottom("Install", new Thickness(20, 15, 0, 15)));
                bottom.Children.Add(buttons);
                DockPanel.SetDock(bottom, Dock.Bottom);
                dock.Children.Add(bottom);
                foreach (string system in ProxyUtil.GetADSystemList())
                {
                    CheckBox chk = new CheckBox();
                    chk.Content = system;
                    chk.Margin = new Thickness(20, 2, 0, 2);
                    serverList.Children.Add(chk);
                }
                ScrollViewer scroll = new ScrollViewer();
                scroll.Content = serverList;
                // This part is added last with no dock position, so the DockPanel gives the scroll
                // area whatever space the top and bottom parts leave.
                dock.Children.Add(scroll);
                mainWindow.Content = dock;
            }
            catch (Exception e)
            {
                Util.LogPrint("MainWindow::" + e.ToString());
            }
        }
    }
}
