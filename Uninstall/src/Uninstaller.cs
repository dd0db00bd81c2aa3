/*
 * Entry point of the uninstaller. It checks that it runs as the installed Uninstall.exe, asks for
 * confirmation and waits for the app to close. It then removes shortcuts and registry entries only
 * when they point at the installed exe. Last, it extracts an embedded cleanup helper to the temp
 * folder and starts it with this process id and the root. Any exception ends in an error dialog
 * and exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CalneZa {
    static class Uninstaller {
        /// <summary>
        /// STAThread is needed for the shell link COM object and for the WinForms dialogs.
        /// </summary>
        [STAThread] static void Main() {
            Application.EnableVisualStyles();
            try {
                string root = LocalPaths.Root, exe = LocalPaths.FileInApp(root, "Domashno.exe");
                // A copy of Uninstall.exe run from any other location stops here with an error.
                if (!LocalPaths.Same(Assembly.GetExecutingAssembly().Location,
                    LocalPaths.FileInApp(root, "Uninstall.exe")))
                    throw new InvalidOperationException("Отворете го отстранувањето од Installed apps.");
                if (MessageBox.Show("Да се отстрани Домашно?\n\nБазата со рецепти и резервните копии остануваат зачувани.",
                    "Домашно — отстранување", MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes) return;
                // Cancel exits with nothing changed.
                if (!LocalPaths.WaitUntilClosed(new[] { exe })) return;
                string programs = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.Programs), "CalneZa");
                string[] links = { Path.Combine(programs, "Домашно.lnk"),
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Домашно.lnk") };
                // A shortcut is deleted only when its target resolves to the installed exe. A
                // shortcut of the same name that points elsewhere is kept.
                foreach (string link in links)
                    if (File.Exists(link) && LocalPaths.Same(Shortcuts.ReadTarget(link), exe))
                        File.Delete(link);
                if (Directory.Exists(programs) &&
                    Directory.GetFileSystemEntries(programs).Length == 0)
                    Directory.Delete(programs, false);
                // Passing false means a key that is already gone raises no error.
                Registry.CurrentUser.DeleteSubKeyTree(
                    @"Software\Microsoft\Windows\CurrentVersion\Uninstall\CalneZa", false);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(
                    @"Software\Classes\CalneZa.RecipePackage\shell\open\command")) {
                    string command = key == null ? null : key.GetValue("") as string;
                    // This is a case-insensitive substring test. A command such as
                    // "\"C:\...\App\Domashno.exe\" \"%1\"" matches, and only then is the ProgID
                    // removed.
                    if (command != null && command.IndexOf(exe, StringComparison.OrdinalIgnoreCase) >= 0) {
                        Registry.CurrentUser.DeleteSubKeyTree(
                            @"Software\Classes\CalneZa.RecipePackage", false);
                        // The .doma default value is cleared only while it still names this
                        // ProgID. The key itself is kept.
                        using (RegistryKey ext = Registry.CurrentUser.OpenSubKey(
                            @"Software\Classes\.doma", true))
                            if (ext != null && ext.GetValue("") as string == "CalneZa.RecipePackage")
                                ext.DeleteValue("", false);
                    }
                }
                // A GUID in the name keeps the helper from clashing with an earlier extracted
                // copy.
                string helper = Path.Combine(Path.GetTempPath(),
                    "AST-Domashno-cleanup-" + Guid.NewGuid().ToString("N") + ".exe");
                using (Stream source = Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream("DomashnoCleanup"),
                    output = File.Create(helper))
                    source.CopyTo(output);
                ProcessStartInfo cleanupInfo =
                    new ProcessStartInfo(helper, Process.GetCurrentProcess().Id + " \"" + root + "\"");
                cleanupInfo.UseShellExecute = false;
                cleanupInfo.CreateNoWindow = true;
                Process.Start(cleanupInfo);
                // The helper is started but not waited on, so this message does not depend on its
                // result.
                MessageBox.Show("Програмата е отстранета. Базата и резервните копии се зачувани.",
                    "Домашно", MessageBoxButtons.OK, MessageBoxIcon.Information);
            } catch (Exception e) {
                MessageBox.Show(e.Message, "Домашно", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.ExitCode = 1;
            }
        }
    }
}
