/*
 * Hosts a WebView-based page inside an activity and sizes that WebView around the soft keyboard
 * and system bars. OnCreate reads the Intent extras, picks a layout, configures the WebView and
 * hands loading to a WebEventHandler, which calls back through the IWebWindow members here. New
 * pages open as new instances of this same activity, with the toolbar mode and transition passed
 * as extras. State shared across instances goes through static members of WebEventHandler and
 * WebEventHandlerBase: the current activity, pending reloads and pending JavaScript, which
 * OnResume consumes. OnGlobalLayoutListener recomputes the WebView height on every layout pass.
 */
using System;
using Android;
using Android.App;
using Android.Webkit;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V4.Content;
using Com.Tencent.Tauth;
using Com.Sina.Weibo.Sdk.Auth;
using Android.Widget;
using Android.Runtime;
using Newtonsoft.Json;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace LanlaLix
{
    [Activity(Label = "次元岛", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, Theme = "@style/AnimActivityTheme", Icon = "@drawable/icon", ResizeableActivity = true)]
    public class MainActivity : AppCompatActivity, IWebWindow, Android.Views.IMenuItemOnMenuItemClickListener, IDownloadListener, IUiListener, IWbAuthListener
    {
        public const int FILECHOOSER_RESULTCODE = 1;
        WebEventHandler _handler;
        WebView _webView;
        private Toolbar _toolbar;
        private View _root;
        ProgressBar _progress;
        private TextView _titleText;
        /// <summary>
        /// Toolbar mode read from the "showtoolbar" extra: -1 or 0 hide the toolbar and 1 shows it.
        /// A value of 0 also makes Finish play the slide-down exit animation.
        /// </summary>
        private int showtoolbar = -1;
        private OnGlobalLayoutListener _listener;
        private void ShowLogo()
        {
            _toolbar.SetTitle(Resource.String.set);

            _toolbar.NavigationClick += (s, e) =>
            {
                ToggleMenu();
            };
        }

        private void ShowTitle()
        {
            _toolbar.SetLogo(Resource.Drawable.logo);
            _toolbar.Title = "";
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Static handle to the activity in front; OnResume sets it again so it follows the
            // visible instance.
            WebEventHandler.CurrentActivity = this;

            var url = this.Intent.GetStringExtra("url");
            var html = this.Intent.GetStringExtra("html");
            showtoolbar = this.Intent.GetIntExtra("showtoolbar", -1);
            var returnUrl = this.Intent.GetStringExtra("returnUrl");

            SetStatusBarTransparent(this);

            // With no url, or with a url in the app's own scheme, the Main layout is used and the
            // toolbar follows the extra. Any other url gets the Browser layout and always shows
            // the toolbar.
            if (string.IsNullOrEmpty(url) || url.StartsWith(WebEventHandlerBase.Scheme))
            {
                SetContentView(Resource.Layout.Main);
                _root = this.FindViewById(Resource.Id.root);
                _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                _titleText = FindViewById<TextView>(Resource.Id.titleText);
            }
            else
            {
                SetContentView(Resource.Layout.Browser);
                showtoolbar = 1;
                _root = this.FindViewById(Resource.Id.root);
                _toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
                _titleText = FindViewById<TextView>(Resource.Id.titleText);
            }
            _webView = FindViewById<WebView>(Resource.Id.webView);

            //设置数据库缓存路径
            var appCachePath = this.ApplicationContext.CacheDir.AbsolutePath;
            _webView.Settings.DomStorageEnabled = true;
            _webView.Settings.DatabaseEnabled = true;
            _webView.Settings.DatabasePath = appCachePath;
            _webView.Settings.BuiltInZoomControls = false;
            _webView.OverScrollMode = OverScrollMode.Never;
            _webView.SetDownloadListener(this);
            _webView.Settings.UserAgentString += " Breeze.Android LiteVersion 2";
            _toolbar.Title = "";

            // ShowToolbar and HideToolbar run before _listener exists, so their height updates are
            // skipped here. The listener's height is set just below instead.
            if (showtoolbar == 0 || showtoolbar == -1)
                HideToolbar();
            else
                ShowToolbar();

            _listener = new OnGlobalLayoutListener(_webView);
            if (_toolbar.Visibility == ViewStates.Visible)
            {
                // The toolbar Height is still 0 before the first layout pass, so a fixed pixel
                // value is used for a visible toolbar.
                _listener.ToolBarHeight = 168;
            }
            _webView.ViewTreeObserver.AddOnGlobalLayoutListener(_listener);

            _progress = FindViewById<ProgressBar>(Resource.Id.progress);
            SetSupportActionBar(_toolbar);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
            {
                _webView.Settings.AllowUniversalAccessFromFileURLs = true;
            }

            _handler = new WebEventHandler(_webView, this);
            // html takes priority over url. Both branches add a back arrow that calls GoBack and
            // copy the page title into the toolbar once loading completes. With neither extra, the
            // home page loads.
            if (!string.IsNullOrEmpty(html))
            {
                _toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_black_24dp);
                _toolbar.NavigationClick += (s, e) =>
                {
                    _handler.GoBack("false", "");
                };
                _handler.LoadString(html, url, false, OpenDirection.Right);

                _handler.OnLoadCompleted += (s, e) =>
                {
                    SetTitle(_webView.Title);
                };
            }
            else if (!string.IsNullOrEmpty(url))
            {
                _toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_black_24dp);
                _toolbar.NavigationClick += (s, e) =>
                {
                    _handler.GoBack("false", "");
                };

                _handler.LoadUrl(url, false, OpenDirection.Right);

                _handler.OnLoadCompleted += (s, e) =>
                {
                    SetTitle(_webView.Title);
                };
            }
            else
            {
                _handler.LoadUrl(WebEventHandlerBase.homeUrl, true, OpenDirection.Right);
            }

            _handler.OnLoadStarted += (s, e) =>
            {
                _progress.Visibility = ViewStates.Visible;
            };
            _handler.OnLoadCompleted += (s, e) =>
            {
                _progress.Visibility = ViewStates.Gone;
            };

            _toolbar.Click += (s, e) => { _handler.ScrollToTop(); };

            //url的格式 /view/forum/topictos/1
            if (returnUrl != null)
            {
                if (!returnUrl.StartsWith("http"))
                {
                    if (returnUrl.StartsWith("/"))
                        returnUrl = WebEventHandlerBase.Host + returnUrl.Substring(1);
                    else
                        returnUrl = WebEventHandlerBase.Host + returnUrl;
                }
                _handler.LoadUrl(returnUrl, true, OpenDirection.Right);
            }
        }

        /// <summary>
        /// Uses reflection on the window's LayoutParams: reads a static flag bit and an instance
        /// flags field, then sets the bit for dark icons or clears it otherwise. Reassigning
        /// Window.Attributes makes the window apply the change. On any exception it returns false,
        /// so callers can fall back to another method.
        /// </summary>
        public static bool FlymeSetStatusBarLightMode(Android.Views.Window window, bool dark)
        {
            var result = false;
            if (window != null)
            {
                try
                {
                    var lp = window.Attributes;
                    var darkFlag = lp.Class.GetDeclaredField("MEIZU_FLAG_DARK_STATUS_BAR_ICON");
                    var meizuFlags = lp.Class.GetDeclaredField("meizuFlags");
                    darkFlag.Accessible = true;
                    meizuFlags.Accessible = true;
                    var bit = darkFlag.GetInt(null);
                    var value = meizuFlags.GetInt(lp);
                    if (dark)
                    {
                        value |= bit;
                    }
                    else
                    {
                        value &= ~bit;
                    }
                    meizuFlags.SetInt(lp, value);
                    window.Attributes = lp;
                    result = true;
                }
                catch (System.Exception)
                {

                }
            }
            return result;
        }

        /// <summary>
        /// Looks up a vendor LayoutParams class and calls Window.setExtraFlags(value, mask) through
        /// reflection. Passing the flag as both value and mask sets it, and passing 0 with the flag
        /// as mask clears it. It returns false if the class or method is absent.
        /// </summary>
        public static bool MIUISetStatusBarLightMode(Android.Views.Window window, bool dark)
        {
            bool result = false;
            if (window != null)
            {
                var clazz = window.Class;
                try
                {
                    var layoutParams = Java.Lang.Class.ForName("android.view.MiuiWindowManager$LayoutParams");
                    var field = layoutParams.GetField("EXTRA_FLAG_STATUS_BAR_DARK_MODE");
                    var darkModeFlag = field.GetInt(layoutParams);
                    var setExtraFlags = clazz.GetMethod("setExtraFlags", Java.Lang.Integer.Type, Java.Lang.Integer.Type);

                    if (dark)
                        setExtraFlags.Invoke(window, darkModeFlag, darkModeFlag);
                    else
                        setExtraFlags.Invoke(window, 0, darkModeFlag);
                    result = true;
                }
                catch (Exception)
                {

                }

            }

            return result;
        }

        /// <summary>
        /// Tries each light-status-bar method in turn and returns a code for the one that worked. 1
        /// and 2 are the reflection methods, 3 is the platform LightStatusBar flag on API 23+, and
        /// 0 means none worked or the API level is below KitKat. The code is meant for the
        /// StatusBarLightMode and StatusBarDarkMode overloads that take a type.
        /// </summary>
        public static int StatusBarLightMode(Android.App.Activity activity)
        {
            int result = 0;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {

                if (MIUISetStatusBarLightMode(activity.Window, true))
                {
                    result = 1;
                }
                else if (FlymeSetStatusBarLightMode(activity.Window, true))
                {
                    result = 2;
                }
                else if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                    result = 3;
                }
            }
            return result;
        }

        public static void StatusBarLightMode(Android.App.Activity activity, int type)
        {
            if (type == 1)
            {
                MIUISetStatusBarLightMode(activity.Window, true);
            }
            else if (type == 2)
            {
                FlymeSetStatusBarLightMode(activity.Window, true);
            }
            else if (type == 3)
            {
                // Unlike detection, this also keeps LayoutFullscreen so content still draws under
                // the status bar.
                activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.LightStatusBar | SystemUiFlags.LayoutFullscreen);
            }
        }

        public static void StatusBarDarkMode(Android.App.Activity activity, int type)
        {
            if (type == 1)
            {
                MIUISetStatusBarLightMode(activity.Window, false);
            }
            else if (type == 2)
            {
                FlymeSetStatusBarLightMode(activity.Window, false);
            }
            else if (type == 3)
            {
                // Replaces every system UI flag, including any fullscreen layout flags set
                // earlier.
                activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.Visible;
            }
        }

        public static void SetStatusBarTransparent(Android.App.Activity activity)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
            {
                return;
            }
            Android.Views.Window window = activity.Window;
            //5.0以上系统状态栏透明
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                window.ClearFlags(Android.Views.WindowManagerFlags.TranslucentStatus);
                window.AddFlags(Android.Views.WindowManagerFlags.DrawsSystemBarBackgrounds);
                // LayoutFullscreen with LayoutStable lets content draw under the now transparent
                // status bar. The existing visibility flags are OR-ed in so they are kept.
                var systemUiVisibility = window.DecorView.SystemUiVisibility | (StatusBarVisibility)(SystemUiFlags.LayoutFullscreen | SystemUiFlags.LayoutStable);
                window.DecorView.SystemUiVisibility = systemUiVisibility;
                window.SetStatusBarColor(Android.Graphics.Color.Transparent);//设置透明
            }
            else
            {
                window.AddFlags(Android.Views.WindowManagerFlags.TranslucentStatus);//设置透明状态栏,这样才能让 ContentView 向上
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Both SDKs get every activity result. Each is only forwarded once its flag has been
            // set elsewhere.
            if (IsWeiboInitialized)
                WebEventHandler.Weibo.AuthorizeCallback(requestCode, (int)resultCode, data);

            if (IsTencentInitialized)
                Tencent.OnActivityResultData(requestCode, (int)resultCode, data, this);

            if (requestCode == FILECHOOSER_RESULTCODE)
            {
                // A cancelled pick, or one with no data, sends null to the page's file chooser.
                // The callback is cleared afterwards so one chooser request is answered only once.
                Android.Net.Uri result = data == null || resultCode != Result.Ok ? null : data.Data;
                if (_handler.FileChooserCallback != null)
                {
                    _handler.FileChooserCallback.OnReceiveValue(result == null ? null : new Android.Net.Uri[] { result });
                    _handler.FileChooserCallback = null;
                }
            }
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // _createMenu is installed by ShowButton or HideButton, and their
            // InvalidateOptionsMenu call brings the menu back here to be rebuilt. Until one of
            // them runs, the default menu is used.
            if (_createMenu != null)
            {
                _createMenu(menu);
                return true;
            }
            return base.OnPrepareOptionsMenu(menu);
        }

        public void SetTitle(string title)
        {
            // ShowTitle sets the logo and blanks the toolbar's own title, so the text only appears
            // in _titleText. An empty title leaves the previous text in place.
            ShowTitle();
            if (!string.IsNullOrEmpty(title) && _titleText != null)
            {
                _titleText.Text = title;
            }
        }

        public void SetToolbarColor(string color)
        {
            // An empty color means white, and an unparsable one means black. The same color fills
            // the toolbar, the root, both system bars and BackgroundColor.
            var realColor = Android.Graphics.Color.White;
            try
            {
                if (!string.IsNullOrEmpty(color))
                    realColor = Android.Graphics.Color.ParseColor(color);
            }
            catch (System.Exception)
            {
                realColor = Android.Graphics.Color.ParseColor("#000000");
            }

            _toolbar.SetBackgroundColor(realColor);
            _root.SetBackgroundColor(realColor);
            this.Window.SetStatusBarColor(realColor);
            this.Window.SetNavigationBarColor(realColor);
            this.BackgroundColor = realColor;
        }

        public void ShowToolbar()
        {
            _toolbar.Visibility = ViewStates.Visible;
            // Toolbar Height is 0 until the view has been laid out, so a call made just after it
            // becomes visible passes 0.
            if (_listener != null) _listener.ToolBarHeight = _toolbar.Height;
        }

        public void HideToolbar()
        {
            _toolbar.Visibility = ViewStates.Gone;
            if (_listener != null) _listener.ToolBarHeight = 0;
        }

        public void ShowAddButton()
        {

        }

        public void ShowShareButton()
        {

        }

        public void ShowSearchButton()
        {

        }

        public void ShowPublishButton()
        {
        }

        public void HideButton()
        {
            // Each rebuild clears the menu. Because _menuAction keeps its last value, a custom
            // button shown earlier stays inactive only because it is no longer in the menu.
            _createMenu = (m) =>
            {
                m.Clear();
            };

            this.InvalidateOptionsMenu();
        }

        public void ShowButton(string name, string icon, string action)
        {
            _createMenu = (m) =>
            {
                m.Clear();
                // A new item replaces the previous one on every rebuild. Its icon is loaded from a
                // file in CachePath, and a click runs the action string as JavaScript through
                // OnMenuItemClick.
                _customButton = m.Add(name);
                _menuAction = action;
                if (!string.IsNullOrEmpty(icon))
                {
                    String filename = System.IO.Path.Combine(WebEventHandlerBase.CachePath, icon);
                    var imgDrawable = Android.Graphics.Drawables.Drawable.CreateFromPath(filename);
                    _customButton.SetIcon(imgDrawable);
                }
                _customButton.SetShowAsAction(ShowAsAction.Always);
                _customButton.SetOnMenuItemClickListener(this);
            };

            this.InvalidateOptionsMenu();
        }

        public void ShowMenu()
        {
        }

        public void HideMenu()
        {
        }

        public void ToggleMenu()
        {
        }

        public void GoHome()
        {
            var intent = new Intent();
            intent.SetClass(this, this.Class);
            // ClearTop with this same class closes every activity stacked above an existing
            // instance of it. That returns the user to the earlier page instead of stacking a new
            // home.
            intent.SetFlags(Android.Content.ActivityFlags.ClearTop);
            this.StartActivity(intent);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Saves the WebView's back/forward history with the activity state, and
            // OnRestoreInstanceState puts it back.
            _webView.SaveState(outState);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            _webView.RestoreState(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();
            WebEventHandler.CurrentActivity = this;
            // Pending reloads and scripts are requested through static fields, for example by a
            // page opened on top of this one. Each is cleared once it has been used, so it runs on
            // the next resume only.
            _handler.CurrentUrl = _webView.Url;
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
                if (_handler.IsLoading)
                {
                    // While a page is still loading, the script waits for load completion. The
                    // inner check stops it from running twice if several handlers were added. The
                    // handlers themselves are never removed.
                    _handler.OnLoadCompleted += (s, u) =>
                    {
                        if (!string.IsNullOrEmpty(WebEventHandlerBase.JavaScript))
                        {
                            _handler.RunJavascript(WebEventHandlerBase.JavaScript);
                            WebEventHandlerBase.JavaScript = string.Empty;
                        }
                    };
                }
                else
                {
                    _handler.RunJavascript(WebEventHandlerBase.JavaScript);
                    WebEventHandlerBase.JavaScript = string.Empty;
                }
            }
        }
        protected override void OnDestroy()
        {
            // The flag is set before base.OnDestroy so anything checking it during teardown
            // already sees it.
            this.IsBeingDismissed = true;
            base.OnDestroy();
        }

        public void OpenUrlInNewWindow(string url, OpenDirection direction)
        {
            var intent = new Intent();
            intent.PutExtra("url", url);
            intent.SetClass(this, this.Class);
            // "nav=no" hides the toolbar without the slide animation (-1). A bottom open hides it
            // and slides up (0). Otherwise the toolbar is shown (1). Finish reads the same value
            // to choose the exit animation.
            if (url.Contains("nav=no"))
                intent.PutExtra("showtoolbar", -1);
            else if (direction == OpenDirection.Bottom)
                intent.PutExtra("showtoolbar", 0);
            else
                intent.PutExtra("showtoolbar", 1);

            this.StartActivity(intent);
            if (direction == OpenDirection.Bottom)
            {
                this.OverridePendingTransition(Resource.Animation.PushBottomIn, 0);
            }
        }

        public override void Finish()
        {
            base.Finish();
            if (showtoolbar == 0)
            {
                this.OverridePendingTransition(0, Resource.Animation.PushBottomOut);
            }
        }

        public void LoadUrl(string url, bool newWindow, OpenDirection direction = OpenDirection.Right)
        {
            if (newWindow)
            {
                OpenUrlInNewWindow(url, direction);
            }
            else
            {
                // The load in progress is stopped so its completion events do not mix with the new
                // page.
                _webView.StopLoading();
                _webView.LoadUrl(url);
            }
        }

        public void Reload()
        {
            // true also clears the disk cache, so the reload fetches everything again.
            _webView.ClearCache(true);
            _webView.Reload();
        }

        public void LoadHtml(string html, string url, bool newWindow, OpenDirection direction = OpenDirection.Right)
        {
            if (newWindow)
            {
                // The new instance takes the html branch of OnCreate and uses url as the base URL.
                var intent = new Intent();
                intent.PutExtra("html", html);
                intent.PutExtra("url", url);
                intent.SetClass(this, this.Class);
                this.StartActivity(intent);
            }
            else
            {
                _webView.StopLoading();
                _webView.LoadDataWithBaseURL(url, html, "text/html", "UTF-8", null);
            }
        }

        public void LoadCompleted()
        {
            _progress.Visibility = ViewStates.Gone;
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            this.RunOnUiThread(action);
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            if (!string.IsNullOrEmpty(_menuAction))
            {
                this.RunJavascript(_menuAction, null);
                return true;
            }
            return false;
        }

        public void RunJavascript(string action, JavascriptResultHandler handler)
        {
            var callback = new WebEventHandler.JavascriptCallback();
            // The handler only gets a result on KitKat and later. The "javascript:" URL fallback
            // returns nothing, so handler is never called there.
            callback.OnValueReceived += (v) => { handler?.Invoke(v.ToString()); };
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat)
            {
                _webView.EvaluateJavascript(action, callback);
            }
            else
            {
                _webView.LoadUrl("javascript:" + action);
            }
        }

        DateTime _lastBackPressed;

        /// <summary>
        /// Back moves through the WebView history first. On the root activity, two presses within 2
        /// seconds close it: a press at 0 s shows the toast, and another at 1.5 s finishes, while
        /// one at 3 s shows the toast again. _lastBackPressed starts at DateTime.MinValue, so the
        /// first press always shows the toast.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_webView.CanGoBack())
            {
                _webView.GoBack();
            }
            else
            {
                if (this.IsTaskRoot)
                {
                    if (DateTime.Now - _lastBackPressed < TimeSpan.FromSeconds(2))
                    {
                        this.Finish();
                    }
                    else
                    {
                        Toast.MakeText(this, "再按一次退出程序", ToastLength.Short).Show();
                        _lastBackPressed = DateTime.Now;
                    }
                }
                else
                {
                    base.OnBackPressed();
                }
            }
        }

        public void CheckPermission(string permission)
        {
            if (ContextCompat.CheckSelfPermission(this, permission) != Android.Content.PM.Permission.Granted)
            {
                // Uses request code 1. No result handler for permissions is declared in this
                // class.
                this.RequestPermissions(new string[] { permission }, 1);
            }
        }

        public void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength)
        {
            // Only image downloads are handled, and they are passed to SaveImage. Other MIME types
            // are ignored.
            if (_handler != null && mimetype.StartsWith("image"))
                _handler.SaveImage(url);
        }

        #region 分享回调

        public void OnCancel()
        {
            _handler.OnCancel();
        }
        public void OnComplete(Java.Lang.Object p0)
        {
            _handler.OnComplete(p0);
        }
        public void OnError(Com.Tencent.Tauth.UiError p0)
        {
            _handler.OnError(p0);
        }
        public void OnComplete(Oauth2AccessToken p0)
        {
            // The token goes to the static WebEventHandler.Current and not to this activity's
            // _handler.
            WebEventHandler.Current.OnComplete(p0);
        }
        public void OnError(Com.Sina.Weibo.Sdk.Common.UiError p0)
        {
            // JsonConvert turns the message into a quoted and escaped JavaScript string. For
            // example, abc becomes toastMessage("abc").
            _handler.RunJavascript(string.Format("toastMessage({0})", JsonConvert.SerializeObject(p0.ErrorMessage)));
        }

        #endregion
        string IWebWindow.Title { get => Title; set => Title = value; }
        public Android.Graphics.Color BackgroundColor { get; set; } = Android.Graphics.Color.ParseColor("#f4f4f4");

        public WebEventHandler Handler => _handler;

        public bool Reloading { get; set; }

        public bool IsBeingDismissed { get; set; }

        public string CurrentUrl => _webView.Url;

        public bool IsWeiboInitialized { get; set; }

        public bool IsTencentInitialized { get; set; }
        public int ShowToolBar { get { return showtoolbar; } }

        private IMenuItem _customButton;

        private string _menuAction;

        delegate void CreateMenuHandler(IMenu menu);

        private CreateMenuHandler _createMenu;
    }

    /// <summary>
    /// Resizes one view, normally the WebView, whenever the window's visible height changes. The
    /// view shrinks above the soft keyboard while it is open, and it leaves room for the toolbar or
    /// tab bar and the navigation bar otherwise.
    /// </summary>
    public class OnGlobalLayoutListener : Java.Lang.Object, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private int _previousUsableHeight;

        private View _child;

        /// <summary>
        /// This is the child's own LayoutParams object, so changing Height and calling
        /// RequestLayout resizes the child.
        /// </summary>
        private ViewGroup.LayoutParams _frameLayoutParams;

        /// <summary>
        /// Heights in pixels, set by the activity. A ToolBarHeight of 0 means no toolbar.
        /// </summary>
        public int ToolBarHeight { get; set; }

        public int TabBarHeight { get; set; }

        public OnGlobalLayoutListener(View child)
        {
            _child = child;
            _frameLayoutParams = child.LayoutParameters;
        }

        public void OnGlobalLayout()
        {
            ResizeChild();
        }

        private void ResizeChild()
        {
            int usableHeightNow = ComputeUsableHeight();
            // _previousUsableHeight starts at 0, so the first layout pass always resizes. After
            // that, layout passes with an unchanged visible height are skipped, which keeps
            // RequestLayout from looping.
            if (usableHeightNow != _previousUsableHeight)
            {
                int rootViewHeight = _child.RootView.Height;
                int heightDifference = rootViewHeight - usableHeightNow;
                int statusBarHeight = WindowUtility.GetStatusBarHeight(_child.Context);
                int softNavigationBarHeight = WindowUtility.GetNavigationBarHeightIfRoom(_child.Context);

                // A hidden area taller than a quarter of the root is treated as the open keyboard.
                // For example, a root of 2000 with 1200 visible gives a difference of 800, which
                // is over 500. With ToolBarHeight 168 the height becomes 2000 - 800 - 168 = 1032.
                if (heightDifference > (rootViewHeight / 4))
                {
                    if (ToolBarHeight == 0)
                    {
                        _frameLayoutParams.Height = rootViewHeight - heightDifference + statusBarHeight;
                    }
                    else
                    {
                        _frameLayoutParams.Height = rootViewHeight - heightDifference - ToolBarHeight;
                    }
                }
                else
                {
                    if (ToolBarHeight == 0)
                    {
                        // With the keyboard closed, the navigation bar and any tab or tool bar are
                        // taken off the root height. For example, 2000 - 120 - 0 = 1880 without a
                        // toolbar. With a toolbar of 168 and a status bar of 60, it is 2000 - 120
                        // - 168 - 60 = 1652.
                        _frameLayoutParams.Height = rootViewHeight - softNavigationBarHeight - TabBarHeight;
                    }
                    else
                    {
                        _frameLayoutParams.Height = rootViewHeight - softNavigationBarHeight - ToolBarHeight - statusBarHeight;
                    }
                }

                _child.RequestLayout();
                _previousUsableHeight = usableHeightNow;
            }
        }

        private int ComputeUsableHeight()
        {
            Android.Graphics.Rect rect = new Android.Graphics.Rect();
            // The visible display frame excludes whatever the keyboard and system bars cover, so
            // its height shrinks when the keyboard opens.
            _child.GetWindowVisibleDisplayFrame(rect);
            return rect.Bottom - rect.Top;
        }
    }
}
