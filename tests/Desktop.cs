using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace CalneZa.Tests
{
    /// <summary>
    /// Starts the programs and answers their dialogs under Xvfb with xdotool.
    /// </summary>
    static class Desktop
    {
        public static Process Start(string file, string arguments = "", bool output = false)
        {
            return Process.Start(new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = output,
                StandardOutputEncoding = output ? Encoding.UTF8 : null
            });
        }

        static string Xdotool(string arguments)
        {
            using (var xdotool = Start("xdotool", arguments, true))
                return xdotool.StandardOutput.ReadToEnd().TrimEnd('\n');
        }

        /// <summary>
        /// Presses Return, the default button, in the first window titled title; "xdotool search
        /// --name" cannot match a Cyrillic title, so each window's name is compared.
        /// </summary>
        public static void Answer(string title)
        {
            for (var i = 0; i < 120; i++)
            {
                foreach (var id in Xdotool("search --onlyvisible --name .").Split('\n'))
                    if (id.Length > 0 && Xdotool("getwindowname " + id) == title)
                    {
                        Xdotool("key --window " + id + " Return");
                        return;
                    }
                Thread.Sleep(500);
            }
            throw new TimeoutException("No window " + title);
        }
    }
}
