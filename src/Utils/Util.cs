/*
 * Holds shared helpers: timestamped log files beside the executable, registry lookups, Base64
 * conversion, flattening of exception chains, and the two remote deployment steps. Deployment is
 * copy, then install. CopyFileToRemoteMachine puts the MSI in the target's ADMIN$ Temp folder, and
 * InstallAgentinRemoteMachine uses WMI to start msiexec on that same file. The copy must therefore
 * come first.
 */
using System;
using System.IO;
using System.Management;
using System.Text;

namespace GarmeRo.Utils
{
    class Util
    {
        #region Declarations
        /// <summary>
        /// The copy and install paths are both built from this one name, which keeps them pointing
        /// at the same file.
        /// </summary>
        private const string RemoteMsiName = "EvsavoWindowsAgent.msi";
        private static readonly object logLock = new object();
        #endregion

        #region Log
        public static void LogPrint(string msg)
        {
            WriteLog(msg, "BulkInstall.log");
        }

        public static void UploadLogPrint(string msg)
        {
            WriteLog(msg, "BulkInstall.log", "BulkInstallUpload.log");
        }

        private static void WriteLog(string msg, params string[] files)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine;
            // One lock serialises writers from the UI and worker threads, so lines from different
            // threads do not interleave within a file.
            lock (logLock)
            {
                // Each file is tried separately and its failures are swallowed. An unwritable log
                // never throws to callers and does not stop the other file from being written.
                foreach (string file in files)
                {
                    try
                    {
                        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), line);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion

        #region GetOSFriendlyName
        public static string GetOSFriendlyName()
        {
            return RegistryUtil.ReadReg(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
        }
        #endregion

        #region Base64
        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Base64Decode(string text)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch (Exception e)
            {
                LogPrint("Base64Decode::" + e.ToString());
                return null;
            }
        }
        #endregion

        #region GetDataCenter
        public static string GetDataCenter()
        {
            // Falls back to "com" when the key or value is missing or cannot be read.
            return RegistryUtil.ReadReg(RegistryUtil.GetRegKey(), "DataCenter") ?? "com";
        }
        #endregion

        #region GetAllErrorMsg
        public static string GetAllErrorMsg(Exception e)
        {
            StringBuilder msg = new StringBuilder();
            // Walks the InnerException chain. For example, an outer message "A" wrapping "B" gives
            // "A B".
            for (Exception ex = e; ex != null; ex = ex.InnerException)
            {
                msg.Append(ex.Message).Append(" ");
            }
            return msg.ToString().Trim();
        }
        #endregion

        #region CopyFileToRemoteMachine
        public static string CopyFileToRemoteMachine(string machine, string domain, string user, string password, string path)
        {
            // The copy runs inside a RemoteComputerLogon built from the given credentials, which
            // is disposed as soon as the copy returns or throws. Exceptions from the copy reach
            // the caller.
            using (new RemoteComputerLogon(machine, domain, user, password))
            {
                // ADMIN$ maps to the remote Windows directory, so the file lands in its Temp
                // folder, which is where the install command later points msiexec.
                string remotePath = @"\\" + machine + @"\ADMIN$\Temp\" + RemoteMsiName;
                File.Copy(path, remotePath, true);
                return remotePath;
            }
        }
        #endregion

        #region InstallAgentinRemoteMachine
        public static string InstallAgentinRemoteMachine(string machine, string domain, string user, string password, string args)
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Username = domain + @"\" + user;
            options.Password = password;
            ManagementScope scope = new ManagementScope(@"\\" + machine + @"\root\cimv2", options);
            scope.Connect();
            // The remote Windows directory is queried rather than assumed, so the install path
            // matches where ADMIN$ placed the file.
            string windowsDir = null;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT WindowsDirectory FROM Win32_OperatingSystem")))
            {
                foreach (ManagementObject os in searcher.Get())
                {
                    windowsDir = os["WindowsDirectory"].ToString();
                }
            }
            using (ManagementClass process = new ManagementClass(scope, new ManagementPath("Win32_Process"), null))
            {
                ManagementBaseObject inParams = process.GetMethodParameters("Create");
                // /i installs the package and /qn runs it without any user interface; the caller's
                // args are appended unchanged.
                inParams["CommandLine"] = "msiexec /i \"" + windowsDir + @"\Temp\" + RemoteMsiName + "\" /qn " + args;
                ManagementBaseObject outParams = process.InvokeMethod("Create", inParams, null);
                // This is the ReturnValue of Win32_Process.Create, returned as text. 0 means the
                // process was started, which is the value ProgressWindow treats as success.
                return outParams["ReturnValue"].ToString();
            }
        }
        #endregion
    }
}
