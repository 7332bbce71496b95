using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

// Builds MainForm as Main does and drives it through its own handlers, with local application
// data (XDG_DATA_HOME on Mono) in a temporary folder.
public class MainFormTests
{
    /// <summary>
    /// Data mirrors the form's folder under local application data, so the tests can check and seed
    /// what it writes.
    /// </summary>
    static readonly string Home = Path.Combine(Path.GetTempPath(), "lanbevan-tests");
    static readonly string Data = Path.Combine(Home, "LanbeVan", "App", "Data");
    static readonly string Cfg = Path.Combine(Data, "window.txt");

    // Mono's shell execute runs a program found on PATH under the link's own name: one is put there
    // for each of these links, so handing one to the system browser succeeds and leaves the page.
    static MainFormTests()
    {
        // Set in the static constructor, before any form is built, so the form's data folder
        // resolves inside Home.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Home);
        string bin = Path.Combine(Home, "bin");
        foreach (var link in new[] { "https://Mapi.ALIPAY.com/pay", "alipays://platformapi/startapp", "https://example.com/page" })
        {
            // The slashes in each link make it a nested path under bin, so its parent folders are
            // created before the script is written.
            string program = Path.Combine(bin, link);
            Directory.CreateDirectory(Path.GetDirectoryName(program));
            File.WriteAllText(program, "#!/bin/sh\n");
            // WaitForExit makes sure the execute bit is set before any test tries to run the
            // script.
            Process.Start("chmod", "+x " + program).WaitForExit();
        }
        // The colon is the Unix PATH separator; putting bin first means these scripts are found
        // before anything else.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    public MainFormTests()
    {
        // The folder is deleted and made again, so each test starts with no window.txt and no
        // WebView2 folder.
        if (Directory.Exists(Data)) Directory.Delete(Data, true);
        Directory.CreateDirectory(Data);
    }

    static Form NewForm()
    {
        // The "+" names a nested type; passing true makes a missing type fail the test at once
        // rather than return null.
        return (Form)Activator.CreateInstance(Type.GetType("LanbeVanApp+MainForm, LanbeVanApp", true));
    }

    static WebView2 View(Form f)
    {
        return (WebView2)f.GetType().GetField("web", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
    }

    [Fact]
    public void StartOpensOneTitledWindowFilledByTheView()
    {
        using (var f = NewForm())
        {
            Assert.Equal("mimevo · 门店工作台", f.Text);
            // Single throws unless the view is the form's only control.
            Assert.Same(View(f), f.Controls.Cast<Control>().Single());
            Assert.Equal(DockStyle.Fill, View(f).Dock);
        }
    }

    [Fact]
    public void LoadStartsTheBrowserInItsDataFolderAndOpensTheStorePage()
    {
        using (var f = NewForm())
        {
            f.Show();
            var core = View(f).CoreWebView2;
            Assert.True(Directory.Exists(Path.Combine(Data, "WebView2")));
            Assert.False(core.Settings.AreDefaultContextMenusEnabled);
            Assert.False(core.Settings.IsStatusBarEnabled);
            Assert.False(core.Settings.AreDevToolsEnabled);
            Assert.Equal("https://lanbevan.cn/app?view=pc", core.Source);
        }
    }

    // The unopened link has no program on PATH, so the system browser's part fails and the code's
    // catch loads it in the view.
    [Theory]
    [InlineData("https://Mapi.ALIPAY.com/pay", false)]
    [InlineData("http://alipay.example/unopened", true)]
    [InlineData("alipays://platformapi/startapp", true)]
    [InlineData("https://example.com/page", true)]
    public void PopupsAreHandledAndOnlyWebAlipayLinksGoToTheSystemBrowser(string uri, bool replacesPage)
    {
        using (var f = NewForm())
        {
            f.Show();
            // Every case must come back handled; the next assertion tells whether the view itself
            // navigated.
            Assert.True(View(f).CoreWebView2.RequestNewWindow(uri));
            Assert.Equal(replacesPage ? uri : "https://lanbevan.cn/app?view=pc", View(f).CoreWebView2.Source);
        }
    }

    [Fact]
    public void SavedBoundsAreRestored()
    {
        // 401 by 301 is accepted, while the 400-wide and 300-high cases below are rejected, so the
        // limits are strict.
        File.WriteAllText(Cfg, "10,20,401,301");
        using (var f = NewForm())
            Assert.Equal(new Rectangle(10, 20, 401, 301), f.Bounds);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("10,20,800")]
    [InlineData("10,20,wide,600")]
    [InlineData("10,20,400,600")]
    [InlineData("10,20,800,300")]
    public void OtherwiseTheWindowIsCentredAtMostOfTheWorkingArea(string saved)
    {
        if (saved != null) File.WriteAllText(Cfg, saved);
        var wa = Screen.PrimaryScreen.WorkingArea;
        using (var f = NewForm())
        {
            Assert.Equal(FormStartPosition.CenterScreen, f.StartPosition);
            // For example, a 1920×1040 working area gives 1766×936, and a 1000×700 one is raised
            // to the 1024×700 minimum.
            Assert.Equal(new Size(Math.Max((int)(wa.Width * 0.92), 1024), Math.Max((int)(wa.Height * 0.9), 700)), f.Size);
        }
    }

    [Fact]
    public void ClosingSavesBoundsOnlyInTheNormalState()
    {
        using (var f = NewForm())
        {
            f.Show();
            f.Bounds = new Rectangle(30, 40, 1100, 750);
            f.Close();
            Assert.Equal("30,40,1100,750", File.ReadAllText(Cfg));
        }
        using (var f = NewForm())
        {
            f.Show();
            f.Bounds = new Rectangle(50, 60, 1200, 800);
            f.WindowState = FormWindowState.Minimized;
            // DoEvents lets the minimize take effect before Close, so the file keeps the first
            // form's bounds.
            Application.DoEvents();
            f.Close();
            Assert.Equal("30,40,1100,750", File.ReadAllText(Cfg));
        }
    }
}
