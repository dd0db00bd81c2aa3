using System.Runtime.InteropServices;

namespace CalneZa
{
    /// <summary>
    /// The Windows shell's ShellLink COM class; both programs compile this file on Windows only,
    /// and stubs/ShellLinkObject.cs everywhere else.
    /// </summary>
    [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
    class ShellLinkObject { }
}
