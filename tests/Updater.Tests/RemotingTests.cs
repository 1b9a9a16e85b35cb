using System.Diagnostics;
using System.IO;
using System.Threading;
using RemotingShared;
using Xunit;

namespace Updater.Tests
{
    public class RemotingTests
    {
        [Fact]
        public void ClientAnswersFalseWithoutHostAndHostValuesWithIt()
        {
            SharedData shared = new SharedData();
            Assert.False(shared.isInvoked());

            string exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "UptodataServer.exe");
            using (Process host = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" edition=Professional product=DataSuite oemcode=7")
                { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                try
                {
                    host.StandardOutput.ReadLine();
                    Assert.True(shared.isInvoked());
                    Assert.Equal("Professional", shared.GetUptodataEdition());
                    SVERSIONEXT version = shared.GetVersion();
                    Assert.Equal(7, version.OEMCODE);
                    Assert.Equal("DataSuite", version.PRODUCT);
                    shared.Exiting(true);
                    Assert.Equal("Exiting autofirmware=True", host.StandardOutput.ReadLine());
                }
                finally
                {
                    if (!host.HasExited)
                        host.Kill();
                }
            }
        }
    }
}
