/*
 * Installs and starts the executable from a fixed per-user folder, and keeps that copy running as
 * a single instance. A launch from anywhere else either signals the running copy or copies itself
 * to the install path, starts that copy with the same background flag, and exits. The running
 * instance owns a named mutex and an auto-reset named event. Later launches set the event, and a
 * UI timer polls it to bring the form forward. A `--background` argument suppresses that signal.
 */
using System;
using System.Diagnostics; using System.IO; using System.Threading; using System.Windows.Forms;

internal static class Program
{
    /// <summary>
    /// Always the same path under the current user's local application data, so every launch
    /// compares against one location.
    /// </summary>
    static string InstallPath()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrintStatus", "PrintStatus.exe");
    }

    static bool RunInstalledCopy()
    {
        string target = InstallPath();
        string current = Path.GetFullPath(Application.ExecutablePath);
        // Scans the full command line, whose first element is the executable path, rather than the
        // args passed to Main.
        bool background = Array.Exists(Environment.GetCommandLineArgs(), x => string.Equals(x, "--background", StringComparison.OrdinalIgnoreCase));
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            Directory.SetCurrentDirectory(Path.GetDirectoryName(target));
            // Only a process already running from the install path returns false, letting Main
            // continue to normal startup.
            if (string.Equals(current, target, StringComparison.OrdinalIgnoreCase)) return false;
            EventWaitHandle existing;
            // The event existing means an installed instance is running, so it is signalled
            // instead of overwriting the executable it is running from.
            if (EventWaitHandle.TryOpenExisting("Local\\PrintStatus.ShowSettings", out existing))
            {
                using (existing) if (!background) existing.Set();
                return true;
            }
            // Overwrites any earlier copy at the install path.
            File.Copy(current, target, true);
            Process.Start(new ProcessStartInfo{FileName=target,WorkingDirectory=Path.GetDirectoryName(target),Arguments=background?"--background":"",UseShellExecute=false});
        }
        catch (Exception ex) { MessageBox.Show("자동 설치에 실패했습니다. 원본 폴더에서는 실행하지 않습니다.\r\n실행 중인 PrintStatus를 종료한 뒤 다시 실행해 주세요.\r\n" + ex.Message, "PrintStatus 오류", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        // True after both a successful hand-off and a failure, so the copy outside the install
        // folder never goes on to show the form.
        return true;
    }

    [STAThread]
    static void Main(string[] args)
    {
        if (RunInstalledCopy()) return;
        bool background = Array.Exists(args, x => string.Equals(x, "--background", StringComparison.OrdinalIgnoreCase));
        bool created;
        // The created flag picks the first instance; the event is opened or created under the name
        // RunInstalledCopy probes, so a later Set reaches this process.
        using (new Mutex(true, @"Local\PrintStatus.SingleInstance", out created))
        using (EventWaitHandle showEvent = new EventWaitHandle(false, EventResetMode.AutoReset, @"Local\PrintStatus.ShowSettings"))
        {
            if (!created)
            {
                // A background launch that finds an instance already running exits without
                // surfacing it.
                if (!background) showEvent.Set();
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            PrintStatusForm form = new PrintStatusForm();
            // A Forms timer ticks on the UI thread, so the form is used directly. WaitOne(0) polls
            // without blocking, and because the event is auto-reset it consumes one signal per
            // show.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 250 };
            timer.Tick += delegate {
                if (showEvent.WaitOne(0))
                {
                    form.ShowInTaskbar = true;
                    form.Show();
                    form.WindowState = FormWindowState.Normal;
                    form.Activate();
                    form.BringToFront();
                }
            };
            timer.Start();
            Application.Run(form);
        }
    }
}
