/*
 * Starts the setup, either as a windowed installer or, with the single argument /verify, as a
 * check of the embedded files without a window. SetupForm builds a fixed-layout dialog with
 * options for a desktop shortcut and for launching afterwards. Its button calls
 * InstallerEngine.Install on the UI thread and reports the outcome. Errors on either path end in
 * an error message box, and Main sets exit code 1.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace CalneZa
{
    static class SetupProgram
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // Only the exact single argument runs the check. Success returns with exit code 0,
                // and a hash failure lands in the catch below.
                if (args.Length == 1 && args[0] == "/verify")
                {
                    InstallerEngine.Verify();
                    return;
                }
                Application.Run(new SetupForm());
            }
            catch (Exception ex)
            {
                // Reached by verify failures and by errors while building the form, such as a
                // missing icon resource in the constructor.
                MessageBox.Show(
                    ex.Message, "Домашно — инсталација",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.ExitCode = 1;
            }
        }
    }

    class SetupForm : Form
    {
        CheckBox desktop;
        CheckBox launch;
        Button install;
        Label state;
        public SetupForm()
        {
            Text = "Домашно — инсталација " + InstallerEngine.Version;
            ClientSize = new Size(570, 420);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(248, 246, 240);
            Font = new Font("Segoe UI", 10F);
            AutoScaleMode = AutoScaleMode.Dpi;
            // The clone is taken inside the using block, before the memory stream is disposed.
            using (var stream = new MemoryStream(InstallerEngine.Resource("DomashnoIcon")))
                Icon = (Icon)new Icon(stream).Clone();
            // The logo reuses the window icon as a bitmap, so no separate image resource is read.
            var logo = new PictureBox
            {
                Left = 28, Top = 28, Width = 60, Height = 60,
                SizeMode = PictureBoxSizeMode.Zoom,
                Image = Icon.ToBitmap()
            };
            Controls.Add(logo);
            Add("Домашно — рецепти и идеи", 105, 28, 435, 35, 19, true);
            Add("PELNELIN · Evritec Software Team 2026", 108, 68, 420, 24, 10, false);
            Add(
                "Домашни предлози, семејни рецепти и размена со пријателите.\n" +
                "Бесплатно, без регистрација и временско ограничување.",
                28, 120, 515, 55, 10, false);
            Add(
                "Папка: " + Path.Combine(LocalPaths.Root, "App"),
                28, 184, 515, 42, 8, false);
            Add(
                "Целосна офлајн инсталација — не презема други компоненти.\n" +
                "Рецептите и резервните копии се чуваат одделно од програмата.",
                28, 232, 515, 49, 9, false);
            desktop = new CheckBox
                { Left = 29, Top = 292, Width = 490, Text = "Кратенка на Desktop", Checked = true };
            launch = new CheckBox
                { Left = 29, Top = 323, Width = 490, Text = "Отвори ја програмата по инсталацијата", Checked = true };
            Controls.Add(desktop);
            Controls.Add(launch);
            // Kept in a field so DoInstall can show progress and failure text.
            state = Add("", 28, 365, 310, 42, 9, false);
            install = new Button
            {
                Left = 369, Top = 367, Width = 173, Height = 35,
                Text = "Инсталирај", BackColor = Color.FromArgb(63, 89, 66),
                ForeColor = Color.White, FlatStyle = FlatStyle.Flat
            };
            Controls.Add(install);
            install.Click += DoInstall;
            // Pressing Enter triggers the install button.
            AcceptButton = install;
        }
        /// <summary>
        /// Places a label at fixed pixel coordinates with the given point size, bold only for the
        /// title. AutoScaleMode.Dpi rescales the layout on high-DPI screens.
        /// </summary>
        Label Add(string text, int x, int y, int w, int h, float size, bool bold)
        {
            var l = new Label
            {
                Text = text,
                Left = x,
                Top = y,
                Width = w,
                Height = h,
                ForeColor = Color.FromArgb(63, 78, 55),
                Font = new Font("Segoe UI", size, bold ? FontStyle.Bold : FontStyle.Regular)
            };
            Controls.Add(l);
            return l;
        }
        void DoInstall(object sender, EventArgs e)
        {
            // Stays disabled for the whole run so a second click cannot start another install. It
            // is re-enabled only on failure.
            install.Enabled = false;
            try
            {
                state.Text = "Се инсталира…";
                // Install runs synchronously on the UI thread, so the form is repainted now to
                // show the status before it blocks.
                Refresh();
                InstallerEngine.Install(desktop.Checked);
                // The path goes through FileInApp again, so it passes the same root and name
                // checks as the installed file. Shell execute starts it as a normal program.
                if (launch.Checked)
                    Process.Start(
                        new ProcessStartInfo(
                            LocalPaths.FileInApp(
                                LocalPaths.Root, "Domashno.exe"))
                        { UseShellExecute = true });
                MessageBox.Show(
                    "Домашно е инсталирано. Добар апетит!",
                    "Домашно", MessageBoxButtons.OK, MessageBoxIcon.Information);
                // Closing the only form ends Application.Run, and Main returns with exit code 0.
                Close();
            }
            catch (Exception ex)
            {
                // Covers cancellation at the retry prompt as well as hash and file errors, and
                // shows the exception's own message.
                state.Text = "Инсталацијата не е завршена.";
                MessageBox.Show(
                    ex.Message, "Домашно", MessageBoxButtons.OK, MessageBoxIcon.Error);
                install.Enabled = true;
            }
        }
    }
}
