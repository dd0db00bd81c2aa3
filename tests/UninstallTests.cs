/*
 * Runs Uninstall.exe as its own process and answers its dialogs through Desktop. The installed
 * copy must remove the App folder, the Start-menu folder, the registry entry and the class key. It
 * must keep Data, a foreign shortcut and the .doma key itself. A copy outside an install must
 * refuse with exit 1.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace CalneZa.Tests
{
    public class UninstallTests
    {
        [Fact]
        public void InstalledUninstallRemovesTheInstallAndKeepsData()
        {
            using (var sandbox = new Sandbox())
            {
                InstallerEngine.Install(true);
                var root = LocalPaths.Root;
                var recipes = Path.Combine(root, "Data", "recepti.db");
                File.WriteAllText(recipes, "рецепт");
                // A desktop shortcut that points elsewhere is not this install's and stays.
                var elsewhere = Path.Combine(sandbox.Folder, "Other.exe");
                Shortcuts.Make(sandbox.DesktopLink, elsewhere, elsewhere);
                using (var uninstall = Desktop.Start(LocalPaths.FileInApp(root, "Uninstall.exe")))
                {
                    Desktop.Answer("Домашно — отстранување");
                    Desktop.Answer("Домашно");
                    Assert.True(uninstall.WaitForExit(60000));
                    Assert.Equal(0, uninstall.ExitCode);
                }
                // App is removed by the cleanup helper after Uninstall.exe exits, so this polls up
                // to 150 × 200 ms, 30 s, for it to vanish.
                var app = Path.Combine(root, "App");
                for (var i = 0; i < 150 && Directory.Exists(app); i++)
                    Thread.Sleep(200);
                Assert.False(Directory.Exists(app));
                Assert.Equal("рецепт", File.ReadAllText(recipes));
                Assert.False(Directory.Exists(Path.GetDirectoryName(sandbox.StartLink)));
                Assert.Equal(elsewhere, Shortcuts.ReadTarget(sandbox.DesktopLink));
                Assert.Null(Registry.CurrentUser.OpenSubKey(InstallerEngine.RegistryPath));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\CalneZa.RecipePackage"));
                // The .doma key itself stays; only its default value, the link to the class, is
                // removed.
                using (var ext = Registry.CurrentUser.OpenSubKey(@"Software\Classes\.doma"))
                    Assert.Null(ext.GetValue(""));
            }
        }

        [Fact]
        public void UninstallOutsideAppRefuses()
        {
            // The copy built beside the tests is not inside an App folder, so it shows one message
            // and exits 1.
            var copy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstall.exe");
            using (var uninstall = Desktop.Start(copy))
            {
                Desktop.Answer("Домашно");
                Assert.True(uninstall.WaitForExit(60000));
                Assert.Equal(1, uninstall.ExitCode);
            }
        }
    }
}
