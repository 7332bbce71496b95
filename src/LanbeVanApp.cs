/*
 * Hosts the store web page in a full-window WebView2 inside a single form, saving and restoring
 * that form's position and size in a text file under the user's local application data. The
 * constructor restores the saved bounds first, then builds the browser control. The browser engine
 * is started asynchronously in the Load handler, which also routes pop-up requests and opens the
 * start page. Closing the form writes the bounds back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

class LanbeVanApp
{
    const string AppUrl = "https://lanbevan.cn/app?view=pc";
    const string AppTitle = "mimevo · 门店工作台";

    /// <summary>
    /// Builds the per-user data path and creates it on every read, so callers can write into it
    /// straight away.
    /// </summary>
    static string DataDir
    {
        get
        {
            string d = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "LanbeVan", "App", "Data");
            Directory.CreateDirectory(d);
            return d;
        }
    }

    [STAThread]
    static void Main()
    {
        // Any exception that escapes the form, including one thrown while it is being built, ends
        // up in this catch and is shown as an error dialog instead of a crash.
        try
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
        catch (Exception ex)
        {
            MessageBox.Show("启动失败：" + ex.Message, AppTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    class MainForm : Form
    {
        internal WebView2 web;
        /// <summary>
        /// Path of window.txt, which holds the last normal-state bounds as "x,y,w,h".
        /// </summary>
        string cfg;

        public MainForm()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Text = AppTitle;
            cfg = Path.Combine(DataDir, "window.txt");
            LoadBounds();
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); }
            catch { }

            web = new WebView2();
            web.Dock = DockStyle.Fill;
            Controls.Add(web);

            // The browser is started here rather than in the constructor because creating the
            // environment is asynchronous. Errors are shown as a warning while the window stays
            // open.
            Load += async delegate(object s, EventArgs e)
            {
                try
                {
                    string dir = Path.Combine(DataDir, "WebView2");
                    Directory.CreateDirectory(dir);
                    // The kiosk-printing switch makes page printing skip the print dialog.
                    var opts = new CoreWebView2EnvironmentOptions(
                        "--kiosk-printing --enable-features=OverlayScrollbar,OverlayScrollbarFlashAfterAnyScrollUpdate --disable-features=HttpsUpgrades,HttpsFirstBalancedModeAutoEnable");
                    CoreWebView2Environment env = null;
                    // The first attempt uses a private data folder under DataDir. If it fails, the
                    // retry passes null so WebView2 picks its default folder.
                    try { env = await CoreWebView2Environment.CreateAsync(null, dir, opts); }
                    catch { env = null; }
                    if (env == null)
                    {
                        env = await CoreWebView2Environment.CreateAsync(null, null, opts);
                    }
                    await web.EnsureCoreWebView2Async(env);
                    var core = web.CoreWebView2;
                    core.Settings.AreDefaultContextMenusEnabled = false;
                    core.Settings.IsStatusBarEnabled = false;
                    core.Settings.AreDevToolsEnabled = false;
                    // Marking the request handled stops WebView2 from opening its own pop-up
                    // window. The link then either goes to the system browser or replaces the
                    // current page.
                    core.NewWindowRequested += delegate(object ss, CoreWebView2NewWindowRequestedEventArgs ee)
                    {
                        ee.Handled = true;
                        try
                        {
                            string src = ee.Uri;
                            Uri target;
                            // A link goes to the default browser only when it contains "alipay" in
                            // any letter case and is an absolute http or https address. A
                            // custom-scheme link fails this test and loads inside the view.
                            bool isAlipay = Regex.IsMatch(src, "alipay", RegexOptions.IgnoreCase)
                                && Uri.TryCreate(src, UriKind.Absolute, out target)
                                && (target.Scheme == Uri.UriSchemeHttps || target.Scheme == Uri.UriSchemeHttp);
                            if (isAlipay)
                                Process.Start(new ProcessStartInfo(src) { UseShellExecute = true });
                            else
                                core.Navigate(ee.Uri);
                        }
                        catch { core.Navigate(ee.Uri); }
                    };
                    core.Navigate(AppUrl);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("页面加载失败：" + ex.Message + "\n\n请检查网络后重试。",
                        AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            };

            // Bounds are saved on every close, including when the user closes the window.
            FormClosing += delegate(object s, FormClosingEventArgs e) { SaveBounds(); };
        }

        /// <summary>
        /// The saved bounds are used only if the file holds exactly four integers with width over
        /// 400 and height over 300 that overlap a connected screen's working area. Otherwise the
        /// window is centred at 92% by 90% of the primary working area; for example, 1920x1040
        /// gives 1766x936.
        /// </summary>
        void LoadBounds()
        {
            try
            {
                if (File.Exists(cfg))
                {
                    string[] p = File.ReadAllText(cfg).Split(',');
                    if (p.Length == 4)
                    {
                        int x, y, w, h;
                        if (int.TryParse(p[0], out x) && int.TryParse(p[1], out y) &&
                            int.TryParse(p[2], out w) && int.TryParse(p[3], out h) && w > 400 && h > 300 &&
                            Array.Exists(Screen.AllScreens, sc => sc.WorkingArea.IntersectsWith(new Rectangle(x, y, w, h))))
                        {
                            StartPosition = FormStartPosition.Manual;
                            Bounds = new Rectangle(x, y, w, h);
                            return;
                        }
                    }
                }
            }
            catch { }
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Normal;
            MinimumSize = new Size(1024, 700);
            Size = new Size((int)(wa.Width * 0.92), (int)(wa.Height * 0.9));
        }

        void SaveBounds()
        {
            try
            {
                // Bounds are saved only in the normal state, so closing while maximized or
                // minimized keeps the previous file.
                if (WindowState == FormWindowState.Normal)
                    File.WriteAllText(cfg, Left + "," + Top + "," + Width + "," + Height);
            }
            catch { }
        }
    }
}
