/*
 * Shows progress in two phases. Download progress events drive the bar first; once the download
 * completes, a BackgroundWorker copies and installs the agent on each selected server in turn and
 * reports a percentage and status text back to the UI. Errors from either phase are collected in
 * ErrorWindowUtil and clear the static isSuccess flag. Finish reads that flag to choose between
 * writing a completion registry value with a success popup and showing the gathered errors, and
 * then closes the window. The constructor resets the flag, so it reflects only the latest run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using GarmeRo.Utils;

namespace GarmeRo
{
    /// <summary>
    /// CS for Progress Window: downloads the agent, then copies and installs it on each server
    /// </summary>
    public partial class ProgressWindow : Window
    {
        /// <summary>
        /// This flag is static, so every instance shares it. The constructor sets it true, and
        /// later code only ever sets it false.
        /// </summary>
        public static bool isSuccess;
        public bool downloadComplete;
        private List<string> servers;
        private TextBlock status;
        private ProgressBar progressBar = new ProgressBar();

        public ProgressWindow(List<string> servers)
        {
            try
            {
                isSuccess = true;
                this.servers = servers;
                InitializeComponent();
                StackPanel panel = new StackPanel();
                status = TextBlockUtil.Create_TextBlock_Center_Top("Downloading the agent...", "MS Shell Dlg", new Thickness(0, 20, 0, 0));
                panel.Children.Add(status);
                progressBar.Height = 20;
                progressBar.Margin = new Thickness(20, 15, 20, 0);
                panel.Children.Add(progressBar);
                progressWindow.Content = panel;
            }
            catch (Exception e)
            {
                Util.LogPrint("ProgressWindow::" + e.ToString());
            }
        }

        #region Download
        public void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        public void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                // This is set before the error check, so it becomes true whether the download
                // succeeded or failed.
                downloadComplete = true;
                if (e.Error != null)
                {
                    ErrorWindowUtil.AddErrorMsg("Download Error..." + Util.GetAllErrorMsg(e.Error));
                    isSuccess = false;
                    Finish();
                    return;
                }
                // The install loop runs off the UI thread. ProgressChanged and RunWorkerCompleted
                // are raised on the thread that started the worker, so these lambdas can touch the
                // bar, the status text and the window directly.
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += InstallOnServers;
                worker.ProgressChanged += (s, args) =>
                {
                    progressBar.Value = args.ProgressPercentage;
                    status.Text = (string)args.UserState;
                };
                worker.RunWorkerCompleted += (s, args) => Finish();
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Util.LogPrint("client_DownloadFileCompleted::" + ex.ToString());
            }
        }
        #endregion

        #region Install
        private void InstallOnServers(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            string domain = Environment.UserDomainName;
            for (int i = 0; i < servers.Count; i++)
            {
                string server = servers[i];
                // The percentage counts servers already handled. With 4 servers the reports are 0,
                // 25, 50 and 75, and the final report after the loop sets 100.
                worker.ReportProgress(i * 100 / servers.Count, "Installing the agent on " + server + "...");
                string error = null;
                // A null or empty result from the copy means failure, so the install is attempted
                // only after a successful copy.
                if (string.IsNullOrEmpty(RemoteInstall.Copymsi(server, domain, RemoteInstall.userName, RemoteInstall.password)))
                {
                    error = "Unable to copy the agent to " + server;
                }
                else
                {
                    string execstatus = RemoteInstall.InstallAgent(server, domain, RemoteInstall.userName, RemoteInstall.password);
                    // Any result other than the string "0" counts as a failure and is included in
                    // the message.
                    if (execstatus != "0")
                    {
                        error = "Unable to install the agent on " + server + " (" + execstatus + ")";
                    }
                }
                // A failing server is recorded and the loop moves on, so one bad server does not
                // stop the rest.
                if (error != null)
                {
                    ErrorWindowUtil.AddErrorMsg(error);
                    isSuccess = false;
                }
            }
            worker.ReportProgress(100, "Done");
        }

        private void Finish()
        {
            if (isSuccess)
            {
                RegistryUtil.WriteReg(RemoteInstall.regKey + @"\Monitoring", "BulkInstallCCompleted", "TRUE");
                ButtonUtil.Create_Popup("The agent installation is done", "MS Shell Dlg");
            }
            else
            {
                ErrorWindowUtil.ShowErrorMsg();
            }
            Close();
        }
        #endregion
    }
}
