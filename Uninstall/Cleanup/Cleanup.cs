using System;
using System.Diagnostics;
using System.Threading;

namespace CalneZa {
    /// <summary>
    /// The helper DomashnoCleanup: Uninstall.exe starts it from temp with its own process id and the
    /// root, because a running exe cannot delete itself or its folder. Data is kept.
    /// </summary>
    static class Cleanup {
        static void Main(string[] args) {
            int id = int.Parse(args[0]);
            // Polls rather than WaitForExit, which does not wait for a process that is not a child
            // under Mono; an id that no longer runs has ended.
            for (;;) {
                try {
                    using (Process p = Process.GetProcessById(id))
                        if (p.HasExited) break;
                } catch (ArgumentException) { break; }
                Thread.Sleep(200);
            }
            LocalPaths.RemoveAppFiles(args[1]);
        }
    }
}
