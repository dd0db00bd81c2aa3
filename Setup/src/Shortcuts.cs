/*
 * Creates and reads Windows shortcut (.lnk) files through the shell's COM link interface. Each
 * method creates a link object, uses it through two interfaces (IShellLinkW for the shortcut's
 * fields and IPersistFile for loading or saving the file), then releases it in a finally block.
 * InstallerEngine.Install calls Make for the Start menu shortcut and, optionally, the desktop
 * shortcut.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace CalneZa
{
    /// <summary>
    /// Vtable order must match the native IShellLinkW exactly; COM dispatches by slot, so
    /// reordering or removing a method calls the wrong one.
    /// </summary>
    [ComImport,
     Guid("000214F9-0000-0000-C000-000000000046"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellLinkW
    {
        /// <summary>
        /// Writes the target into p, using at most n characters; ReadTarget passes flags 0 and no
        /// find-data buffer.
        /// </summary>
        void GetPath(
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p,
            int n, IntPtr data, uint flags);
        void GetIDList(out IntPtr id);
        void SetIDList(IntPtr id);
        void GetDescription(
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p,
            int n);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string s);
        void GetWorkingDirectory(
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p,
            int n);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string s);
        void GetArguments(
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p,
            int n);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string s);
        void GetHotkey(out short key);
        void SetHotkey(short key);
        void GetShowCmd(out int show);
        void SetShowCmd(int show);
        void GetIconLocation(
            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p,
            int n, out int i);
        /// <summary>
        /// Index i selects an icon inside the file at p; Make passes 0, the first icon in the .ico.
        /// </summary>
        void SetIconLocation(
            [MarshalAs(UnmanagedType.LPWStr)] string p, int i);
        void SetRelativePath(
            [MarshalAs(UnmanagedType.LPWStr)] string p, uint reserved);
        void Resolve(IntPtr h, uint flags);
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string p);
    }

    public static class Shortcuts
    {
        /// <summary>
        /// Loads an existing .lnk from disk and returns its stored target path. The file is loaded
        /// first, because GetPath only reports what has been loaded.
        /// </summary>
        public static string ReadTarget(string path)
        {
            object link = new ShellLinkObject();
            try
            {
                ((IPersistFile)link).Load(path, 0);
                // 32768 characters covers the longest extended-length Windows path.
                var value = new StringBuilder(32768);
                ((IShellLinkW)link).GetPath(
                    value, value.Capacity, IntPtr.Zero, 0);
                return value.ToString();
            }
            finally
            {
                // Releases the COM object straight away, so the .lnk file is not held open until
                // the finalizer runs.
                Marshal.FinalReleaseComObject(link);
            }
        }

        public static void Make(string path, string target, string icon)
        {
            // Creates the shortcut's folder, such as the CalneZa Start menu folder, if it is
            // missing; an existing folder is left as it is.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            object link = new ShellLinkObject();
            try
            {
                var s = (IShellLinkW)link;
                s.SetPath(target);
                // Empty arguments start the program plainly, unlike the .doma association, which
                // passes --import.
                s.SetArguments("");
                // The working directory is the target's folder, so relative file access starts in
                // App.
                s.SetWorkingDirectory(Path.GetDirectoryName(target));
                s.SetIconLocation(icon, 0);
                s.SetDescription("Домашно — рецепти и идеи · Evritec Software Team");
                ((IPersistFile)link).Save(path, true);
            }
            finally
            {
                // Runs even if a setter or Save throws, so a failed shortcut does not keep the COM
                // object alive.
                Marshal.FinalReleaseComObject(link);
            }
        }
    }
}
