using System;
using System.Collections.Generic; using System.Drawing; using System.IO; using System.Windows.Forms;

internal sealed class PrintStatusForm : Form
{
    // Relative on purpose: RunInstalledCopy has moved the working directory to the install folder.
    const string SettingsFile = "PrintStatus.txt";
    const string Model = "1.3.6.1.2.1.25.3.2.1.3.1", State = "1.3.6.1.2.1.25.3.5.1.1.1", Max = "1.3.6.1.2.1.43.11.1.1.8.1.1", Level = "1.3.6.1.2.1.43.11.1.1.9.1.1", Panel = "1.3.6.1.2.1.43.16.5.1.2.1.1";
    readonly TextBox address = new TextBox { Left = 90, Top = 10, Width = 220 }, community = new TextBox { Left = 90, Top = 40, Width = 220 };
    readonly Label result = new Label { Left = 10, Top = 105, Width = 300, Height = 80 };
    readonly NotifyIcon tray = new NotifyIcon { Icon = SystemIcons.Application, Text = "PrintStatus", Visible = true };
    bool background = Array.Exists(Environment.GetCommandLineArgs(), x => string.Equals(x, "--background", StringComparison.OrdinalIgnoreCase));
    string ip, comm;

    public PrintStatusForm()
    {
        Text = "PrintStatus";
        ClientSize = new Size(320, 195);
        Button save = new Button { Text = "저장", Left = 90, Top = 70 };
        save.Click += delegate { File.WriteAllLines(SettingsFile, new[] { ip = address.Text.Trim(), comm = community.Text }); Poll(); };
        Controls.AddRange(new Control[] { new Label { Text = "프린터 주소", Left = 10, Top = 13, AutoSize = true }, address, new Label { Text = "커뮤니티", Left = 10, Top = 43, AutoSize = true }, community, save, result });
        string[] s = File.Exists(SettingsFile) ? File.ReadAllLines(SettingsFile) : new string[0];
        address.Text = ip = s.Length > 0 ? s[0] : "";
        community.Text = comm = s.Length > 1 && s[1] != "" ? s[1] : "public";
        tray.DoubleClick += ShowSettings;
        tray.ContextMenu = new ContextMenu(new[] { new MenuItem("설정", ShowSettings), new MenuItem("종료", delegate { tray.Dispose(); Application.Exit(); }) });
        Timer timer = new Timer { Interval = 60000 };
        timer.Tick += delegate { Poll(); };
        timer.Start();
        Poll();
    }

    void ShowSettings(object sender, EventArgs e) { ShowInTaskbar = true; Show(); WindowState = FormWindowState.Normal; Activate(); BringToFront(); }

    void Poll()
    {
        string text, tip;
        try
        {
            Dictionary<string, string> r = Snmp.Get(ip, new[] { Model, State, Max, Level, Panel }, comm, 3000);
            string state = r[State] == "3" ? "대기" : r[State] == "4" ? "인쇄 중" : r[State] == "5" ? "예열 중" : "알 수 없음";
            long max, level;
            string toner = long.TryParse(r[Max], out max) && long.TryParse(r[Level], out level) && max > 0 && level >= 0 && level <= max ? level * 100 / max + "%" : "알 수 없음";
            text = "모델: " + r[Model] + "\r\n상태: " + state + "\r\n토너: " + toner + "\r\n메시지: " + r[Panel];
            tip = r[Model] + " " + state + " 토너 " + toner + " " + r[Panel];
        }
        catch (Exception ex) { text = tip = "프린터가 응답하지 않습니다: " + ex.Message; }
        result.Text = text;
        // net48 throws when a tray text is longer than 63 characters.
        tray.Text = tip.Length > 63 ? tip.Substring(0, 63) : tip;
    }

    // --background keeps Application.Run's first show from showing the window, later shows pass; the
    // handle is still made, as Mono's Application.Exit ends no run whose form has none.
    protected override void SetVisibleCore(bool value) { if (value && background) { background = false; value = false; CreateHandle(); } base.SetVisibleCore(value); }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // The close box only hides the window; the tray's "종료" ends the program. ShowInTaskbar goes
        // first, as Mono shows a hidden window again when that setter remakes its handle.
        if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; ShowInTaskbar = false; Hide(); }
        base.OnFormClosing(e);
    }
}
