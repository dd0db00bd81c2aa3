/*
 * Confines the setup's file operations to one fixed per-user folder and its App subfolder.
 * CheckRoot accepts only that folder or a test-prefixed folder under the temp path. FileInApp
 * builds App paths from a fixed list of names, Atomic writes through a temporary sibling, and
 * RemoveAppFiles deletes only listed names. WaitUntilClosed blocks on a retry prompt while any
 * given executable is running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace CalneZa
{
    public static class LocalPaths
    {
        /// <summary>
        /// Whitelist checked by FileInApp. It must hold every key of InstallerEngine.Payload, or
        /// installing that entry throws.
        /// </summary>
        public static readonly string[] AppFiles = new[]
        {
            "Domashno.exe", "Domashno.ico", "Upatstvo.txt", "Uninstall.exe"
        };

        public static string Root
        {
            get
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Evritec", "Domashno");
            }
        }

        /// <summary>
        /// Compares full paths ignoring case and a trailing separator, so "C:\A\" and "c:\a" count
        /// as the same folder.
        /// </summary>
        public static bool Same(string a, string b)
        {
            var x = Path.GetFullPath(a).TrimEnd(Path.DirectorySeparatorChar);
            var y = Path.GetFullPath(b).TrimEnd(Path.DirectorySeparatorChar);
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public static void CheckRoot(string root)
        {
            var full = Path.GetFullPath(root);
            // GetTempPath ends in a separator, which is trimmed so the prefix has exactly one. The
            // prefix itself has no trailing separator, so any temp folder whose name starts with
            // it passes.
            var temp = Path.GetFullPath(Path.GetTempPath()).TrimEnd(Path.DirectorySeparatorChar)
                + Path.DirectorySeparatorChar + "PELNELIN-Domashno-test-";
            if (!Same(full, Root)
                && !full.StartsWith(temp, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Невалидна папка за инсталација.");
        }

        public static string FileInApp(string root, string file)
        {
            CheckRoot(root);
            // Names outside AppFiles throw before any path is built, which also rejects names such
            // as ..\x.
            if (Array.IndexOf(AppFiles, file) < 0)
                throw new InvalidDataException("Непозната програмска датотека.");
            var app = Path.Combine(Path.GetFullPath(root), "App");
            var full = Path.GetFullPath(Path.Combine(app, file));
            // Rejects a resolved path that leaves App; the trailing separator stops a sibling such
            // as "App2" from passing the prefix test.
            if (!full.StartsWith(app + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Невалидна патека.");
            return full;
        }

        public static void Atomic(string file, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The temporary name sits in the same folder, so Replace or Move stays on one volume.
            // The random suffix gives each call its own file.
            var next = file + ".new-" + Guid.NewGuid().ToString("N");
            try
            {
                File.WriteAllBytes(next, bytes);
                // Replace swaps the new content in over an existing file, keeping no backup. A
                // first install has nothing to replace, so the file is moved into place instead.
                if (File.Exists(file)) File.Replace(next, file, null);
                else File.Move(next, file);
            }
            finally
            {
                // Deletes the temp file only when the write, Replace or Move threw and left it behind.
                if (File.Exists(next)) File.Delete(next);
            }
        }

        public static void RemoveAppFiles(string root)
        {
            CheckRoot(root);
            foreach (var file in AppFiles)
            {
                var full = FileInApp(root, file);
                if (File.Exists(full)) File.Delete(full);
            }
            // App is removed only when empty and never recursively, so unlisted files stay and so
            // does Data, which lies outside App.
            var app = Path.Combine(root, "App");
            if (Directory.Exists(app) && Directory.GetFileSystemEntries(app).Length == 0)
                Directory.Delete(app, false);
        }

        public static bool WaitUntilClosed(string[] executables)
        {
            do
            {
                var used = false;
                foreach (var process in Process.GetProcesses())
                {
                    try
                    {
                        // MainModule can throw for processes this user cannot inspect or that have
                        // exited. Those are skipped, and every process object is disposed.
                        if (Array.Exists(
                            executables,
                            file => Same(process.MainModule.FileName, file)))
                            used = true;
                    }
                    catch { }
                    finally { process.Dispose(); }
                }
                // A pass with no match returns true. Otherwise Retry rescans and Cancel returns
                // false.
                if (!used) return true;
            } while (MessageBox.Show(
                "Затворете ја отворената програма Домашно, па притиснете Retry. Незачуваниот рецепт прво зачувајте го.",
                "Домашно", MessageBoxButtons.RetryCancel,
                MessageBoxIcon.Information) == DialogResult.Retry);
            return false;
        }
    }
}
