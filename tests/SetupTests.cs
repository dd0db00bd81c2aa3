using System.Diagnostics;
using CalneZa;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalneZa.Tests
{
    public class SetupTests
    {
        [Fact]
        public void VerifyPassesOnTheBuiltInstaller()
        {
            var info = new ProcessStartInfo(typeof(InstallerEngine).Assembly.Location, "/verify")
                { UseShellExecute = false };
            using (var setup = Process.Start(info))
            {
                Assert.True(setup.WaitForExit(60000));
                Assert.Equal(0, setup.ExitCode);
            }
        }
    }
}
