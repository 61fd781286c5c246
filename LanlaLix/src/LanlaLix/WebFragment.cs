/*
 * Hosts one tab's WebView in a support fragment. OnCreateView builds the view only once,
 * configures the WebView, and wraps it in a WebEventHandler. It then loads Html, Url or the home
 * URL taken from the fragment arguments. The static Current tracks the most recently created or
 * resumed fragment. OnResume consumes static flags on WebEventHandlerBase (NeedReload, ReloadUrl,
 * JavaScript) that other code sets to request a reload or a script run in the visible page.
 * Opening in a new window starts MainActivity with the URL or HTML passed as extras. File-chooser
 * results return through OnActivityResult to the handler's pending callback.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Webkit;

namespace LanlaLix
{
    public class WebFragment : Android.Support.V4.App.Fragment, IWebWindow
    {
        /// <summary>
        /// Cached so the inflate, WebView setup and first load happen only once, even when
        /// OnCreateView runs again for the same fragment.
        /// </summary>
        View _rootView;
        WebView _webView;
        ProgressBar _progress;
        WebEventHandler _handler;
        OnGlobalLayoutListener _listener;
        /// <summary>
        /// Overwritten by whichever fragment last ran OnCreateView or OnResume, so it points at the
        /// visible tab.
        /// </summary>
        public static WebFragment Current { get; set; }
        public string Url { get; set; }
        public string Html { get; set; }
        public WebEventHandler Handler
        {
            get { return _handler; }
        }
        public bool Reloading { get; set; }
        public bool IsBeingDismissed { get; set; }

        public string Title
        {
            get { return _webView.Title; }
            set { }
        }
        /// <summary>
        /// Read live from the WebView, so this and Title throw if used before OnCreateView has
        /// created the view.
        /// </summary>
        public string CurrentUrl => _webView.Url;
        public int TabIndex { get; set; }
        /// <summary>
        /// Static and shared by all tabs: the index of the tab most recently entered, which decides
        /// the slide direction of the next enter animation.
        /// </summary>
        public static int LastIndex { get; set; }
        public static int LastEnterIndex { get; set; }
        public static int LastExitIndex { get; set; }

        public Color BackgroundColor { get; set; } = Color.ParseColor("#f4f4f4");
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Keeps the handler's notion of the current page in step after returning from another
            // screen.
            _handler.CurrentUrl = _webView.Url;
            Current = this;
            // An empty ReloadUrl means "reload the current page". Both flags are reset afterwards,
            // so only the first fragment to resume acts on a request.
            if (WebEventHandlerBase.NeedReload)
            {
                if (string.IsNullOrEmpty(WebEventHandlerBase.ReloadUrl))
                    _webView.Reload();
                else
                    _webView.LoadUrl(WebEventHandlerBase.ReloadUrl);

                WebEventHandlerBase.NeedReload = false;
                WebEventHandlerBase.ReloadUrl = string.Empty;
            }

            if (!string.IsNullOrEmpty(WebEventHandlerBase.JavaScript))
            {
                // While a page is loading, the script is deferred until the load completes, so it
                // runs against the new page instead of the one being replaced.
                if (_handler.IsLoading)
                {
                    // Declared as null first so the lambda can refer to itself and unsubscribe
                    // after its first run.
                    WebEventHandlerBase.LoadUrlHandler onLoaded = null;
                    onLoaded = (s, u) =>
                    {
                        _handler.OnLoadCompleted -= onLoaded;
                        // Checked again because another consumer may have run and cleared the
                        // shared script in the meantime.
                        if (!string.IsNullOrEmpty(WebEventHandlerBase.JavaScript))
                        {
                            _handler.RunJavascript(WebEventHandlerBase.JavaScript);
                            WebEventHandlerBase.JavaScript = string.Empty;
                        }
                    };
                    _handler.OnLoadCompleted += onLoaded;
                }
                else
                {
                    _handler.RunJavascript(WebEventHandlerBase.JavaScript);
                    WebEventHandlerBase.JavaScript = string.Empty;
                }
            }
        }

        /// <summary>
        /// For example, with LastIndex 0 and this tab at index 2, entering slides in from the left
        /// and sets LastIndex to 2. When exiting, the direction compares this tab's index with
        /// TabActivity.NextIndex instead.
        /// </summary>
        public override Android.Views.Animations.Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
        {
            Android.Views.Animations.Animation animation = null;

            if (enter)
            {
                if (LastIndex < TabIndex)
                    animation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.slide_left_in);
                else
                    animation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.slide_right_out);

                LastIndex = TabIndex;
            }
            else
            {
                if (TabActivity.NextIndex < TabIndex)
                    animation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.slide_left_out);
                else
                    animation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.slide_right_in);
            }

            return animation;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            Current = this;

            if (_rootView == null)
            {
                _rootView = inflater.Inflate(
                Resource.Layout.web_fragment, container, false);

                // Requires Arguments to be set. A missing "url" yields null and a missing "index"
                // yields 0.
                Url = this.Arguments.GetString("url");
                TabIndex = this.Arguments.GetInt("index");
                _webView = _rootView.FindViewById<WebView>(Resource.Id.webView);
                _listener = new OnGlobalLayoutListener(_webView);
                _listener.TabBarHeight = 107;
                _webView.ViewTreeObserver.AddOnGlobalLayoutListener(_listener);
                string cacheDirPath = Activity.ApplicationContext.CacheDir.AbsolutePath;

                _webView.Settings.DomStorageEnabled = true;
                _webView.Settings.DatabaseEnabled = true;
                _webView.Settings.DatabasePath = cacheDirPath;
                _webView.Settings.BuiltInZoomControls = false;
                _webView.OverScrollMode = OverScrollMode.Never;

                // Appends a marker to the default user agent, which pages loaded here can read.
                _webView.Settings.UserAgentString = _webView.Settings.UserAgentString + " Breeze.Android LiteVersion 2";

                _progress = _rootView.FindViewById<ProgressBar > (Resource.Id.progress);

                // This setting is only available from API 16 onward, hence the version check.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
                    _webView.Settings.AllowUniversalAccessFromFileURLs = true;

                // Created before the first load so that load's page events reach the handler.
                _handler = new WebEventHandler(_webView, this);
                // Html takes precedence over Url, with Url used as its base. Only when both are
                // empty does the home URL load.
                if (!string.IsNullOrEmpty(Html))
                    LoadHtml(Html, Url, false);
                else if (!string.IsNullOrEmpty(Url))
                    LoadUrl(Url, false);
                else
                    LoadUrl(WebEventHandlerBase.homeUrl, false);
            }

            return _rootView;
        }
        
        /// <summary>
        /// Url is recorded even when the page opens in a new window instead of this one.
        /// </summary>
        public void LoadUrl(string url, bool newWindow, OpenDirection direction = OpenDirection.Right)
        {
            Url = url;
            if (newWindow)
            {
                OpenUrlInNewWindow(url, direction);
                return;
            }

            _webView.StopLoading();
            _webView.LoadUrl(url);
        }

        /// <summary>
        /// LoadDataWithBaseURL uses url as the base, so relative links and scripts in the HTML
        /// resolve against it. The history URL is left null.
        /// </summary>
        public void LoadHtml(string html, string url, bool newWindow, OpenDirection direction = OpenDirection.Right)
        {
            Html = html;
            Url = url;
            if (newWindow)
            {
                Intent intent = new Intent();
                intent.PutExtra("html", html);
                intent.PutExtra("url", url);
                intent.SetClass(Activity, typeof(MainActivity));
                StartActivity(intent);
                return;
            }

            _webView.StopLoading();
            _webView.LoadDataWithBaseURL(url, html, "text/html", "UTF-8", null);
        }

        /// <summary>
        /// showtoolbar is -1 when the URL contains "nav=no" regardless of direction, 0 for a bottom
        /// opening, and 1 otherwise. For example, "a?nav=no" opened from the bottom still gets -1,
        /// but it also slides in from the bottom.
        /// </summary>
        public void OpenUrlInNewWindow(string url, OpenDirection direction)
        {
            Intent intent = new Intent();
            intent.PutExtra("url", url);
            intent.SetClass(Activity, typeof(MainActivity));
            if (url.Contains("nav=no"))
                intent.PutExtra("showtoolbar", -1);
            else if (direction == OpenDirection.Bottom)
                intent.PutExtra("showtoolbar", 0);
            else
                intent.PutExtra("showtoolbar", 1);
            StartActivity(intent);

            if (direction == OpenDirection.Bottom)
                Activity.OverridePendingTransition(Resource.Animation.slide_bottom_in, 0);
        }

        /// <summary>
        /// On API 19 and later, the script's result is passed to handler as a string, and a null
        /// handler is allowed. On older versions the script runs through a javascript: URL, and
        /// handler is never called.
        /// </summary>
        public void RunJavascript(string action, JavascriptResultHandler handler)
        {
            WebEventHandler.JavascriptCallback resultHandler = new WebEventHandler.JavascriptCallback();
            resultHandler.OnValueReceived += (v) =>
            {
                handler?.Invoke(v.ToString());
            };

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                _webView.EvaluateJavascript(action, resultHandler);
            }
            else
            {
                _webView.LoadUrl("javascript:" + action);
            }
        }

        public void Reload()
        {
            // Passing true also clears disk-cached files, so the reload fetches fresh content.
            _webView.ClearCache(true);
            _webView.Reload();
        }

        public void ShowButton(string name, string icon, string action)
        { }
        public void HideButton()
        { }

        public void SetToolbarColor(string color)
        {
        }

        public void ShowToolbar()
        { }
        public void HideToolbar()
        {
        }

        public void LoadCompleted()
        {
            // Nothing in this class makes the progress bar visible again after it is hidden here.
            _progress.Visibility = ViewStates.Gone;
        }

        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == MainActivity.FILECHOOSER_RESULTCODE)
            {
                // A cancelled pick or missing data is reported to the page as null rather than as
                // an empty array.
                Android.Net.Uri result = data == null || resultCode != Result.Ok ? null : data.Data;
                if (_handler.FileChooserCallback != null)
                {
                    _handler.FileChooserCallback.OnReceiveValue(result == null ? null : new Android.Net.Uri[] { result });
                    // The callback is cleared after one call, so a later result can't invoke an
                    // already answered chooser.
                    _handler.FileChooserCallback = null;
                }
            }
        }
    }
}
