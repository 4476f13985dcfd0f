/*
 * Opens an authenticated network session to a remote computer's UNC root (\\name) through the
 * Windows networking API while the object is alive, and ends it on Dispose. The caller can choose
 * an interactive credential prompt, explicit credentials, or credentials qualified by domain or
 * machine name. Connection failures surface as Win32Exception from the constructor, and
 * disconnection failures surface from Dispose.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace GarmeRo
{
    /// <summary>
    /// Intended for a using block, so the connection opened by the constructor is cancelled when
    /// the block exits.
    /// </summary>
    class RemoteComputerLogon : IDisposable
    {
        #region Const

        // Const
        private const int RESOURCETYPE_DISK = 0x1;
        private const int CONNECT_INTERACTIVE = 0x00000008;
        private const int CONNECT_PROMPT = 0x00000010;
        private const int CONNECT_UPDATE_PROFILE = 0x00000001;
        private const int NO_ERROR = 0;

        #endregion

        #region PrivateVar
        // Private Variable.
        private string _remoteComputerName;
        /// <summary>
        /// Always derived from _remoteComputerName by the property setter; it is the name used both
        /// to connect and to disconnect.
        /// </summary>
        private string _remoteUNCName;
        #endregion

        #region PInvoke_Declarations

        // PInvoke Declarations.
        [StructLayout(LayoutKind.Sequential)]
        private class NETRESOURCE
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string lpLocalName = "";
            public string lpRemoteName = "";
            public string lpComment = "";
            public string lpProvider = "";
        }

        [DllImport("Mpr.dll")]
        private static extern int WNetUseConnection
        (
            IntPtr hwndOwner,
            NETRESOURCE lpNetResource,
            string lpPassword,
            string lpUserID,
            int dwFlags,
            string lpAccessName,
            string lpBufferSize,
            string lpResult
        );

        [DllImport("Mpr.dll")]
        private static extern int WNetCancelConnection2
        (
            string lpName,
            int dwFlags,
            bool fForce
        );

        #endregion

        #region Public Properties

        public string RemoteComputerName
        {
            get
            {
                return _remoteComputerName;
            }
            set
            {
                _remoteComputerName = value;
                // Keeps the UNC form in step with the name, e.g. "srv01" becomes \\srv01.
                _remoteUNCName = @"\\" + _remoteComputerName;
            }
        }

        public string UserName { get; set; }
        public string Password { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Shows the system credential dialog, so it needs an interactive desktop session.
        /// </summary>
        public RemoteComputerLogon(string remoteComputerName)
        {
            this.RemoteComputerName = remoteComputerName;
            CreateConnection(this._remoteUNCName, null, null, true);
        }

        public RemoteComputerLogon(
            string remoteComputerName,
            string userName,
            string password)
        {
            this.RemoteComputerName = remoteComputerName;
            this.UserName = userName;
            this.Password = password;
            CreateConnection(this._remoteUNCName, this.UserName, this.Password, false);
        }

        /// <summary>
        /// A null domain qualifies the user with the machine name instead, giving a local account
        /// such as srv01\admin; otherwise it gives DOMAIN\admin.
        /// </summary>
        public RemoteComputerLogon(string remoteComputerName,
                                   string domainName,
                                   string userName,
                                   string password)
        {
            this.RemoteComputerName = remoteComputerName;
            if (domainName == null)
            {
                this.UserName = remoteComputerName + @"\" + userName;
            }
            else
            {
                this.UserName = domainName + @"\" + userName;
            }
            this.Password = password;
            CreateConnection(this._remoteUNCName, UserName, Password, false);
        }
        #endregion

        #region GetErrorMessage
        /// <summary>
        /// Turns a Win32 error code into the system's message text, for example the NativeErrorCode
        /// of an exception thrown here.
        /// </summary>
        public string GetErrorMessage(int errorCode)
        {
            return new System.ComponentModel.Win32Exception(errorCode).Message;
        }
        #endregion

        #region CreateConnection

        private void CreateConnection(
            string remoteUnc,
            string username,
            string password,
            bool promptUser = false)
        {
            // The resource is the bare UNC root of the computer, typed as a disk resource, with no
            // local drive letter.
            var nr = new NETRESOURCE
            {
                dwType = RESOURCETYPE_DISK,
                lpRemoteName = remoteUnc
            };
            int result;
            if (promptUser)
            {
                // CONNECT_INTERACTIVE | CONNECT_PROMPT makes Windows ask the user for credentials
                // and ignore the empty password and user passed here.
                result = WNetUseConnection(IntPtr.Zero, nr, "", "", CONNECT_INTERACTIVE | CONNECT_PROMPT, null, null, null);
            }
            else
            {
                // The API takes the password before the user name. Flags of 0 mean the connection
                // is not saved in the user profile.
                result = WNetUseConnection(IntPtr.Zero, nr, password, username, 0, null, null, null);
            }
            if (result != NO_ERROR)
            {
                // Any non-zero code aborts construction, so no instance exists to dispose when the
                // connection was never made.
                throw new Win32Exception(result);
            }
        }
        #endregion

        #region DisposeCode

        public void Dispose()
        {
            // With fForce false, cancelling fails while files on the connection are still open,
            // and that failure throws from Dispose.
            int result = WNetCancelConnection2(this._remoteUNCName, CONNECT_UPDATE_PROFILE, false);
            if (result != NO_ERROR)
            {
                throw new Win32Exception(result);
            }
        }

        #endregion
    }
}
