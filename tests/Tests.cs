/*
 * Runs xUnit tests of an SNMP client, a status form and program start-up against an SNMP agent on
 * 127.0.0.1. The SNMP tests call Snmp.Get directly. The form tests write a settings file into a
 * fresh working directory and read back the text of the form's controls. The program test runs the
 * assembly under mono and checks where it copied itself.
 */
using System;
using System.Diagnostics; using System.IO; using System.Linq; using System.Net.Sockets; using System.Windows.Forms; using Xunit;

// The form tests move the process's working directory, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test talks to the stand-in printer, stubs/printer-snmpd.conf, on 127.0.0.1.
public class SnmpTests
{
    [Fact]
    public void GetReadsSeveralOidsInOneRequest()
    {
        // All three OIDs go in one request, and the result is keyed by each OID string.
        var r = Snmp.Get("127.0.0.1", new[] { "1.3.6.1.2.1.25.3.2.1.3.1", "1.3.6.1.4.1.2021.100.2.0", "1.3.6.1.2.1.43.11.1.1.9.1.2" }, "public", 3000);
        Assert.Equal("Test Printer 100", r["1.3.6.1.2.1.25.3.2.1.3.1"]);
        Assert.Matches(@"^\d+\.\d+", r["1.3.6.1.4.1.2021.100.2.0"]);
        Assert.Equal("-3", r["1.3.6.1.2.1.43.11.1.1.9.1.2"]);
    }

    [Fact]
    public void WrongCommunityThrowsAfterTheTimeout()
    {
        // A wrong community gets no reply, so the call fails with a SocketException once the 500
        // ms timeout passes, which keeps the test short.
        Assert.Throws<SocketException>(() => Snmp.Get("127.0.0.1", new[] { "1.3.6.1.2.1.25.3.2.1.3.1" }, "wrong", 500));
    }
}

public class PrintStatusFormTests
{
    static PrintStatusForm Open(string settings)
    {
        // Each form gets a new empty directory, so settings saved by an earlier test cannot leak
        // in.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
        // The first line is the address and the second is the community, as the "wrong" case
        // shows.
        File.WriteAllText("PrintStatus.txt", settings);
        return new PrintStatusForm();
    }

    /// <summary>
    /// Only top-level controls are read. Text inside nested containers is not seen.
    /// </summary>
    static string Shown(Form f) { return string.Join("\n", f.Controls.Cast<Control>().Select(c => c.Text)); }

    [Fact]
    public void PollShowsModelStatusTonerAndPanel()
    {
        using (var f = Open("127.0.0.1"))
        {
            string t = Shown(f);
            Assert.Contains("Test Printer 100", t); Assert.Contains("대기", t); Assert.Contains("42%", t); Assert.Contains("Ready", t);
        }
    }

    [Fact]
    public void SilentPrinterShowsNoAnswer()
    {
        using (var f = Open("127.0.0.1\nwrong")) Assert.Contains("응답하지 않습니다", Shown(f));
    }

    [Fact]
    public void SaveWritesSettingsThatANewFormReads()
    {
        using (var f = Open("127.0.0.1\nwrong"))
        {
            // PerformClick raises Click only on a control that can be selected, which needs the
            // form shown.
            f.Show();
            f.Controls.OfType<TextBox>().Last().Text = "public";
            f.Controls.OfType<Button>().Single().PerformClick();
            Assert.Contains("Test Printer 100", Shown(f));
        }
        // The working directory is unchanged here, so the new form reads the file the click saved.
        using (var f = new PrintStatusForm()) Assert.Equal("public", f.Controls.OfType<TextBox>().Last().Text);
    }
}

public class ProgramTests
{
    [Fact]
    public void FirstStartCopiesItselfUnderLocalApplicationData()
    {
        string data = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        var start = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\"") { UseShellExecute = false };
        // Under mono, LocalApplicationData follows XDG_DATA_HOME.
        start.EnvironmentVariables["XDG_DATA_HOME"] = data;
        // With no display the copy it starts cannot open a window and ends by itself.
        start.EnvironmentVariables["DISPLAY"] = "";
        using (var p = Process.Start(start)) Assert.True(p.WaitForExit(60000));
        Assert.True(File.Exists(Path.Combine(data, "PrintStatus", "PrintStatus.exe")));
    }
}
