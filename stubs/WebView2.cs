/*
 * Stand-in for the WebView2 browser runtime, which exists only on Windows; builds for other systems
 * compile this file in place of the Microsoft.Web.WebView2 package. It loads nothing from the
 * network: the view records the address it is sent to and shows it as text, so a person sees which
 * page is open. RequestNewWindow plays the page's part, a link that asks for a new window.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments) { }
    }

    public class CoreWebView2Environment
    {
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder,
            string userDataFolder, CoreWebView2EnvironmentOptions options)
        {
            return Task.FromResult(new CoreWebView2Environment());
        }
    }

    public class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled = true, IsStatusBarEnabled = true, AreDevToolsEnabled = true;
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public bool Handled { get; set; }
    }

    public class CoreWebView2
    {
        readonly Control view;
        internal CoreWebView2(Control view) { this.view = view; }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public string Source { get; private set; } = "about:blank";
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

        public void Navigate(string uri)
        {
            Source = uri;
            view.Text = uri;
        }

        /// <summary>Raises NewWindowRequested for uri and tells whether a handler marked it handled.</summary>
        public bool RequestNewWindow(string uri)
        {
            var e = new CoreWebView2NewWindowRequestedEventArgs { Uri = uri };
            NewWindowRequested?.Invoke(this, e);
            return e.Handled;
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    using Microsoft.Web.WebView2.Core;

    public class WebView2 : Label
    {
        public WebView2() { TextAlign = ContentAlignment.MiddleCenter; }

        public CoreWebView2 CoreWebView2 { get; private set; }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            CoreWebView2 = new CoreWebView2(this);
            return Task.CompletedTask;
        }
    }
}
