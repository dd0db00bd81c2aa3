/*
 * Reads and creates Windows shortcut (.lnk) files through the shell link COM object. Each method
 * makes a fresh object and uses IShellLinkW to get or set its fields. It uses IPersistFile to load
 * or save the file, and it releases the object in finally whether or not the call succeeded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace CalneZa {
    /// <summary>
    /// For an IUnknown-based COM interface the methods map to vtable slots by order. Unused methods
    /// must stay, and reordering them would make calls land on the wrong native function.
    /// </summary>
    [ComImport, Guid("000214F9-0000-0000-C000-000000000046"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IShellLinkW {
        void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p, int n,
            IntPtr data, uint flags);
        void GetIDList(out IntPtr id);
        void SetIDList(IntPtr id);
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p, int n);
        void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string s);
        void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p, int n);
        void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string s);
        void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p, int n);
        void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string s);
        void GetHotkey(out short key);
        void SetHotkey(short key);
        void GetShowCmd(out int show);
        void SetShowCmd(int show);
        void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder p, int n,
            out int i);
        void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string p, int i);
        void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string p, uint reserved);
        void Resolve(IntPtr h, uint flags);
        void SetPath([MarshalAs(UnmanagedType.LPWStr)] string p);
    }
    public static class Shortcuts {
        public static string ReadTarget(string path) {
            object l = new ShellLinkObject();
            try {
                ((IPersistFile)l).Load(path, 0);
                // 32768 characters leaves room for extended-length paths. The capacity is passed
                // as the buffer size.
                StringBuilder sb = new StringBuilder(32768);
                ((IShellLinkW)l).GetPath(sb, sb.Capacity, IntPtr.Zero, 0);
                return sb.ToString();
            }
            finally { Marshal.FinalReleaseComObject(l); }
        }
        public static void Make(string path, string target, string icon) {
            // Creates the parent folder first so that Save has a place to write the file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            object l = new ShellLinkObject();
            try {
                IShellLinkW s = (IShellLinkW)l;
                s.SetPath(target);
                s.SetArguments("");
                // The shortcut starts the program in the folder that holds the target.
                s.SetWorkingDirectory(Path.GetDirectoryName(target));
                // Icon index 0 takes the first icon in the given file.
                s.SetIconLocation(icon, 0);
                s.SetDescription("Домашно — рецепти и идеи · Evritec Software Team");
                ((IPersistFile)l).Save(path, true);
            }
            finally { Marshal.FinalReleaseComObject(l); }
        }
    }
}
