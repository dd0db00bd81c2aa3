/*
 * Runs the built installer as a separate process with /verify. It must exit 0 when unchanged, and
 * 1 after its error dialog is answered when one bit of the embedded guide is flipped. Parallel
 * runs are off because the tests share the registry, environment, working directory and desktop.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalneZa.Tests
{
    public class SetupTests
    {
        [Fact]
        public void VerifyPassesOnTheBuiltInstaller()
        {
            using (var setup = Desktop.Start(typeof(InstallerEngine).Assembly.Location, "/verify"))
            {
                Assert.True(setup.WaitForExit(60000));
                Assert.Equal(0, setup.ExitCode);
            }
        }

        [Fact]
        public void VerifyFailsOnADamagedPayload()
        {
            var bytes = File.ReadAllBytes(typeof(InstallerEngine).Assembly.Location);
            // Latin-1 maps each byte to one char, so the string index of the guide's first
            // occurrence is its byte offset.
            var latin = Encoding.GetEncoding(28591);
            var guide = latin.GetString(InstallerEngine.Resource("DomashnoGuide"));
            bytes[latin.GetString(bytes).IndexOf(guide, StringComparison.Ordinal)] ^= 1;
            var copy = Path.Combine(Path.GetTempPath(), "Setup-" + Guid.NewGuid().ToString("N") + ".exe");
            File.WriteAllBytes(copy, bytes);
            try
            {
                using (var setup = Desktop.Start(copy, "/verify"))
                {
                    Desktop.Answer("Домашно — инсталација");
                    Assert.True(setup.WaitForExit(60000));
                    Assert.Equal(1, setup.ExitCode);
                }
            }
            finally
            {
                File.Delete(copy);
            }
        }
    }
}
