/*
 * Tests for AssemblyLoader and DMAPort, run one at a time because the installation test changes a
 * process-wide environment variable. The AssemblyLoader tests point the installation-set settings
 * at a temp file, check how the installation directory is found, and check that a class the
 * implementation assembly lacks is refused. The DMAPort tests build a small SDF per test with Sdf
 * and drive a port through Initialize, GetBoardIndex, writes, reads and GetMessages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using torneTec.DMAPort.Properties;
using torneTec.SessionManager;
using Xunit;

// The installation tests swap the registered sets for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.DMAPort.Tests
{
    public class AssemblyLoaderTests
    {
        [Fact]
        public void FindsOnlyTheReleaseOrDebugInstallationSet()
        {
            // Saved so that finally restores it even when an assertion fails; restoring null
            // removes the variable again.
            string registered = Environment.GetEnvironmentVariable(InstallationSetServer.SettingsVariable);
            // GetTempFileName creates an empty file, so the settings file exists but registers no
            // set, and the lookup is expected to throw naming the implementation GUID.
            string settings = Path.GetTempFileName();
            try
            {
                Environment.SetEnvironmentVariable(InstallationSetServer.SettingsVariable, settings);
                var e = Assert.Throws<Exception>(() => AssemblyLoader.GetInstallationDirectory());
                Assert.Contains(Resources.GUID_IMPLEMENTATION, e.Message);

                // The debug GUID is registered in lower case, and the expected path still
                // resolves, with Main\bin\ appended to the root.
                File.WriteAllText(settings, Resources.GUID_IMPLEMENTATION_DEBUG.ToLower() + "=/opt/debug");
                Assert.Equal("/opt/debug\\Main\\bin\\", AssemblyLoader.GetInstallationDirectory());
            }
            finally
            {
                Environment.SetEnvironmentVariable(InstallationSetServer.SettingsVariable, registered);
                File.Delete(settings);
            }
        }

        [Fact]
        public void CreatorRefusesAClassTheAssemblyLacks()
        {
            var e = Assert.Throws<SystemException>(() => AssemblyLoader.Creator("NoSuchPort", "IDMAPort",
                                                       Resources.DMAPORT_IMPL, Resources.DMAPORT_IMPL_VER));
            Assert.Contains("does not implement IDMAPort", e.Message);
        }
    }

    public class DMAPortTests
    {
        /// <summary>
        /// Writes four lines to a new temp file: board CPU, board IO, an ip line that is empty when
        /// ip is null, and the hwconfig line.
        /// </summary>
        private static string Sdf(string ip, string hwConfigName)
        {
            string sdf = Path.GetTempFileName();
            File.WriteAllLines(sdf, new[] { "board=CPU", "board=IO", ip == null ? "" : "ip=" + ip, "hwconfig=" + hwConfigName });
            return sdf;
        }

        [Fact]
        public void ReadsBackWhatItWroteThroughTheTargetsMessages()
        {
            var platforms = new List<string> { "RTP" };
            using (var port = new DMAPort())
            {
                port.Initialize(Sdf("127.0.0.2", "NET"), platforms, 1);
                Assert.Equal(new[] { "RTP" }, platforms);

                uint board = port.GetBoardIndex("IO");
                // IO is the second board line in Sdf, so its expected index is 1.
                Assert.Equal(1u, board);
                port.Write32(board, 0x20, 2, 0x12345678);
                // Reads one value at 0x24 after writing two from 0x20, and expects the written
                // value back as one hex message.
                port.Read32(board, 0x24, 1, 0);
                Assert.Equal(new[] { "0x12345678" }, port.GetMessages());
                // A second call is expected to be empty, so each message is handed out once.
                Assert.Empty(port.GetMessages());
            }
        }

        [Theory]
        [InlineData("127.0.0.2", "PHS", "RTP")]
        [InlineData("127.0.0.1", "NET", "RTP")]
        [InlineData("127.0.0.2", "NET", "VEOS")]
        public void OpensNoMessagePortForPhysicalLoopbackOrVeosTargets(string ip, string hwConfigName, string platform)
        {
            using (var port = new DMAPort())
            {
                port.Initialize(Sdf(ip, hwConfigName), new List<string> { platform }, 1);
                port.Read32(0, 0, 1, 0);
                Assert.Empty(port.GetMessages());
            }
        }

        [Fact]
        public void NetworkTargetNeedsAnIpAddress()
        {
            using (var port = new DMAPort())
            {
                Assert.Throws<Exception>(() => port.Initialize(Sdf(null, "NET"), new List<string> { "RTP" }, 1));
            }
        }

        [Fact]
        public void UnknownBoardThrowsTheDevicesErrorCode()
        {
            using (var port = new DMAPort())
            {
                port.Initialize(Sdf(null, "PHS"), new List<string> { "RTP" }, 0);
                // A board name absent from the SDF is expected to throw a DMAPortException with a
                // nonzero error code.
                Assert.NotEqual(0u, Assert.Throws<DMAPortException>(() => port.GetBoardIndex("NONE")).getErrorCode());
            }
        }

        [Fact]
        public void DisposeClosesTheDevice()
        {
            var port = new DMAPort();
            port.Initialize(Sdf(null, "PHS"), new List<string> { "RTP" }, 0);
            // Disposed without using so the port can still be called, and the read afterwards is
            // expected to throw.
            port.Dispose();
            Assert.Throws<DMAPortException>(() => port.Read32(0, 0, 1, 0));
        }
    }
}
