/*
 * Decides at startup whether to show the bulk-install prompt or go straight to the main window,
 * based on a monitoring registry value, after loading the shared installer state in RemoteInstall.
 * When the value carries the expected marker, the window builds a centred Yes/No question in code
 * and stays on top. Otherwise it hands off to OpenMainWindow and closes itself. OpenMainWindow
 * opens the main window only on domain-joined machines.
 */
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GarmeRo.Utils;

namespace GarmeRo
{
    /// <summary>
    /// Evsavo Form
    /// </summary>
    public partial class BulkInstall : Window
    {
        public BulkInstall()
        {
            // Any failure here, including in registry reads or UI setup, is only logged, so the
            // window may appear empty rather than stop the application.
            try
            {
                double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                double screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
                // regKey must be set before ReadReg so the Monitoring subkey path is built from
                // it; initVariables then reads it again.
                RemoteInstall.regKey = RegistryUtil.GetRegKey();
                string value = RegistryUtil.ReadReg(RemoteInstall.regKey + @"\Monitoring", "MonitoringAgentKey");
                RemoteInstall.initVariables();
                // A null value or one without the marker counts as the "after register" case.
                if (value != null && value.Contains("EVSAVO"))
                {
                    Util.UploadLogPrint("Bulk Installation started before register agent ");
                    Util.UploadLogPrint("OS ::  " + Util.GetOSFriendlyName());
                    InitializeComponent();
                    // Centres on the primary screen, e.g. 1920 wide and a 400-wide window gives
                    // Left = 960 - 200 = 760.
                    this.Left = (screenWidth / 2 - this.Width / 2);
                    this.Top = (screenHeight / 2 - this.Height / 2);
                    Grid grd = new Grid();
                    TextBlock txtblk = TextBlockUtil.Create_TextBlock_Center_Top("Do you want to install the agent on more servers?", "MS Shell Dlg", new Thickness(0, 20, 0, 0));
                    grd.Children.Add(txtblk);
                    TextBlock txtblk1 = TextBlockUtil.Create_TextBlock_Center_Top("(Using Active Directory Administrative Credentials)", "MS Shell Dlg", new Thickness(0, 35, 0, 0));
                    txtblk1.Foreground = Brushes.Red;
                    txtblk1.FontSize = 10;
                    grd.Children.Add(txtblk1);
                    grd.Children.Add(ButtonUtil.Button_Create_Center_Bottom("No", new Thickness(100, 0, 0, 40)));
                    // The Yes and No buttons share the bottom centre and are pushed apart by
                    // opposite 100-unit side margins.
                    grd.Children.Add(ButtonUtil.Button_Create_Center_Bottom("Yes", new Thickness(0, 0, 100, 40)));
                    bulkInstall.Content = grd;
                    Topmost = true;
                }
                else
                {
                    Util.UploadLogPrint("Bulk Installation started after register agent");
                    OpenMainWindow();
                    Close();
                }

            }
            catch (Exception e)
            {
                Util.LogPrint("BulkInstall::" + e.ToString());
            }
        }

        #region OpenMainWindow
        /// <summary>
        /// Static so it can be called without a BulkInstall instance.
        /// </summary>
        public static void OpenMainWindow()
        {
            double screenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;
            if (ProxyUtil.Check_ActiveDirectory())
            {
                MainWindow mw = new MainWindow();
                // The main window height is three quarters of the primary screen, e.g. 1080 gives
                // 810.
                mw.Height = screenHeight * 0.75;
                mw.Show();
            }
            else
            {
                Util.UploadLogPrint("System not a part or active directory");
                ButtonUtil.Create_Popup("Not a part of Active Directory", "MS Shell Dlg");
            }
        }
        #endregion
    }
}
