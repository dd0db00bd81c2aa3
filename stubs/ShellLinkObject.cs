// Stand-in for the Windows shell's link object (the ShellLink COM class), which Mono cannot create:
// it keeps what Shortcuts.Make sets, Save writes it to the .lnk file as plain text lines and Load
// reads them back. Members that nobody calls throw NotImplementedException. Both programs compile
// this file instead of ShellLinkObject.cs when not on Windows.
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace CalneZa {
    class ShellLinkObject : IShellLinkW, IPersistFile {
        string target = "", arguments = "", directory = "", icon = "", index = "0", description = "";

        public void GetPath(StringBuilder p, int n, IntPtr data, uint flags) { p.Append(target); }
        public void SetPath(string p) { target = p; }
        public void SetArguments(string s) { arguments = s; }
        public void SetWorkingDirectory(string s) { directory = s; }
        public void SetIconLocation(string p, int i) { icon = p; index = i.ToString(); }
        public void SetDescription(string s) { description = s; }

        public void Save(string file, bool remember) {
            File.WriteAllLines(file, new[] { target, arguments, directory, icon, index, description });
        }
        public void Load(string file, int mode) {
            string[] l = File.ReadAllLines(file);
            target = l[0]; arguments = l[1]; directory = l[2]; icon = l[3]; index = l[4]; description = l[5];
        }

        public void GetIDList(out IntPtr id) { throw new NotImplementedException(); }
        public void SetIDList(IntPtr id) { throw new NotImplementedException(); }
        public void GetDescription(StringBuilder p, int n) { throw new NotImplementedException(); }
        public void GetWorkingDirectory(StringBuilder p, int n) { throw new NotImplementedException(); }
        public void GetArguments(StringBuilder p, int n) { throw new NotImplementedException(); }
        public void GetHotkey(out short key) { throw new NotImplementedException(); }
        public void SetHotkey(short key) { throw new NotImplementedException(); }
        public void GetShowCmd(out int show) { throw new NotImplementedException(); }
        public void SetShowCmd(int show) { throw new NotImplementedException(); }
        public void GetIconLocation(StringBuilder p, int n, out int i) { throw new NotImplementedException(); }
        public void SetRelativePath(string p, uint reserved) { throw new NotImplementedException(); }
        public void Resolve(IntPtr h, uint flags) { throw new NotImplementedException(); }
        public void GetClassID(out Guid id) { throw new NotImplementedException(); }
        public int IsDirty() { throw new NotImplementedException(); }
        public void SaveCompleted(string file) { throw new NotImplementedException(); }
        public void GetCurFile(out string file) { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Mono's Marshal.FinalReleaseComObject throws for a managed object; the stand-in above holds
    /// no COM object, so there is nothing to release.
    /// </summary>
    static class Marshal {
        public static int FinalReleaseComObject(object o) { return 0; }
    }
}
