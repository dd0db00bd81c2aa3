/*
 * Installs the program for the current user from files embedded in the setup executable. Install
 * waits until no listed copy is running. InstallFiles then checks the root, runs Verify against an
 * embedded hash manifest and writes each Payload resource into App through LocalPaths. Shortcuts
 * and per-user registry entries come last. Every Payload key must also appear in
 * LocalPaths.AppFiles, since FileInApp rejects any other name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CalneZa
{
    public static class InstallerEngine
    {
        public const string Version = "0.2.0";
        public const string RegistryPath =
            @"Software\Microsoft\Windows\CurrentVersion\Uninstall\CalneZa";
        /// <summary>
        /// Maps each file name written under App to the resource it is read from. Verify checks the
        /// values, and InstallFiles writes the pairs.
        /// </summary>
        public static readonly Dictionary<string, string> Payload =
            new Dictionary<string, string>
        {
            { "Domashno.exe", "DomashnoPortable" },
            { "Domashno.ico", "DomashnoIcon" },
            { "Upatstvo.txt", "DomashnoGuide" },
            { "Uninstall.exe", "DomashnoUninstall" }
        };

        public static byte[] Resource(string name)
        {
            // Reads the whole resource into memory. A name absent from the assembly gives a null
            // stream, so it throws InvalidDataException rather than returning an empty array.
            using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (s == null)
                    throw new InvalidDataException("Недостига датотека во инсталаторот.");
                using (var m = new MemoryStream())
                {
                    s.CopyTo(m);
                    return m.ToArray();
                }
            }
        }

        public static string Hash(byte[] value)
        {
            // Returns 64 lowercase hex characters, the 32 digest bytes with dashes removed, so
            // manifest hashes must be written in lowercase.
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(value))
                    .Replace("-", "").ToLowerInvariant();
        }

        public static void Verify()
        {
            var hashes = new Dictionary<string, string>();
            var manifest = System.Text.Encoding.UTF8.GetString(Resource("DomashnoHashes"));
            // Each nonempty line must be name=hash. A line with no '=' or with two of them throws,
            // and a repeated name throws from Dictionary.Add.
            foreach (var line in manifest.Split(new[] { '\r', '\n' },
                StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split('=');
                if (parts.Length != 2)
                    throw new InvalidDataException("Невалиден манифест.");
                hashes.Add(parts[0], parts[1]);
            }
            // Every Payload resource needs a manifest line with an equal hash, compared
            // case-sensitively. Manifest names not in Payload are ignored.
            foreach (var item in Payload.Values)
                if (!hashes.ContainsKey(item) || Hash(Resource(item)) != hashes[item])
                    throw new InvalidDataException(
                        "Инсталаторот е оштетен. Преземете го повторно.");
        }

        public static void InstallFiles(string root)
        {
            // Both checks run before any write, so a bad root or a failed hash leaves the folder
            // untouched.
            LocalPaths.CheckRoot(root);
            Verify();
            Directory.CreateDirectory(Path.Combine(root, "Data"));
            foreach (var item in Payload)
                LocalPaths.Atomic(
                    LocalPaths.FileInApp(root, item.Key),
                    Resource(item.Value));
        }

        public static void Install(bool desktop)
        {
            var root = LocalPaths.Root;
            var exe = LocalPaths.FileInApp(root, "Domashno.exe");
            // A second executable under the per-user Programs folder is also checked, so a running
            // copy from there blocks the install too.
            var old = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Programs", "Doma", "Doma.exe");
            // WaitUntilClosed returns false only when the user cancels its retry prompt.
            if (!LocalPaths.WaitUntilClosed(new[] { exe, old }))
                throw new OperationCanceledException("Инсталацијата е откажана.");
            InstallFiles(root);
            var start = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Programs),
                "CalneZa");
            Shortcuts.Make(
                Path.Combine(start, "Домашно.lnk"),
                exe,
                LocalPaths.FileInApp(root, "Domashno.ico"));
            if (desktop)
                Shortcuts.Make(
                    Path.Combine(
                        Environment.GetFolderPath(
                            Environment.SpecialFolder.DesktopDirectory),
                        "Домашно.lnk"),
                    exe,
                    LocalPaths.FileInApp(root, "Domashno.ico"));
            // CreateSubKey opens the key when it already exists, so a reinstall overwrites these
            // uninstall values.
            using (var key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                key.SetValue("DisplayName", "Домашно — рецепти и идеи");
                key.SetValue("DisplayVersion", Version);
                key.SetValue("Publisher", "Evritec Software Team");
                key.SetValue("InstallLocation", Path.Combine(root, "App"));
                key.SetValue("DisplayIcon", LocalPaths.FileInApp(root, "Domashno.ico"));
                key.SetValue("UninstallString", "\"" + LocalPaths.FileInApp(root, "Uninstall.exe") + "\"");
                key.SetValue("URLInfoAbout", "https://www.evritec.example");
                key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            }
            // Links the extension to a ProgID whose open command passes the chosen file after
            // --import. The executable path and %1 are both quoted for paths with spaces.
            using (var ext = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.doma"))
                ext.SetValue("", "CalneZa.RecipePackage");
            using (var cmd = Registry.CurrentUser.CreateSubKey(
                @"Software\Classes\CalneZa.RecipePackage\shell\open\command"))
                cmd.SetValue(
                    "", "\"" + exe + "\" --import \"%1\"");
        }
    }
}
