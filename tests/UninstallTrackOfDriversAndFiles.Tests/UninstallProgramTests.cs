using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UninstallTrackOfDriversAndFiles.Tests
{
    // Runs the built program the way a user does: its exe under Mono, from a folder of its own.
    public class UninstallProgramTests
    {
        private static string PrepareFolder(bool withBatch)
        {
            string dir = Path.Combine(Path.GetTempPath(), "uninstall-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UninstallTrackOfDriversAndFiles.exe");
            File.Copy(exe, Path.Combine(dir, Path.GetFileName(exe)));
            if (withBatch)
            {
                string bat = Path.Combine(dir, "uninstall_driver.bat");
                File.WriteAllText(bat, "#!/bin/sh\necho ran > \"$(dirname \"$0\")/marker.txt\"\n");
                Process.Start("chmod", "+x \"" + bat + "\"").WaitForExit();
            }
            return dir;
        }

        private static int Run(string dir)
        {
            var psi = new ProcessStartInfo("mono", "UninstallTrackOfDriversAndFiles.exe")
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000), "the program did not end");
                return p.ExitCode;
            }
        }

        [Fact]
        public void RunsTheBatchBesideTheExe()
        {
            string dir = PrepareFolder(withBatch: true);
            try
            {
                Assert.Equal(0, Run(dir));
                Assert.Equal("ran", File.ReadAllText(Path.Combine(dir, "marker.txt")).Trim());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WithoutTheBatchEndsNormallyAndRunsNothing()
        {
            string dir = PrepareFolder(withBatch: false);
            try
            {
                Assert.Equal(0, Run(dir));
                Assert.Equal(new[] { Path.Combine(dir, "UninstallTrackOfDriversAndFiles.exe") }, Directory.GetFiles(dir));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
