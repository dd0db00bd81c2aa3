/*
 * Finds and guards the per-user install folder and supplies the file helpers the uninstaller uses.
 * Each path into the App subfolder goes through CheckRoot and then FileInApp: CheckRoot accepts
 * only the fixed root or a temp folder that starts with a test prefix, and FileInApp also requires
 * the file name to be in AppFiles. Same is the one path comparison used by these checks and by
 * process detection. WaitUntilClosed blocks in a Retry/Cancel loop until no listed executable is
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace CalneZa {
    public static class LocalPaths {
        /// <summary>
        /// Allow-list for FileInApp. Array.IndexOf compares strings exactly and with case, so
        /// "domashno.exe" is rejected.
        /// </summary>
        public static readonly string[] AppFiles = {
            "Domashno.exe", "Domashno.ico", "Upatstvo.txt", "Uninstall.exe"
        };
        /// <summary>
        /// Computed again on each read, for example C:\Users\x\AppData\Local\Evritec\Domashno.
        /// </summary>
        public static string Root {
            get { return Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), "Evritec", "Domashno"); }
        }
        /// <summary>
        /// Compares two paths after normalising them; a trailing separator and letter case are
        /// ignored, so "C:\A\" equals "c:\a".
        /// </summary>
        public static bool Same(string a, string b) {
            // GetFullPath resolves relative input against the current directory. Only trailing
            // separators are trimmed, not other characters.
            string x = Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar);
            return string.Equals(x, Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }
        public static void CheckRoot(string root) {
            string full = Path.GetFullPath(root);
            // With temp C:\T\ the prefix is "C:\T\AST-Domashno-test-", so C:\T\AST-Domashno-test-7
            // passes but C:\T itself does not.
            string test = Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar) +
                Path.DirectorySeparatorChar + "AST-Domashno-test-";
            if (!Same(full, Root) &&
                !full.StartsWith(test, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Невалидна папка за инсталација.");
        }
        public static string FileInApp(string root, string file) {
            CheckRoot(root);
            // A name outside AppFiles throws before any path is built.
            if (Array.IndexOf(AppFiles, file) < 0)
                throw new InvalidDataException("Непозната програмска датотека.");
            string app = Path.Combine(Path.GetFullPath(root), "App");
            string full = Path.GetFullPath(Path.Combine(app, file));
            // This checks the resolved path a second time. The trailing separator in the prefix
            // stops a folder such as "App2" from passing as "App".
            if (!full.StartsWith(app + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Невалидна патека.");
            return full;
        }
        public static void Atomic(string file, byte[] bytes) {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The GUID suffix keeps parallel writes from colliding. Writing next to the target
            // keeps Replace and Move in the same folder.
            string tmp = file + ".new-" + Guid.NewGuid().ToString("N");
            try {
                File.WriteAllBytes(tmp, bytes);
                // A null backup name means no backup of the old file is kept.
                if (File.Exists(file)) File.Replace(tmp, file, null); else File.Move(tmp, file);
            } finally { if (File.Exists(tmp)) File.Delete(tmp); }
        }
        public static void RemoveAppFiles(string root) {
            CheckRoot(root);
            foreach (string f in AppFiles) {
                string p = FileInApp(root, f);
                if (File.Exists(p)) File.Delete(p);
            }
            // The App folder is deleted only when empty and never recursively, so other files in
            // it stay.
            string app = Path.Combine(root, "App");
            if (Directory.Exists(app) && Directory.GetFileSystemEntries(app).Length == 0)
                Directory.Delete(app, false);
        }
        /// <summary>
        /// Returns true once none of the executables runs, and false when the dialog is answered
        /// with anything other than Retry.
        /// </summary>
        public static bool WaitUntilClosed(string[] executables) {
            for (;;) {
                bool open = false;
                foreach (Process p in Process.GetProcesses()) {
                    // Each Process from GetProcesses is disposed after it is checked.
                    using (p) {
                        try {
                            // MainModule throws for processes that cannot be inspected. Those are
                            // skipped and count as not open.
                            if (Array.Exists(executables, f => Same(p.MainModule.FileName, f)))
                                open = true;
                        } catch {}
                    }
                }
                if (!open) return true;
                if (MessageBox.Show("Затворете ја отворената програма Домашно, па притиснете Retry. Незачуваниот рецепт прво зачувајте го.",
                    "Домашно", MessageBoxButtons.RetryCancel,
                    MessageBoxIcon.Information) != DialogResult.Retry) return false;
            }
        }
    }
}
