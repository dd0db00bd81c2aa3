/*
 * Checks InstallerEngine on a real per-user install and on its path rules. The first test installs
 * inside a Sandbox, whose Dispose removes the files and registry keys. It then checks the files,
 * shortcuts and registry values. The rule tests call InstallFiles directly on temp roots.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CalneZa.Tests
{
    public class InstallTests
    {
        [Fact]
        public void InstallWritesTheProgramShortcutsAndRegistry()
        {
            using (var sandbox = new Sandbox())
            {
                InstallerEngine.Install(true);
                var root = LocalPaths.Root;
                // If Root did not follow the sandbox's data folder, the install wrote outside the
                // temp folder that Dispose removes.
                Assert.StartsWith(sandbox.Folder, root);
                // Payload maps a name in the app folder (Key) to the resource that holds its bytes
                // (Value).
                foreach (var item in InstallerEngine.Payload)
                    Assert.Equal(
                        InstallerEngine.Resource(item.Value),
                        File.ReadAllBytes(LocalPaths.FileInApp(root, item.Key)));
                Assert.True(Directory.Exists(Path.Combine(root, "Data")));
                var exe = LocalPaths.FileInApp(root, "Domashno.exe");
                Assert.Equal(exe, Shortcuts.ReadTarget(sandbox.DesktopLink));
                Assert.Equal(exe, Shortcuts.ReadTarget(sandbox.StartLink));
                // InstallLocation is the App subfolder, not the root; UninstallString quotes the
                // path so that spaces keep it one argument.
                using (var key = Registry.CurrentUser.OpenSubKey(InstallerEngine.RegistryPath))
                {
                    Assert.Equal("0.2.0", key.GetValue("DisplayVersion"));
                    Assert.Equal(Path.Combine(root, "App"), key.GetValue("InstallLocation"));
                    Assert.Equal(
                        "\"" + LocalPaths.FileInApp(root, "Uninstall.exe") + "\"",
                        key.GetValue("UninstallString"));
                }
                using (var ext = Registry.CurrentUser.OpenSubKey(@"Software\Classes\.doma"))
                    Assert.Equal("CalneZa.RecipePackage", ext.GetValue(""));
                // The shell puts the opened file's path in %1, so Domashno.exe gets --import and
                // that path.
                using (var cmd = Registry.CurrentUser.OpenSubKey(
                    @"Software\Classes\CalneZa.RecipePackage\shell\open\command"))
                    Assert.Equal("\"" + exe + "\" --import \"%1\"", cmd.GetValue(""));
            }
        }
    }

    /// <summary>
    /// The path rules InstallFiles rests on; only a temp folder with the test prefix is written.
    /// </summary>
    public class InstallRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own root, with the
        /// prefix that InstallFiles accepts.
        /// </summary>
        readonly string root = Path.Combine(
            Path.GetTempPath(), "PELNELIN-Domashno-test-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        [Fact]
        public void InstallFilesRefusesAnotherRootAndWritesNothing()
        {
            var other = Path.Combine(Path.GetTempPath(), "Domashno-test-" + Guid.NewGuid().ToString("N"));
            // Same temp parent but without the prefix: refused before the folder is created.
            Assert.Throws<InvalidDataException>(() => InstallerEngine.InstallFiles(other));
            Assert.False(Directory.Exists(other));
        }

        [Fact]
        public void FileInAppRefusesANameOutsideAppFiles()
        {
            Assert.Throws<InvalidDataException>(() => LocalPaths.FileInApp(root, "../Domashno.exe"));
        }

        [Fact]
        public void InstallFilesAgainReplacesTheFiles()
        {
            InstallerEngine.InstallFiles(root);
            var exe = LocalPaths.FileInApp(root, "Domashno.exe");
            // The second run must replace an existing, changed file with the bytes of the
            // DomashnoPortable resource.
            File.WriteAllText(exe, "old");
            InstallerEngine.InstallFiles(root);
            Assert.Equal(InstallerEngine.Resource("DomashnoPortable"), File.ReadAllBytes(exe));
        }
    }
}
