using System;
using System.IO;
using Microsoft.Win32;

namespace CalneZa.Tests
{
    /// <summary>
    /// Points LocalApplicationData, the desktop and the working directory (where Mono makes the
    /// Start-menu folder) at a new temp folder; Dispose puts them back and removes the folder and
    /// the registry keys an install writes.
    /// </summary>
    sealed class Sandbox : IDisposable
    {
        public readonly string Folder =
            Path.Combine(Path.GetTempPath(), "CalneZa-" + Guid.NewGuid().ToString("N"));
        readonly string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
        readonly string directory = Environment.CurrentDirectory;

        public Sandbox()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(Folder, "desktop"));
            Environment.CurrentDirectory = Folder;
        }

        public string DesktopLink => Path.Combine(Folder, "desktop", "Домашно.lnk");
        public string StartLink => Path.Combine(Folder, "CalneZa", "Домашно.lnk");

        public void Dispose()
        {
            Environment.CurrentDirectory = directory;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            Registry.CurrentUser.DeleteSubKeyTree(InstallerEngine.RegistryPath, false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\CalneZa.RecipePackage", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.doma", false);
            Directory.Delete(Folder, true);
        }
    }
}
