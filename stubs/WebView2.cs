// Stand-in for the WebView2 control (Microsoft.Web.WebView2.WinForms / .Core), whose real renderer needs the
// Windows-only Edge runtime. It renders nothing: it reads a page's HTML from the site folder named by the
// App.config setting "SiteFolder" (URL host and path -> <folder>/<host>/<path or index>.html), keeps the DOM
// (AngleSharp, scripts through AngleSharp.Js), and shows the page's title and URL.
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Js;
using AngleSharp.Scripting;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2WebResourceContext { All, Document, Image }

    public class CoreWebView2WebResourceRequestedEventArgs : EventArgs
    {
        public string Uri { get; internal set; }
        public CoreWebView2WebResourceContext ResourceContext { get; internal set; }
        /// <summary>Set by a handler to refuse the request: this HTML is served in its place.</summary>
        public string Response { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess { get; internal set; }
    }

    public class CoreWebView2
    {
        readonly WinForms.WebView2 _view;
        readonly List<KeyValuePair<Regex, CoreWebView2WebResourceContext>> _filters = new();
        internal readonly Dictionary<string, string> Cache = new();
        internal readonly Dictionary<string, string> LocalStorage = new(), SessionStorage = new();

        internal CoreWebView2(WinForms.WebView2 view) { _view = view; }

        public event EventHandler<CoreWebView2WebResourceRequestedEventArgs> WebResourceRequested;

        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context)
        {
            var pattern = "^" + Regex.Escape(uri).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            _filters.Add(new KeyValuePair<Regex, CoreWebView2WebResourceContext>(new Regex(pattern, RegexOptions.IgnoreCase), context));
        }

        public void Navigate(string uri) => _view.Load(uri);

        public Task<string> ExecuteScriptAsync(string javaScript)
            => Task.FromResult(JsonConvert.SerializeObject(_view.Script().Evaluate(javaScript).ToObject()));

        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
        {
            // Only Network.clearBrowserCache has an effect here: it empties this stub's page
            // cache, so the next Fetch reads the file again. Any other method returns "{}" and
            // does nothing, unlike the real call, which runs the DevTools method in the browser.
            if (methodName == "Network.clearBrowserCache")
                Cache.Clear();
            return Task.FromResult("{}");
        }

        /// <summary>Asks the handlers about a request that a filter matches; returns the HTML a handler served instead, else null.</summary>
        internal string Request(string uri, CoreWebView2WebResourceContext context)
        {
            if (!_filters.Any(f => (f.Value == CoreWebView2WebResourceContext.All || f.Value == context) && f.Key.IsMatch(uri)))
                return null;
            var args = new CoreWebView2WebResourceRequestedEventArgs { Uri = uri, ResourceContext = context };
            WebResourceRequested?.Invoke(this, args);
            return args.Response;
        }

        internal string Fetch(Uri uri)
        {
            if (Cache.TryGetValue(uri.AbsoluteUri, out var html))
                return html;
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SiteFolder"] ?? "site");
            var page = Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');
            var file = Path.Combine(folder, uri.Host, (page == "" ? "index" : page) + ".html");
            // A missing page file still loads as a normal page, so NavigationCompleted reports
            // IsSuccess true. The real control reports failure for a host it cannot reach.
            if (!File.Exists(file))
                return $"<html><head><title>{uri.Host}</title></head><body><div><h1>This site can’t be reached</h1>" +
                       $"<p>{uri.Host}’s server IP address could not be found.</p></div></body></html>";
            return Cache[uri.AbsoluteUri] = File.ReadAllText(file);
        }
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        readonly IBrowsingContext _context = BrowsingContext.New(AngleSharp.Configuration.Default.WithJs());
        int _navigation;
        Uri _source;

        public WebView2() { CoreWebView2 = new CoreWebView2(this); }

        public CoreWebView2 CoreWebView2 { get; }

        /// <summary>
        /// The real control has no DOM Document or BlockedImages. Here the first holds the
        /// AngleSharp page, and the second counts the images whose request a handler refused.
        /// </summary>
        public IDocument Document { get; private set; }

        public int BlockedImages { get; private set; }

        public Uri Source
        {
            get => _source;
            set => Load(value.AbsoluteUri);
        }

        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        public void Stop() => _navigation++;

        internal async void Load(string url)
        {
            var navigation = ++_navigation;
            var uri = new Uri(url);
            var refused = CoreWebView2.Request(url, CoreWebView2WebResourceContext.Document);
            var document = await _context.OpenAsync(r => r.Content(refused ?? CoreWebView2.Fetch(uri)).Address(url));
            if (navigation != _navigation)
                return;
            BlockedImages = document.Images.Count(img => CoreWebView2.Request(img.Source, CoreWebView2WebResourceContext.Image) != null);
            Document = document;
            _source = uri;
            Invalidate();
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = refused == null });
        }

        /// <summary>The script engine of the current page, with what the page's scripts expect of a browser.</summary>
        internal Jint.Engine Script()
        {
            var engine = _context.GetService<JsScriptingService>().GetOrCreateJint(Document);
            if (engine.GetValue("localStorage").Type == Jint.Runtime.Types.Undefined)
            {
                engine.SetValue("localStorage", new Storage(CoreWebView2.LocalStorage));
                engine.SetValue("sessionStorage", new Storage(CoreWebView2.SessionStorage));
                engine.Execute("Object.defineProperty(Object.prototype, 'innerText', { get: function () { return this.textContent; } });");
            }
            return engine;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var images = BlockedImages > 0 ? $"\n{BlockedImages} image(s) blocked" : "";
            TextRenderer.DrawText(e.Graphics, $"{Document?.Title}\n{_source}{images}", Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        public class Storage
        {
            readonly Dictionary<string, string> _items;
            public Storage(Dictionary<string, string> items) { _items = items; }
            public void clear() => _items.Clear();
            public void setItem(string key, string value) => _items[key] = value;
            public string getItem(string key) => _items.TryGetValue(key, out var value) ? value : null;
        }
    }
}
