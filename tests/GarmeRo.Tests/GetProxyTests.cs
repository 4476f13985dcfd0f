/*
 * Tests RemoteInstall.GetProxy against real registry values under a dedicated test key. The
 * constructor fills the key before each test and Dispose deletes it afterwards. The cases check
 * three things: a Base64 proxy password is moved into an encrypted value and read back on later
 * calls; nothing is read when the proxy is not enabled; and a password that is not valid Base64
 * leaves proxyPassword null.
 */
using System;
using GarmeRo.Utils;
using Microsoft.Win32;
using Xunit;

namespace GarmeRo.Tests
{
    // RemoteInstall.GetProxy on real registry values (Mono keeps HKLM in files).
    public class GetProxyTests : IDisposable
    {
        private const string TestKey = @"SOFTWARE\Evsavo\GarmeRoTests";

        public GetProxyTests()
        {
            // xUnit creates a fresh instance for each test. Pointing RemoteInstall at the test key
            // and clearing its static proxy fields here stops one test's results from leaking into
            // the next.
            RemoteInstall.regKey = TestKey;
            RemoteInstall.agentStartTime = "1765756800000";
            RemoteInstall.proxyServer = null;
            RemoteInstall.proxyPassword = null;
            RegistryUtil.WriteReg(TestKey, "ProxyEnabled", "yes");
            RegistryUtil.WriteReg(TestKey, "ProxyServerName", "127.0.0.1:3128");
            RegistryUtil.WriteReg(TestKey, "ProxyUserName", "proxyuser");
        }

        public void Dispose()
        {
            // The false argument means a missing key does not throw during cleanup.
            Registry.LocalMachine.DeleteSubKeyTree(TestKey, false);
        }

        [Fact]
        public void Base64PasswordMovesToEncryptedValueAndIsReadBack()
        {
            RegistryUtil.WriteReg(TestKey, "ProxyPassword", Util.Base64Encode("s3cret"));

            RemoteInstall.GetProxy();

            Assert.Equal("s3cret", RemoteInstall.proxyPassword);
            // After the first call, the plain value holds a fixed marker string instead of the
            // Base64 text. The encrypted value must exist and must not contain the password.
            Assert.Equal("EMPTYNA", RegistryUtil.ReadReg(TestKey, "ProxyPassword"));
            string stored = RegistryUtil.ReadReg(TestKey, "ProxyPwdE#");
            Assert.False(string.IsNullOrEmpty(stored));
            Assert.DoesNotContain("s3cret", stored);

            RemoteInstall.proxyPassword = null;
            // Clearing the field and calling again shows that the password now comes from the
            // encrypted value alone.
            RemoteInstall.GetProxy();

            Assert.Equal("s3cret", RemoteInstall.proxyPassword);
            Assert.Equal("127.0.0.1:3128", RemoteInstall.proxyServer);
            Assert.Equal("proxyuser", RemoteInstall.proxyUserName);
        }

        [Fact]
        public void ProxyNotEnabledReadsNothing()
        {
            RegistryUtil.WriteReg(TestKey, "ProxyEnabled", "no");
            RegistryUtil.WriteReg(TestKey, "ProxyPassword", Util.Base64Encode("s3cret"));

            RemoteInstall.GetProxy();

            Assert.Null(RemoteInstall.proxyServer);
            Assert.Null(RemoteInstall.proxyPassword);
            Assert.Null(RegistryUtil.ReadReg(TestKey, "ProxyPwdE#"));
        }

        [Fact]
        public void PasswordThatIsNotBase64LeavesProxyPasswordNull()
        {
            RegistryUtil.WriteReg(TestKey, "ProxyPassword", "not base64!");

            RemoteInstall.GetProxy();

            Assert.Null(RemoteInstall.proxyPassword);
            Assert.Null(RegistryUtil.ReadReg(TestKey, "ProxyPwdE#"));
        }
    }
}
