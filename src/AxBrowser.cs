using Microsoft.Web.WebView2.Core;
using WebView = Microsoft.Web.WebView2.WinForms.WebView2;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Obsalin
{
    public class ObsalinBrowserConfig
    {
        public bool IsDefaultImageDetection { get; set; }
        public string SessionFolder { get; set; }
        public string OpeningUrl { get; set; }
        public bool AutoInitBrowser { get; set; }
        public bool AutoInitDriver { get; set; }
        public bool AutoOpenDevTools { get; set; }
        public bool IsAllowImages { get; set; }
        public bool DeleteFolderBeforeStart { get; set; }
        public bool IsDebug { get; set; }
    }

    /// <summary>The embedded browser: its view, its filters and the events the tool window follows.</summary>
    public class AxBrowser
    {
        private TaskCompletionSource<bool> _ownLoad;

        public AxBrowser(ObsalinBrowserConfig cfg)
        {
            Cfg = cfg;
            WebView = new WebView { Dock = DockStyle.Fill };
            WebView.NavigationCompleted += OnNavigationCompleted;
            WebView.CoreWebView2.WebResourceRequested += OnWebResourceRequested;
        }

        public ObsalinBrowserConfig Cfg { get; }

        public WebView WebView { get; }

        public event Action BrowserInitiated;

        /// <summary>Raised when a page opened by setting WebView.Source has loaded.</summary>
        public event Action BrowserReady;

        public event Action DriverInitiated;

        public event EventHandler<ObsalinEventArgs> ResponseFiltered;

        /// <summary>Prepares the view (images follow Cfg.IsAllowImages), raises BrowserInitiated, opens Cfg.OpeningUrl
        /// and leaves the view with its driver (DriverInitiated).</summary>
        public async Task<bool> InitBrowser()
        {
            WebView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.Image);
            BrowserInitiated?.Invoke();
            await NavigateAndWaitAsync(Cfg.OpeningUrl, 30000);
            return await InitDriver("");
        }

        public async Task<bool> InitDriver(string arguments)
        {
            DriverInitiated?.Invoke();
            return true;
        }

        /// <summary>Opens the URL and waits until it has loaded, at most timeoutMs; false when it did not load.</summary>
        public async Task<bool> NavigateAndWaitAsync(string url, int timeoutMs)
        {
            var load = _ownLoad = new TaskCompletionSource<bool>();
            WebView.CoreWebView2.Navigate(url);
            var loaded = await Task.WhenAny(load.Task, Task.Delay(timeoutMs)) == load.Task && load.Task.Result;
            _ownLoad = null;
            return loaded;
        }

        /// <summary>Makes the view refuse the URLs that match any of the patterns ('*' as wildcard).</summary>
        public void InitFilterUrl(string[] urls, CoreWebView2WebResourceContext context)
        {
            foreach (var url in urls)
                WebView.CoreWebView2.AddWebResourceRequestedFilter(url, context);
        }

        public void DisposeBrowser()
        {
            WebView.Parent?.Controls.Remove(WebView);
            WebView.Dispose();
        }

        private void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (Cfg.IsDebug)
                Trace.WriteLine($"[BROWSER] loaded {WebView.Source}");
            if (_ownLoad != null)
                _ownLoad.TrySetResult(e.IsSuccess);
            else
                BrowserReady?.Invoke();
        }

        private void OnWebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            if (e.ResourceContext == CoreWebView2WebResourceContext.Image && Cfg.IsAllowImages)
                return;
            e.Response = "<html><head><title>Blocked</title></head><body><div>This page has been blocked by the filter</div></body></html>";
            ResponseFiltered?.Invoke(this, new ObsalinEventArgs { Url = e.Uri });
        }
    }
}
