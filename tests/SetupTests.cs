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
    }
}
