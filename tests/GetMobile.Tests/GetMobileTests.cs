using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GetMobile.Tests
{
    /// <summary>Runs getmobile.exe as the program is run (mono), with a folder as the phone.</summary>
    public class GetMobileTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "getmobile-" + Guid.NewGuid().ToString("N"));

        private string Phone => Path.Combine(dir, "phone");
        private string Import => Path.Combine(dir, "public", "melvetia", "DataSuite", "tempimport");

        public void Dispose() => Directory.Delete(dir, true);

        private int Run(bool device)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "getmobile.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.EnvironmentVariables["public"] = psi.EnvironmentVariables["allusersprofile"] = Path.Combine(dir, "public");
            psi.EnvironmentVariables["MEDIADEVICE_FOLDER"] = device ? Phone : "";
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (sbyte)p.ExitCode;
            }
        }

        [Fact]
        public void CopiesSamplesToImportFolderAndRenamesThemOnThePhone()
        {
            string samples = Path.Combine(Phone, "Internal storage", "Download", "melvetia_samples");
            Directory.CreateDirectory(Path.Combine(samples, "sub"));
            Directory.CreateDirectory(Path.Combine(Phone, "Internal storage", "DCIM"));
            File.WriteAllText(Path.Combine(samples, "a.ds3"), "A");
            File.WriteAllText(Path.Combine(samples, "sub", "b.ds3"), "B");
            File.WriteAllText(Path.Combine(samples, "readme.txt"), "-");

            Assert.Equal(2, Run(true));
            Assert.Equal("A", File.ReadAllText(Path.Combine(Import, "a.ds3")));
            Assert.Equal("B", File.ReadAllText(Path.Combine(Import, "b.ds3")));
            Assert.True(File.Exists(Path.Combine(samples, "a.bak")));
            Assert.True(File.Exists(Path.Combine(samples, "sub", "b.bak")));
            Assert.Empty(Directory.GetFiles(samples, "*.ds3", SearchOption.AllDirectories));

            Assert.Equal(0, Run(true));
        }

        [Fact]
        public void ReturnsMinusOneWithoutDownloadFolderAndMinusTwoWithoutDevice()
        {
            Directory.CreateDirectory(Path.Combine(Phone, "Internal storage", "DCIM"));
            Assert.Equal(-1, Run(true));
            Assert.Equal(-2, Run(false));
        }
    }
}
