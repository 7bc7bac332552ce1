/*
 * Job 21's update check: OTAManager against the update-server stand-in on a free loopback port,
 * with the program's server-address settings pointed at it.
 */
using garvafen.Model;
using garvafen.Properties;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UpdateServer;
using Xunit;

namespace garvafen.Tests
{
    public class OTAManagerTests : IDisposable
    {
        private readonly string[] saved = { Settings.Default.otaserverurl, Settings.Default.otatestserverurl, Settings.Default.otalocalserverurl };
        private readonly int port = FreePort();

        public OTAManagerTests()
        {
            string url = "http://127.0.0.1:" + port + "/";
            Settings.Default.otaserverurl = url;
            Settings.Default.otatestserverurl = url;
            Settings.Default.otalocalserverurl = url;
        }

        public void Dispose()
        {
            Settings.Default.otaserverurl = saved[0];
            Settings.Default.otatestserverurl = saved[1];
            Settings.Default.otalocalserverurl = saved[2];
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int free = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return free;
        }

        [Fact]
        public void NewerVersionOnServerIsOffered()
        {
            using (OtaServer server = new OtaServer(port, Path.Combine(Path.GetDirectoryName(typeof(OtaServer).Assembly.Location), "ota")))
            {
                Assert.True(OTAManager.IsOTAAvailable());
                Assert.Equal(OTAManager.OtaResult.eOK, OTAManager.OTAResult);
                Assert.Equal("9.9.0.0", OTAManager.OTAVer);
                Assert.Equal(server.Address + "wiviaRplus_9.9.0.0.msi.zip", OTAManager.OTADownloadURL);
                Assert.Equal("c3RhbmQtaW4gc2lnbmF0dXJl", OTAManager.OTASign);
                Assert.Equal("wiviaRplus_9.9.0.0.msi.zip", OTAManager.OTADownloadFileName);
            }
        }

        [Fact]
        public void SameVersionOnServerIsUpToDate()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string current = typeof(OTAManager).Assembly.GetName().Version.ToString();
                File.WriteAllText(Path.Combine(folder, "version.json"),
                    "{\"version\": \"" + current + "\", \"sign\": \"c3RhbmQtaW4=\", \"file\": \"same.msi.zip\"}");
                using (new OtaServer(port, folder))
                {
                    Assert.False(OTAManager.IsOTAAvailable());
                    Assert.Equal(OTAManager.OtaResult.eUptodate, OTAManager.OTAResult);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NoServerIsNetworkError()
        {
            Assert.False(OTAManager.IsOTAAvailable());
            Assert.Equal(OTAManager.OtaResult.eNetworkError, OTAManager.OTAResult);
        }
    }
}
