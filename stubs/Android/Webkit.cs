// Stand-in for Android.Webkit: a web view without a script engine. A load calls the client's
// OnPageStarted, then ShouldInterceptRequest; without a response it fetches the URL over HTTP (a
// failure calls OnReceivedError); then it keeps the URL and the page's <title> and calls
// OnPageFinished. Scripts are printed, and answer null.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using StandIn;

namespace Android.Webkit
{
    public class WebView : View
    {
        readonly List<string> _history = new List<string>();
        int _generation;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public WebViewClient Client { get; private set; } = new WebViewClient();
        public WebChromeClient ChromeClient { get; private set; } = new WebChromeClient();
        public IDownloadListener DownloadListener { get; private set; }

        public void SetWebViewClient(WebViewClient client) { Client = client; }
        public void SetWebChromeClient(WebChromeClient client) { ChromeClient = client; }
        public void SetDownloadListener(IDownloadListener listener) { DownloadListener = listener; }

        public void LoadUrl(string url) { Url = url; Start(url, null, true); }
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) { Url = baseUrl; Start(baseUrl, data, true); }
        public void Reload() { if (Url != null) Start(Url, null, false); }
        public void StopLoading() { _generation++; }
        /// <summary>
        /// Does nothing, because this web view keeps no cache.
        /// </summary>
        public void ClearCache(bool includeDiskFiles) { }
        public bool CanGoBack() => _history.Count > 1;
        /// <summary>
        /// Saving and restoring state do nothing here, where Android keeps the back and forward
        /// list in the bundle.
        /// </summary>
        public void SaveState(Android.OS.Bundle outState) { }
        public void RestoreState(Android.OS.Bundle inState) { }

        /// <summary>
        /// With fewer than two entries this throws ArgumentOutOfRangeException here, where Android
        /// does nothing when it cannot go back.
        /// </summary>
        public void GoBack()
        {
            _history.RemoveAt(_history.Count - 1);
            Url = _history[_history.Count - 1];
            Start(Url, null, false);
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Phone.Print("js", script.Trim().Replace("\r", "").Replace("\n", "\\n") + " (in " + Url + ")");
            // The script never runs here, where Android runs it and passes its result to the
            // callback as JSON.
            Phone.Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String("null")));
        }

        void Start(string url, string html, bool push)
        {
            var generation = ++_generation;
            Phone.Post(() => Load(generation, url, html, push));
        }

        void Load(int generation, string url, string html, bool push)
        {
            Client.OnPageStarted(this, url, null);
            if (generation != _generation) return;
            var body = html;
            if (body == null)
            {
                var request = new WebResourceRequest(url, true);
                var response = Client.ShouldInterceptRequest(this, request);
                if (generation != _generation) return;
                try
                {
                    body = response != null ? new StreamReader(response.Data).ReadToEnd() : Phone.Fetch(url).Body;
                }
                catch (Exception e) when (response == null)
                {
                    Client.OnReceivedError(this, request, new WebResourceError(e.Message));
                    if (generation != _generation) return;
                    body = string.Empty;
                }
            }
            Url = url;
            Title = Phone.TitleOf(body) ?? url;
            if (push && (_history.Count == 0 || _history[_history.Count - 1] != url)) _history.Add(url);
            Phone.Print("page", url + " " + Title);
            Client.OnPageFinished(this, url);
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool DatabaseEnabled { get; set; }
        public string DatabasePath { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 9; StandIn Phone) AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36";
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
        bool IsForMainFrame { get; }
    }

    public class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
    {
        public WebResourceRequest(string url, bool isForMainFrame) { Url = Android.Net.Uri.Parse(url); IsForMainFrame = isForMainFrame; }
        public Android.Net.Uri Url { get; }
        public bool IsForMainFrame { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
        public string MimeType { get; }
        public string Encoding { get; }
        public Stream Data { get; }
        public IDictionary<string, string> ResponseHeaders { get; set; }
    }

    public class WebResourceError : Java.Lang.Object
    {
        public WebResourceError(string description) { Description = description; }
        public string Description { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => null;
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public class FileChooserParams : Java.Lang.Object { }
    }

    public interface IValueCallback : IJavaObject
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IDownloadListener : IJavaObject
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    /// <summary>Cookies in memory, by URL.</summary>
    public class CookieManager : Java.Lang.Object
    {
        readonly Dictionary<string, List<string>> _cookies = new Dictionary<string, List<string>>();

        public static CookieManager Instance { get; } = new CookieManager();

        /// <summary>
        /// Ignored here, so cookies are always accepted.
        /// </summary>
        public void SetAcceptCookie(bool accept) { }
        public void RemoveAllCookie() => _cookies.Clear();

        /// <summary>Cookies belong to a host: a URL or a bare domain names it.</summary>
        static string Host(string url) => url.Contains("://") ? new Uri(url).Host : url.TrimStart('.');

        public void SetCookie(string url, string value)
        {
            if (!_cookies.TryGetValue(Host(url), out var list)) _cookies[Host(url)] = list = new List<string>();
            // The whole value is kept and later returned, attributes such as path or expires
            // included, where Android hands back only name and value pairs.
            list.RemoveAll(c => c.Split('=')[0] == value.Split('=')[0]);
            list.Add(value);
        }

        public string GetCookie(string url) => _cookies.TryGetValue(Host(url), out var list) && list.Count > 0 ? string.Join("; ", list) : null;
    }
}
