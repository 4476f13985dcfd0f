/*
 * Holds the installer's shared static state and the steps of a bulk agent rollout. initVariables
 * must run first. It loads the install directory, the device key and the proxy settings from the
 * registry, migrating older stored secrets to AES-encrypted forms keyed by the agent start time.
 * It also fixes the download base URL and working paths. DownloadMSI and DownloadZip then fetch
 * packages asynchronously, reporting to the progress window. Copymsi and InstallAgent push the
 * downloaded MSI to each target machine and run it with silent-install properties. Every method
 * logs its own exceptions and reports failure through an empty or null result rather than by
 * throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.ComponentModel;
using GarmeRo.Utils;

namespace GarmeRo
{
    class RemoteInstall
    {
        #region Declarations

        /// <summary>
        /// All fields are process-wide statics written by initVariables and GetProxy and read by
        /// the download and install steps, so their values depend on call order.
        /// </summary>
        public static string regKey;
        public static string agentInstallDir;
        public static string agentStartTime;
        public static string isProxyEnabled;
        public static string proxyUserName;
        public static string proxyPassword;
        public static string proxyServer;
        public static string userName;
        public static string password;
        public static string apikey;
        public static string staticURL;

        /// <summary>
        /// The remote* fields are the proxy settings passed to target machines. They are separate
        /// from the local proxy used for downloads and are reset to empty by initVariables.
        /// </summary>
        public static string remoteisProxyEnabled;
        public static string remoteproxyUserName;
        public static string remoteproxyPassword;
        public static string remoteproxyServer;
        public static bool isstart;
        public static string SystemListFile;
        public static string SystemListDir;
        public static string BulkInstallDir;
        #endregion

        #region InitalizeAllVariable
        /// <summary>
        /// Re-running this resets remoteisProxyEnabled and isstart and rewrites the completion
        /// flag, so it should not be called after remote proxy settings are chosen.
        /// </summary>
        public static void initVariables()
        {
            regKey = RegistryUtil.GetRegKey();
            agentInstallDir = RegistryUtil.ReadReg(regKey, "AgentInstallDir");
            Util.LogPrint( "=====================Start=====================");
            agentStartTime = RegistryUtil.ReadReg(regKey, "AgentStartTime");
            // DeviceKey# holds the Base64 of the AES-encrypted device key. When it is missing, the
            // older Base64 value under DCE is migrated.
            string encrypted = RegistryUtil.ReadReg(regKey, "DeviceKey#");
            if (encrypted == null)
            {
                apikey = RegistryUtil.ReadReg(regKey, "DCE");
                if (apikey != null)
                {
                    apikey = Util.Base64Decode(apikey);
                    // The decoded key is rejected when null or equal to this fixed literal.
                    if (apikey == null || apikey == "##***###***#####***###***#####***###***###")
                    {
                        Util.LogPrint("Wrong Api key");
                        ButtonUtil.Create_Popup("Unable to fetch device key", "MS Shell Dlg");
                        // Shutdown only requests the application to end. This method keeps
                        // running, so the path and URL assignments below still execute.
                        Application.Current.Shutdown();

                    }
                    else
                    {
                        Util.LogPrint("Encrypt and Store Device key");
                        // agentStartTime is the encryption key. The same value must be present at
                        // decryption time, or the stored device key cannot be read back.
                        string encryption = AES.EncryptECB(apikey, agentStartTime);
                        if (!string.IsNullOrEmpty(encryption))
                        {
                            RegistryUtil.WriteReg(regKey, "DeviceKey#", Util.Base64Encode(encryption));
                            // The plain DCE value is removed only after the encrypted copy is
                            // written, so a failed encryption leaves the old value for a later
                            // run.
                            RegistryUtil.DeleteReg(null, "DCE");
                            Util.LogPrint("Encrypt and Store Device key over");
                        }
                    }
                }
                else
                {
                    Util.LogPrint("Wrong Device key");
                    ButtonUtil.Create_Popup("Unable to fetch device key", "MS Shell Dlg");
                    Application.Current.Shutdown();
                }
            }
            else
            {
                // The reverse of the migration: Base64-decode first, then AES-decrypt with
                // agentStartTime.
                apikey = AES.DecryptECB(Util.Base64Decode(encrypted), agentStartTime);
            }
            if (apikey != null)
            {
                // Proxy settings are loaded only when a device key was obtained, so the proxy
                // fields stay as they were otherwise.
                RemoteInstall.GetProxy();
            }
            BulkInstallDir = "EvsavoWindowsBulkInstall";
            // Paths are joined by plain concatenation, so agentInstallDir must end in a backslash,
            // e.g. C:\Agent\ gives C:\Agent\monitoring\conf\SystemList\ADSystemList.txt.
            SystemListFile = agentInstallDir + @"monitoring\conf\SystemList\ADSystemList.txt";
            SystemListDir = agentInstallDir + @"monitoring\conf\SystemList";
            Util.LogPrint("Initiated from " + Environment.MachineName + " By " + Environment.UserDomainName + "\\" + Environment.UserName);
            RegistryUtil.WriteReg(regKey + @"\Monitoring", "BulkInstallCCompleted", "FALSE");
            // The static download host depends on the data-center suffix returned by
            // Util.GetDataCenter.
            staticURL = "https://staticdownloads.evsavo." + Util.GetDataCenter();
            isstart = true;
            remoteisProxyEnabled = string.Empty;
        }
        #endregion
        #region DownloadMSI
        /// <summary>
        /// Starts an asynchronous download of the agent MSI into agentInstallDir plus
        /// BulkInstallDir. Progress and completion go to ButtonUtil.progresswindow, which must
        /// already exist.
        /// </summary>
        public static void DownloadMSI()
        {
            // Forces TLS 1.2 for every later HTTPS call in the process, not only this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            WebClient client = new WebClient();
            try
            {
                // The local proxy comes from GetProxy. If building it fails, the error is recorded
                // and isSuccess is cleared, but the download still goes ahead without a proxy.
                if (!string.IsNullOrEmpty(isProxyEnabled) && isProxyEnabled.Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                {
                    WebProxy myproxy = new WebProxy(proxyServer);
                    if (proxyUserName != null)
                    {
                        // Credentials are attached only when a proxy user name was read.
                        // proxyPassword may still be null if its decryption failed.
                        myproxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
                    }
                    client.Proxy = myproxy;
                }
            }
            catch (Exception e)
            {
                ErrorWindowUtil.AddErrorMsg("Proxy Configuration Error..." + Util.GetAllErrorMsg(e));
                ProgressWindow.isSuccess = false;
                Util.LogPrint("DownloadMSI Proxy ::" + e.ToString());
            }
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ButtonUtil.progresswindow.client_DownloadProgressChanged);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(ButtonUtil.progresswindow.client_DownloadFileCompleted);
            try
            {
                Util.LogPrint("Going to download EvsavoWindowsAgent.msi");
                Uri uri = new Uri(staticURL + "/server/EvsavoWindowsAgent.msi");
                // This folder and file name are the same path Copymsi reads, so this download must
                // finish before any copy starts.
                string Msidir = agentInstallDir + RemoteInstall.BulkInstallDir;
                if (!Directory.Exists(Msidir))
                {
                    Directory.CreateDirectory(Msidir);
                }
                // Returns immediately. Errors raised during the transfer reach the completion
                // handler rather than the catch below.
                client.DownloadFileAsync(uri, Msidir + @"\Site24x7WindowsAgent.msi");
                ButtonUtil.progresswindow.downloadComplete = false;
            }
            catch (Exception e)
            {
                Util.LogPrint("DownloadMSI::" + e.ToString());
            }
        }
        #endregion
        #region DownloadZip
        /// <summary>
        /// Same steps as DownloadMSI, but fetches the bulk-install zip into a folder named with a
        /// trailing backslash under agentInstallDir.
        /// </summary>
        public static void DownloadZip()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            WebClient client = new WebClient();
            try
            {
                if (!string.IsNullOrEmpty(isProxyEnabled) && isProxyEnabled.Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                {
                    WebProxy myproxy = new WebProxy(proxyServer);
                    if (proxyUserName != null)
                    {
                        myproxy.Credentials = new NetworkCredential(proxyUserName, proxyPassword);
                    }
                    client.Proxy = myproxy;
                }
            }
            catch (Exception e)
            {
                ErrorWindowUtil.AddErrorMsg("Proxy Configuration Error..." + Util.GetAllErrorMsg(e));
                ProgressWindow.isSuccess = false;
                Util.LogPrint("DownloadMSI Proxy ::" + e.ToString());
            }
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ButtonUtil.progresswindow.client_DownloadProgressChanged);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(ButtonUtil.progresswindow.client_DownloadFileCompleted);
            try
            {
                Util.LogPrint("Going to download EvsavoWindowsBulkInstall.zip");
                Uri uri = new Uri(staticURL + "/server/EvsavoWindowsBulkInstall.zip");
                string Msidir = agentInstallDir + "EvsavoWindowsBulkInstall\\";
                if (!Directory.Exists(Msidir))
                {
                    Directory.CreateDirectory(Msidir);
                }
                client.DownloadFileAsync(uri, Msidir + "EvsavoWindowsBulkInstall.zip");
                ButtonUtil.progresswindow.downloadComplete = false;
            }
            catch (Exception e)
            {
                Util.LogPrint("DownloadMSI::" + e.ToString());
            }
        }
        #endregion
        #region GetProxySetting
        /// <summary>
        /// Loads the local proxy settings only when ProxyEnabled is "yes" in any case. Otherwise
        /// the proxy fields keep their previous values.
        /// </summary>
        public static void GetProxy()
        {
            try
            {
                Util.LogPrint("regkey  " + regKey);
                isProxyEnabled = RegistryUtil.ReadReg(regKey, "ProxyEnabled");
                if (!string.IsNullOrEmpty(isProxyEnabled) && isProxyEnabled.Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                {
                    proxyServer = RegistryUtil.ReadReg(regKey, "ProxyServerName");
                    proxyUserName = RegistryUtil.ReadReg(regKey, "ProxyUserName");
                    string decrypted = null;
                    string encProxyPassword = RegistryUtil.ReadReg(regKey, "ProxyPassword");
                    Util.LogPrint("encProxyPassword read");
                    // An older Base64 ProxyPassword is converted once. It is re-encrypted into
                    // ProxyPwdE# and ProxyPassword is replaced by the EMPTYNA marker, so later
                    // runs take the else branch.
                    if (!string.IsNullOrEmpty(encProxyPassword) && !string.Equals(encProxyPassword, "EMPTYNA", StringComparison.OrdinalIgnoreCase))
                    {
                        Util.LogPrint("getting old proxy.....");
                        decrypted = Util.Base64Decode(encProxyPassword);
                        if (!string.IsNullOrEmpty(decrypted))
                        {
                            string encryption = AES.EncryptECB(decrypted, agentStartTime);
                            if (!string.IsNullOrEmpty(encryption))
                            {
                                // Unlike DeviceKey#, the AES output here is stored without an
                                // extra Base64 layer, which is why the else branch decrypts it
                                // directly.
                                RegistryUtil.WriteReg(regKey, "ProxyPwdE#", encryption);
                                RegistryUtil.WriteReg(regKey, "ProxyPassword", "EMPTYNA");
                                Util.LogPrint("over");
                            }
                            else
                            {
                                Util.LogPrint("proxy encryption failed.....");
                            }
                        }
                    }
                    else
                    {
                        Util.LogPrint("getting new proxy.....");
                        string encryProxyPassword = RegistryUtil.ReadReg(regKey, "ProxyPwdE#");
                        if (!string.IsNullOrEmpty(encryProxyPassword))
                        {
                            Util.LogPrint("encryProxyPassword found");
                            string decTmp = AES.DecryptECB(encryProxyPassword, agentStartTime);
                            // A failed decryption leaves decrypted null, so proxyPassword ends up
                            // null and the proxy is used with a user name and no password.
                            if (!string.IsNullOrEmpty(decTmp))
                            {
                                decrypted = decTmp;
                            }
                            else
                            {
                                Util.LogPrint("Proxy decryption failed!!!");
                            }
                        }
                        else
                        {
                            Util.LogPrint("new proxy not found.....");
                        }
                    }
                    proxyPassword = decrypted;
                }
            }
            catch (Exception e)
            {
                Util.LogPrint("GetProxy::" + e.ToString());
            }
        }
        #endregion
        #region CopymsiFile

        /// <summary>
        /// Returns the result of Util.CopyFileToRemoteMachine for the MSI that DownloadMSI wrote,
        /// or an empty string when copying throws.
        /// </summary>
        public static string Copymsi(string machine, string domainname, string username, string password)
        {
            string remoteMsiPath = string.Empty;
            try
            {
                Util.LogPrint("Copying Evsavo Windows Agent to " + machine);
                string msiPath = RemoteInstall.agentInstallDir + "EvsavoWindowsBulkInstall\\Site24x7WindowsAgent.msi";
                remoteMsiPath = Util.CopyFileToRemoteMachine(machine, domainname, username, password, msiPath);
            }
            catch (Exception e)
            {
                Util.LogPrint("Copymsi::" + e.ToString());
            }
            return remoteMsiPath;
        }
        #endregion
        #region InstallAgent
        /// <summary>
        /// Builds the msiexec property string and runs it on the target through
        /// Util.InstallAgentinRemoteMachine. It returns that call's status, or an empty string when
        /// an exception occurs.
        /// </summary>
        public static string InstallAgent(string machine, string domainName, string username, string password)
        {
            string execstatus = string.Empty;
            try
            {
                Util.LogPrint("Installing Evsavo Windows Agent in " + machine);
                // For example, a key abc gives EDITA1="abc" INSTALLATIONTYPE=BULKINSTALL_AGENT
                // ENABLESILENT=YES REBOOT=ReallySuppress.
                string args = "EDITA1=" + QuoteMsiValue(apikey) + " INSTALLATIONTYPE=BULKINSTALL_AGENT ENABLESILENT=YES REBOOT=ReallySuppress";
                // Proxy properties for the target are added only when remoteisProxyEnabled was set
                // to "yes" after initVariables, which clears it.
                if (!string.IsNullOrEmpty(remoteisProxyEnabled) && remoteisProxyEnabled.Equals("yes", StringComparison.InvariantCultureIgnoreCase))
                {                    
                    args = args + " ENABLEPROXY=yes " + " ProxyServerName=" + QuoteMsiValue(remoteproxyServer) + " ProxyUserName=" + QuoteMsiValue(remoteproxyUserName) + " ProxyPassword=" + QuoteMsiValue(remoteproxyPassword);
                }
                execstatus = Util.InstallAgentinRemoteMachine(machine, domainName, username, password, args);

            }
            catch (Exception e)
            {
                Util.LogPrint("InstallAgent::" + e.ToString());
            }
            return execstatus;
        }

        /// <summary>
        /// Wraps a value in double quotes and doubles any inner quote for the MSI command line,
        /// e.g. ab"c becomes "ab""c". A null value becomes "".
        /// </summary>
        private static string QuoteMsiValue(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
        #endregion
    }
}
