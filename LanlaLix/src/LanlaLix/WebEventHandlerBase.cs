/*
 * Bridges a hybrid web app to the native host: URLs under the configured Scheme are served from an
 * on-device cache, forwarded to remote proxies, or turned into calls on methods tagged with
 * HybridMethod/HybridView, found by reflection. HandleRedirect rewrites or intercepts navigations
 * using regex rules from scheme.json. LoadCompleted injects scripts after pages load. Navigation
 * is tracked in a static History stack and in _currentUrl. Scheme, Host, Config, Schemes, Proxies
 * and History are static and shared by every instance. UnpackAssets or CheckUpdate must fill the
 * cache before ReloadData reads data/scheme.json and data/config.json, and ReloadData must run
 * before any method that uses Scheme or Host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Android.App;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using net.draleto.HUpdate;

namespace LanlaLix {
    /// <summary>
    /// Abstract base for a platform web view. Subclasses supply rendering, UI chrome, cookies,
    /// login and threading. This class holds the routing and navigation rules.
    /// </summary>
    public abstract class WebEventHandlerBase {

        /// <summary>
        /// Load events are raised by LoadStarted, LoadCompleted and LoadFailed after those methods
        /// update IsLoading.
        /// </summary>
        public delegate void LoadUrlHandler(object sender, string url);
        public event LoadUrlHandler OnLoadStarted;
        public event LoadUrlHandler OnLoadCompleted;
        public event LoadUrlHandler OnLoadFailed;

        public delegate void JavascriptHandler(string javascript, string result);
        public event JavascriptHandler OnJavascriptResult;

        /// <summary>
        /// URL of the page in the current window. It is set by same-window loads and by
        /// LoadMenuView. GoBack and HandleRedirect compare against it to tell a real navigation
        /// from a reload of the same page.
        /// </summary>
        protected string _currentUrl = string.Empty;
        public const string defaultToolbarColor = "#000000";
        public static string WeChatAppId = "YOUR_WECHAT_APP_ID";

        public const string WEB_REFRESH = "refresh=web";
        public const string VUE_REFRESH = "refresh=js";
        public const string NATIVE_REFRESH = "refresh=native";
        public const string LITE_VERSION = "2";
        public const string QQ_APPID = "YOUR_QQ_APP_ID";
        public const string QQ_SCOPE = "get_simple_userinfo";
        public const string WEIBO_APPID = "YOUR_WEIBO_APP_ID";
        public const string WEIBO_REDIRECT = "https://api.weibo.com/oauth2/default.html";

        /// <summary>
        /// Each rule is (regex pattern, string.Format replacement, cached script path). Rules with
        /// a script are used only by LoadCompleted for injection. Rules without one are used only
        /// by HandleRedirect for rewriting.
        /// </summary>
        public static List<Tuple<string, string, string>> Schemes = new List<Tuple<string, string, string>>();

        /// <summary>
        /// Maps a proxy name to a remote base URL, filled from the "proxies" object in config.json.
        /// HandleRequest forwards any URL beginning with Scheme + name + "_proxy" to that base.
        /// </summary>
        public static Dictionary<string, string> Proxies { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Returns null when the file is absent, because LoadLocalFileStream returns null and
        /// StreamToString passes null through. A using block on a null stream is allowed.
        /// </summary>
        public static string LoadLocalFile(string path) {
            using (var stream = LoadLocalFileStream(path)) {
                return StreamToString(stream);
            }
        }

        /// <summary>
        /// Opens the file read-only; the caller owns the stream and must dispose it.
        /// </summary>
        public static Stream LoadLocalFileStream(string path) {
            if (File.Exists(path))
                return new FileStream(path, FileMode.Open, FileAccess.Read);
            else return null;
        }

        /// <summary>
        /// Reads a file packaged in the app's Android assets; the caller disposes the stream.
        /// </summary>
        public static Stream LoadBundleFileStream(string path) {
            return Application.Context.Assets.Open(path);
        }

        private static string _cachePath = null;
        /// <summary>
        /// Resolves the app cache directory once, creates it if needed, and reuses the stored
        /// string on every later call.
        /// </summary>
        public static string CachePath {
            get {
                if (_cachePath == null) {
                    _cachePath = Application.Context.CacheDir.AbsolutePath;
                    if (!Directory.Exists(_cachePath)) Directory.CreateDirectory(_cachePath);
                }
                return _cachePath;
            }
        }

        /// <summary>
        /// A path that resolves outside the cache through ".." or an absolute path returns null
        /// instead of a stream. Path.Combine returns an absolute argument unchanged, and
        /// IsInsideCache then rejects it.
        /// </summary>
        public static Stream LoadCachedFileStream(string path) {
            path = Path.Combine(CachePath, path);
            if (!IsInsideCache(path)) return null;
            return LoadLocalFileStream(path);
        }

        /// <summary>
        /// Concatenates without a separator, so the argument must begin with one. For example,
        /// CachePath "/c" plus "/a.js" gives "/c/a.js". Without the leading separator the result
        /// would be "/ca.js", which IsInsideCache rejects.
        /// </summary>
        public virtual bool CachedFileExists(string path) {
            path = CachePath + path;
            return IsInsideCache(path) && File.Exists(path);
        }

        private static bool IsInsideCache(string path) {
            // A trailing separator is added to the base so that a sibling folder such as "/cache2"
            // does not pass as being inside "/cache".
            var basePath = Path.GetFullPath(CachePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        /// <summary>
        /// Plain GET with the local Scheme as Referer. The caller must dispose the response.
        /// GetResponse throws WebException on error statuses.
        /// </summary>
        public static WebResponse LoadRemoteUrl(string url) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Referer = Scheme;
            return request.GetResponse();
        }

        private static void LoadSchemes() {
            // Clears the list first, so a missing scheme.json leaves no rules at all. Each array
            // element must carry the pattern, replace and inject keys; a missing key makes
            // ToString throw on null.
            Schemes.Clear();
            string json = StreamToString(LoadCachedFileStream("data/scheme.json"));
            if (!String.IsNullOrEmpty(json)) {
                var data = (JArray)JsonConvert.DeserializeObject(json);
                foreach (var item in data) {
                    Tuple<string, string, string> prop = new Tuple<string, string, string>(
                        item["pattern"].ToString(),
                        item["replace"].ToString(),
                        item["inject"].ToString()
                    );
                    Schemes.Add(prop);
                }
            }
        }

        /// <summary>
        /// If config.json is missing, the previous Config, Host and Scheme stay as they were.
        /// hostUrl and schemeUrl are required. Proxies is replaced only when a "proxies" object is
        /// present.
        /// </summary>
        private static void LoadConfig() {
            string json = StreamToString(LoadCachedFileStream("data/config.json"));
            if (!String.IsNullOrEmpty(json)) {
                var data = (JObject)JsonConvert.DeserializeObject(json);
                Config = data;
                Host = data["hostUrl"].ToString();
                Scheme = data["schemeUrl"].ToString();

                var proxies = (JObject)data["proxies"];
                if (proxies != null) {
                    var props = proxies.Properties();
                    Proxies.Clear();
                    foreach (var prop in props) Proxies.Add(prop.Name, prop.Value.ToString());
                }
            }
        }

        public static JObject Config { get; set; }
        public static string Host { get; set; }
        public static string Scheme { get; set; }

        public static string homeUrl => $"{Scheme}index.html";
        public static string guideUrl => $"{Scheme}index.html";
        public static string loginUrl => $"{Scheme}login.html";
        public static string menuUrl => $"{Scheme}menu.html";

        /// <summary>
        /// Flags shared with the platform layer. For example, ReloadMenu sets NeedReloadMenu for
        /// the host to act on later.
        /// </summary>
        public static bool NeedReload { get; set; }
        public static bool IsWeChatLogin { get; set; }
        public static string ReloadUrl { get; set; }
        public static bool NeedReloadMenu { get; set; }
        public static string JavaScript { get; set; }
        public bool IsLoading { get; set; }
        public bool IsMenu { get; set; }

        private int _uploadIndex { get; set; }

        /// <summary>
        /// Static stack of URLs opened in new windows, shared by all instances. LoadUrl and
        /// LoadString push onto it; GoBack pops from it.
        /// </summary>
        public static Stack<string> History = new Stack<string>();

        public abstract string LocalScheme { get; }

        /// <summary>
        /// Both files are read from the cache folder, so call this only after UnpackAssets or
        /// CheckUpdate has written them.
        /// </summary>
        public static void ReloadData() {
            LoadSchemes();
            LoadConfig();
        }

        /// <summary>
        /// Any exception, such as a missing directory or no permission, is swallowed and reported
        /// as false.
        /// </summary>
        public virtual bool SaveLocalFile(string path, string data) {
            try {
                File.WriteAllText(path, data);
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// Copies in 1 KB chunks until Read returns 0. FileMode.Create truncates any existing file.
        /// Unlike SaveLocalFile, exceptions propagate. The source stream is left open.
        /// </summary>
        public virtual bool SaveLocalFileStream(string path, Stream data) {
            using (var stream = new FileStream(path, FileMode.Create)) {
                var bufferSize = 1024;
                var buffer = new byte[bufferSize];
                var read = data.Read(buffer, 0, bufferSize);
                stream.Write(buffer, 0, read);
                while (read > 0) {
                    read = data.Read(buffer, 0, bufferSize);
                    stream.Write(buffer, 0, read);
                }
                return true;
            }
        }

        /// <summary>
        /// Records navigation only; the subclass renders the HTML. A new window is pushed to
        /// History only when a URL is given. A same-window load sets _currentUrl even if the URL is
        /// empty.
        /// </summary>
        public virtual void LoadString(string html, string url, bool newWindow = true, OpenDirection direction = OpenDirection.Right) {
            if (!string.IsNullOrEmpty(url) & newWindow) {
                History.Push(url);
                HideMenu();
            }
            if (!newWindow) _currentUrl = url;
        }

        /// <summary>
        /// New windows are pushed onto History and hide the menu. Same-window loads replace
        /// _currentUrl instead. Overrides are expected to call this before navigating.
        /// </summary>
        public virtual void LoadUrl(string url, bool newWindow = true, OpenDirection direction = OpenDirection.Right) {
            if (newWindow) {
                History.Push(url);
                HideMenu();
            }
            else {
                _currentUrl = url;
            }
        }

        /// <summary>
        /// Runs the script of every injection rule whose pattern matches the finished URL, in list
        /// order. The script is read from the cache on each call, and only then are the subscribers
        /// notified.
        /// </summary>
        public virtual void LoadCompleted(object sender, string url) {
            IsLoading = false;
            foreach (var item in Schemes) {
                if (!string.IsNullOrEmpty(item.Item3)) {
                    var pattern = new Regex(item.Item1);
                    var match = pattern.Match(url);
                    if (match.Success) {
                        var js = StreamToString(LoadCachedFileStream(item.Item3));
                        RunJavascript(js);
                    }
                }
            }

            if (OnLoadCompleted != null) OnLoadCompleted.Invoke(sender, url);
        }

        /// <summary>
        /// Hides any page-specific button before listeners run, so a button from the previous page
        /// does not carry over.
        /// </summary>
        public virtual void LoadStarted(object sender, string url) {
            IsLoading = true;
            HideButton();
            if (OnLoadStarted != null) OnLoadStarted.Invoke(sender, url);
        }

        public virtual void LoadFailed(object sender, string url) {
            IsLoading = false;
            if (OnLoadFailed != null) OnLoadFailed.Invoke(sender, url);
            var loadUrl = $"{Scheme}error.html?url=" + WebUtility.UrlEncode(url);
            LoadUrl(loadUrl, false, OpenDirection.Right);
        }

        public virtual void JavascriptResult(string javascript, string result) {
            if (OnJavascriptResult != null) OnJavascriptResult.Invoke(javascript, result);
        }

        public abstract void LoadMenuHtml(string html, string url);
        public abstract void LoadMenuUrl(string url);

        /// <summary>
        /// HybridView methods run synchronously in HandleRequest, and their string result becomes
        /// the response body. HybridMethod methods are posted to the main thread. HandleRequest
        /// matches names case-insensitively; HandleRedirect matches them exactly.
        /// </summary>
        [HybridView("model")]
        public abstract string Model();

        [HybridView("version")]
        public abstract string Version();

        [HybridMethod("showMenu")]
        public abstract void ShowMenu();

        [HybridMethod("hideMenu")]
        public abstract void HideMenu();

        [HybridMethod("toggleMenu")]
        public abstract void ToggleMenu();

        [HybridMethod("showNavigation")]
        public abstract void ShowNavigation();

        [HybridMethod("showTabBar")]
        public abstract void ShowTabBar();

        [HybridMethod("showBadge")]
        public abstract void ShowBadge(string value, string index);

        [HybridMethod("switchTab")]
        public abstract void SwitchTab(string index, string reload);

        [HybridMethod("setNavigationColor")]
        public abstract void SetNavigationColor(string color);

        [HybridMethod("hideNavigation")]
        public abstract void HideNavigation();

        [HybridMethod("hideTabBar")]
        public abstract void HideTabBar();

        [HybridMethod("showButton")]
        public abstract void ShowButton(string name, string icon, string action);

        [HybridMethod("hideButton")]
        public abstract void HideButton();

        [HybridMethod("refresh")]
        public abstract void Refresh();

        public abstract void RunJavascript(string javascript);

        [HybridMethod("showMessage")]
        public abstract void ShowMessageBox(string message, string title);

        [HybridMethod("setValueForKey")]
        public abstract void SetValueForKey(string value, string key);

        [HybridView("getValueForKey")]
        public abstract string GetValueForKey(string key);

        [HybridView("isWeChatInstalled")]
        public abstract string IsWeChatInstalled();

        [HybridView("getLocation")]
        public abstract string GetLocation();

        [HybridMethod("finishLoading")]
        public abstract void FinishLoading();

        /// <summary>
        /// Logging out clears cookies through the subclass.
        /// </summary>
        [HybridMethod("logout")]
        public virtual void LoggedOut() {
            ClearCookie();
        }

        /// <summary>
        /// Reloads in the same window, so History is not changed.
        /// </summary>
        [HybridMethod("reload")]
        public virtual void Reload(string url) {
            LoadUrl(url, false, OpenDirection.Right);
        }

        /// <summary>
        /// Only sets the flag; the platform layer rebuilds the menu when it checks NeedReloadMenu.
        /// </summary>
        [HybridMethod("reloadMenu")]
        public virtual void ReloadMenu() {
            NeedReloadMenu = true;
        }
        /// <summary>
        /// The arguments are not forwarded; the page's own shareContent function supplies the
        /// content.
        /// </summary>
        [HybridMethod("openShare")]
        public virtual void OpenShare(string title, string url, string image, string target) {
            RunJavascript("window.shareContent()");
        }

        [HybridMethod("showKeyboard")]
        public virtual void ShowKeyboard() { }

        [HybridMethod("hidenKeyboard")]
        public virtual void HidenKeyboard() { }

        [HybridMethod("goHome")]
        public abstract void GoHome(string url = "");

        [HybridMethod("open")]
        public abstract void OpenInWindow(string url = "", string html = "");

        public virtual void OpenPublish() {
            RunJavascript("clickPublishBtn()");
        }

        [HybridMethod("setTitle")]
        public abstract void SetTitle(string title);

        public void ScrollToTop() {
            RunJavascript("scrollToTop()");
        }

        /// <summary>
        /// Pops entries until one differs from the current URL, or the stack empties, then routes
        /// it through HandleRedirect so rewrite rules apply. For example, with History [A, B, C]
        /// and current C, it pops C and then B, and redirects to B. If only the current URL was
        /// stacked, that same URL is redirected.
        /// </summary>
        [HybridMethod("goBack")]
        public virtual void GoBack(string refresh = "false", string js = "") {
            if (History.Count > 0) {
                var prev = History.Pop();
                while (prev == _currentUrl && History.Count > 0) {
                    prev = History.Pop();
                }

                HandleRedirect(prev);
            }
        }

        /// <summary>
        /// Compares case-insensitively. Any value other than "qq" or "weibo" goes to the third
        /// provider. A null target throws at ToLower.
        /// </summary>
        [HybridMethod("loginWith")]
        public virtual void LoginWith(string target) {
            if (target.ToLower() == "qq") {
                LoginWithQQ();
            }
            else if (target.ToLower() == "weibo") {
                LoginWithWeibo();
            }
            else {
                LoginWithWeChat();
            }
        }

        protected abstract void LoginWithWeChat();
        protected abstract void LoginWithWeibo();
        protected abstract void LoginWithQQ();

        [HybridMethod("temp")]
        public void GetTempImage(string id) {
        }
        public virtual void RequestWebViewFocus() { }

        /// <summary>
        /// The scanner runs continuously, but the first result pauses analysis and cancels it, so
        /// only one result is delivered. The callback may arrive off the UI thread, which is why
        /// OnScannerResult posts its work.
        /// </summary>
        [HybridMethod("scanner")]
        public virtual void OpenScanner() {
            var scanner = new ZXing.Mobile.MobileBarcodeScanner();
            scanner.CancelButtonText = "退出";
            scanner.FlashButtonText = "开灯";
            scanner.ScanContinuously(result => {
                scanner.PauseAnalysis();
                scanner.Cancel();
                OnScannerResult(result.Text);
            });
        }

        /// <summary>
        /// A scanned value that begins with Host opens as a new window. Anything else is shown as a
        /// toast inside a single-quoted JS literal. Backslashes are escaped first so the later
        /// escapes are not doubled; for example, it's becomes it\'s.
        /// </summary>
        public virtual void OnScannerResult(string data) {
            PostToMainThread(() => {
                if (data.StartsWith(Host)) {
                    LoadUrl(data);
                }
                else {
                    var escaped = (data ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
                    RunJavascript($"toastMessage('未识别数据: {escaped}')");
                }
            });
        }

        /// <summary>
        /// Passes the hash and index to the page's finishUpload as two quoted string arguments.
        /// </summary>
        public virtual void OnFileUploaded(string hash, int index) {
            RunJavascript($"finishUpload('{hash}','{index}')");
        }

        public virtual void OnFileSelected(string name) {
            // JsonConvert.ToString with a single-quote delimiter yields an escaped JS string
            // literal; for example, a'b becomes 'a\'b'.
            RunJavascript($"appendImage({JsonConvert.ToString(name ?? string.Empty, '\'')})");
        }

        public virtual void OnLoggedInWith(string code, string type) {
            RunJavascript($"onExternalLogin('{code}','{type}')");
        }

        /// <summary>
        /// Reads the private fields m_domainTable and m_list of CookieContainer through reflection,
        /// so it depends on the runtime's internal layout. Each domain entry holds a SortedList of
        /// per-path CookieCollections. If a field name differs, InvokeMember throws
        /// MissingFieldException.
        /// </summary>
        public static List<Cookie> GetAllCookies(CookieContainer cc) {
            List<Cookie> lstCookies = new List<Cookie>();

            Hashtable table = (Hashtable)cc.GetType().InvokeMember("m_domainTable",
                BindingFlags.NonPublic |
                         BindingFlags.GetField |
                         BindingFlags.Instance,
                null,
                cc,
                new object[] { });

            foreach (object pathList in table.Values) {
                SortedList lstCookieCol = (SortedList)pathList.GetType().InvokeMember("m_list",
                    BindingFlags.NonPublic |
                             BindingFlags.GetField |
                             BindingFlags.Instance,
                    null,
                    pathList,
                    new object[] { });
                foreach (CookieCollection colCookies in lstCookieCol.Values)
                    foreach (Cookie c in colCookies) lstCookies.Add(c);
            }
            return lstCookies;
        }


        /// <summary>
        /// Splits only on the first '=' of each pair, so values containing '=' stay whole. For
        /// example, "a=1; b=x=y; c" gives a=1, b=x=y and c with an empty value. Every cookie gets
        /// path "/" and the given domain.
        /// </summary>
        public CookieCollection ConvertCookie(String cookie, String domain) {
            CookieCollection cc = new CookieCollection();
            if (!string.IsNullOrEmpty(cookie)) {
                // Match every name-value pair - there will typically be several in a single string
                var nameValuePair = cookie.Split(';');
                foreach (var item in nameValuePair) {
                    var data = item.Split(new[] { '=' }, 2);
                    var d = data[0].Trim();
                    if (!string.IsNullOrEmpty(d)) {
                        // Split the name-value pair into its two components - name and value, obviously
                        if (data.Length > 1) {
                            // Commas are replaced with spaces because the Cookie constructor
                            // rejects unquoted commas in values.
                            cc.Add(new Cookie(d, data[1].Trim().Replace(',', ' '), @"/", domain));
                        }
                        else {
                            cc.Add(new Cookie(d, string.Empty, @"/", domain));
                        }
                    }
                }
            }
            return cc;
        }

        public abstract void SetCookie(Cookie cookie);
        public abstract string GetCookie(string domain);
        public abstract void ClearCookie();

        /// <summary>
        /// The guide opens in the same window with the navigation bar hidden, so it adds nothing to
        /// History.
        /// </summary>
        public void LoadGuideView() {
            HideNavigation();
            LoadUrl(guideUrl, false, OpenDirection.Right);
        }

        public void LoadMenuView() {
            // _currentUrl is set before loading so that later HandleRedirect calls compare against
            // the menu page.
            _currentUrl = menuUrl;
            LoadMenuUrl(menuUrl);
        }

        [HybridMethod("unlockRotate")]
        public abstract void UnlockRotate();

        [HybridMethod("resetRotate")]
        public abstract void ResetRotate();

        [HybridMethod("upload")]
        public abstract void UploadFile();

        /// <summary>
        /// Strips the Scheme prefix, so the URL must start with Scheme, which ShouldHandleRequest
        /// checks. The fragment is cut off first, then the query. For example,
        /// "{Scheme}setTitle?title=Hi#x" gives the name "setTitle" with title=Hi.
        /// </summary>
        public HttpResponse HandleRequest(string url) {
            var fragment = string.Empty;
            var scheme = string.Empty;
            var query = string.Empty;
            var split = url.Substring(Scheme.Length).Split('#');
            if (split.Length > 1) fragment = split[1];
            split = split[0].Split('?');
            scheme = split[0];
            var data = new NameValueCollection();
            if (split.Length > 1) {
                query = split[1];
                data = HttpUtility.ParseQueryString(query);
            }

            // Finds the first public method whose first HybridMethod-family attribute matches the
            // name. Arguments are bound by parameter name from the query string. Missing ones are
            // null, and values starting with "/" are expanded to Host URLs by GetFullPath.
            var methods = GetType().GetMethods();
            foreach (var method in methods) {
                var attrs = method.GetCustomAttributes(typeof(HybridMethodAttribute), true);
                if (attrs.Length > 0) {
                    var attr = (HybridMethodAttribute)attrs[0];
                    if (attr.Name.ToLower() == scheme.ToLower()) {
                        var param = method.GetParameters();
                        var args = new List<object>();
                        foreach (var p in param) {
                            var value = data[p.Name];
                            args.Add(GetFullPath(value));
                        }

                        // Views run on the calling thread and answer with their text as HTML; a
                        // null result gives an empty body.
                        if (attr is HybridViewAttribute) {
                            var result = method.Invoke(this, args.ToArray());
                            var res = string.Empty;
                            if (result != null) res = result.ToString();
                            return new HttpResponse() {
                                Data = StringToStream(res),
                                MimeType = "text/html",
                            };
                        }
                        else {
                            // Actions are queued on the main thread and acknowledged at once with
                            // fixed JSON. The caller never sees the method's outcome or its
                            // exceptions.
                            PostToMainThread(() => {
                                method.Invoke(this, args.ToArray());
                            });
                            return new HttpResponse() {
                                Data = StringToStream("{\"hybrid\":\"OK\"}"),
                                MimeType = "application/json",
                            };
                        }
                    }
                }
            }

            // Not a bridge name, so the path is served from the cache, with a MIME type taken from
            // its extension.
            var path = scheme;
            var stream = LoadCachedFileStream(path);
            if (stream != null) {
                return new HttpResponse() {
                    Data = stream,
                    MimeType = GetMIMEType(path),
                };
            } else {
                foreach (var proxy in Proxies) {
                    var name = string.Format("{0}{1}_{2}", Scheme, proxy.Key, "proxy");
                    if (url.StartsWith(name)) {
                        var purl = proxy.Value + url.Substring(name.Length + 1);
                        using var presp = LoadRemoteUrl(purl);
                        var s = presp.GetResponseStream();
                        // The body is buffered in memory so the remote response can be disposed by
                        // the using declaration before the stream is returned. The capacity is
                        // preset when Content-Length is known.
                        var mem = new MemoryStream(presp.ContentLength > 0 ? (int)presp.ContentLength : 0);
                        s.CopyTo(mem);
                        mem.Seek(0, SeekOrigin.Begin);
                        Console.WriteLine("Handle Proxy: {0} {1}", purl, presp.ContentType);
                        return new HttpResponse() {
                            Data = mem,
                            MimeType = presp.ContentType,
                        };
                    }
                }

                // No bridge name, cached file or proxy matched.
                return null;
            }
        }

        /// <summary>
        /// Lower-cases the extension, so ".PNG" matches. Unknown or missing extensions fall back to
        /// text/plain.
        /// </summary>
        private string GetMIMEType(string path) {
            var ext = Path.GetExtension(path).ToLower();

            switch (ext) {
                case ".htm":
                case ".html": return "text/html";
                case ".jpe":
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png":
                case ".pnz": return "image/png";
                case ".gif": return "image/gif";
                case ".js": return "text/javascript";
                case ".css": return "text/css";
                case ".mp4": return "video/mp4";
            }

            return "text/plain";
        }

        public bool ShouldHandleRequest(string url) {
            if (url.StartsWith(Scheme, StringComparison.CurrentCulture)) {
                var u = new Uri(url);
                var localPath = u.LocalPath;
                if (localPath.Contains('.') && !localPath.Contains("proxy")) {
                    var path = localPath.Substring(Scheme.Length - Host.Length);
                    if (!CachedFileExists(path))
                        return false;
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The writer is not disposed, because disposing it would close the MemoryStream. The
        /// stream is rewound so readers start at the beginning.
        /// </summary>
        public static Stream StringToStream(string data) {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream, Encoding.UTF8);

            writer.Write(data);
            writer.Flush();

            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        /// <summary>
        /// Null in gives null out. The reader takes the stream and disposes it.
        /// </summary>
        public static string StreamToString(Stream data) {
            if (data == null)
                return null;

            using (var reader = new StreamReader(data, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Two uppercase hex digits per byte; for example, {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        public static string ByteToString(byte[] bytes) {
            var hex = new StringBuilder();
            foreach (byte b in bytes) {
                hex.AppendFormat("{0:X2}", b);
            }
            return hex.ToString();
        }

        /// <summary>
        /// The base version only hides the menu; subclasses present the window.
        /// </summary>
        public virtual void ShowWindowFromBottomToTop(string url) {
            HideMenu();
        }

        /// <summary>
        /// Returns true when the navigation was handled natively and false to let the web view load
        /// it. It checks rewrite rules first, then bridge calls under Scheme that are not
        /// .html/.htm pages, then all other URLs.
        /// </summary>
        public bool HandleRedirect(string url) {
            foreach (var item in Schemes) {
                if (string.IsNullOrEmpty(item.Item3)) {
                    var pattern = new Regex(item.Item1);
                    var match = pattern.Match(url);
                    if (match.Success) {
                        var nurl = url;
                        if (!string.IsNullOrEmpty(item.Item2)) {
                            var items = new List<string>();
                            foreach (var m in match.Groups) items.Add(((Group)m).Value);
                            nurl = string.Format(item.Item2, items.ToArray());
                        }
                        // If the rewritten URL is already on top of History, GoBack runs first and
                        // pops it before LoadUrl pushes it again.
                        if (History.Count > 0 && nurl == History.Peek()) GoBack("true", "");
                        LoadUrl(nurl, true, OpenDirection.Right);
                        return true;
                    }
                }
            }

            var fragment = string.Empty;
            var scheme = string.Empty;
            var query = string.Empty;
            var split = url.Split('#');
            if (split.Length > 1) fragment = split[1];
            split = split[0].Split('?');
            scheme = split[0];

            if (scheme.StartsWith(Scheme) && !scheme.EndsWith("html") && !scheme.EndsWith("htm")) {
                scheme = scheme.Substring(Scheme.Length);
                var data = new NameValueCollection();
                if (split.Length > 1) {
                    query = split[1];
                    data = HttpUtility.ParseQueryString(query);
                }
                var methods = GetType().GetMethods();
                foreach (var method in methods) {
                    var attrs = method.GetCustomAttributes(typeof(HybridMethodAttribute), true);
                    if (attrs.Length > 0) {
                        var attr = (HybridMethodAttribute)attrs[0];
                        // Exact, case-sensitive match, unlike HandleRequest.
                        if (attr.Name == scheme) {
                            // A view name here is treated as a page. It opens in a new window with
                            // navigation shown only when it differs from the current page,
                            // ignoring the fragment and a trailing slash, and the current page is
                            // under Host.
                            if (attr is HybridViewAttribute) {
                                var currentUrl = string.Empty;
                                var loadUrl = string.Empty;
                                if (!string.IsNullOrEmpty(_currentUrl)) currentUrl = _currentUrl.Split('#')[0];
                                if (!string.IsNullOrEmpty(url)) loadUrl = url.Split('#')[0];
                                if (!string.IsNullOrEmpty(currentUrl) && currentUrl != loadUrl && currentUrl + "/" != loadUrl) {
                                    if (!currentUrl.StartsWith(Host)) return false;
                                    ShowNavigation();
                                    LoadUrl(url, true, OpenDirection.Right);
                                    return true;
                                }
                            }
                            else {
                                // Action calls bind query arguments as in HandleRequest and are
                                // posted to the main thread.
                                var param = method.GetParameters();
                                var args = new List<object>();
                                foreach (var p in param) {
                                    var value = data[p.Name];
                                    args.Add(GetFullPath(value));
                                }
                                PostToMainThread(() => {
                                    method.Invoke(this, args.ToArray());
                                });
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            else {
                // This authorization URL is replaced by the native login flow.
                if (url.StartsWith("https://open.weixin.qq.com/connect/qrconnect")) {
                    LoginWith("wechat");
                    return true;
                }
                var ext = scheme.Split('!');
                var ex = ext[0].ToLower();
                if (ex.EndsWith(".jpg") || ex.EndsWith(".png") || ex.EndsWith(".jpeg")) {
                    SaveImage(url);
                    return true;
                } else if (!url.StartsWith(Host) && OpenWithExternalApp(url)) {
                    return true;
                }
                // A Host URL requested while the current page is not a local Scheme page loads in
                // place.
                if (url.StartsWith(Host) && !_currentUrl.StartsWith(Scheme)) return false;
                var currentUrl = string.Empty;
                var loadUrl = string.Empty;
                if (!string.IsNullOrEmpty(_currentUrl)) currentUrl = _currentUrl.Split('#')[0];
                if (!string.IsNullOrEmpty(url)) loadUrl = url.Split('#')[0];
                // Same page or no current URL falls through to false. A different page stays in
                // place when the current page is outside Host or the target has target=self.
                // target=pop slides up from the bottom; anything else opens a new window.
                if (!string.IsNullOrEmpty(currentUrl) && currentUrl != loadUrl && currentUrl + "/" != loadUrl) {
                    if (!currentUrl.StartsWith(Host) || loadUrl.Contains("target=self")) return false;
                    if (url.Contains("target=pop")) {
                        ShowWindowFromBottomToTop(url);
                    } else {
                        LoadUrl(url, true, OpenDirection.Right);
                    }
                    return true;
                }
                return false;
            }
        }

        public abstract bool OpenWithExternalApp(string url);

        /// <summary>
        /// "/a/b" becomes Host + "a/b". Other values, including null, are returned unchanged.
        /// </summary>
        private string GetFullPath(string path) {
            if (!string.IsNullOrEmpty(path) && path.StartsWith("/")) {
                path = path.Substring(1);
                return Host + path;
            }
            return path;
        }

        public abstract void SaveImage(string url);

        public abstract void PostToMainThread(Action action);

        public static event EventHandler OnUpdateCompleted;

        /// <summary>
        /// Fire-and-forget on the thread pool; the UpdateInformation result is discarded.
        /// </summary>
        public static async void UpdateLocalPackage() {
            await Task.Run(() => { CheckUpdate(); });
        }

        /// <summary>
        /// CSS text that is appended to each extracted style.css and handed to UpdateChecker.
        /// </summary>
        public static string androidStatusBarHeight { get; set; }

        /// <summary>
        /// Runs only when HUpdate.LocalList.xml is absent from the cache. It extracts the bundled
        /// assets.zip entry by entry, keeping subfolders. Any failure deletes the whole cache
        /// folder, so no partial extraction remains.
        /// </summary>
        public static void UnpackAssets() {
            string cacheDir = CachePath;

            try {
                var localList = Path.Combine(cacheDir, "HUpdate.LocalList.xml");
                if (!File.Exists(localList)) {
                    Stream inputStream = LoadBundleFileStream("assets.zip");
                    var buffer = new byte[1024 * 100];

                    var s = new ZipInputStream(inputStream);
                    ZipEntry theEntry;
                    while ((theEntry = s.GetNextEntry()) != null) {
                        if (theEntry.IsDirectory) {
                            continue;
                        }
                        string entryName = theEntry.Name;
                        // On Android the separator is '/', which matches zip entry names, so the
                        // folder part can be created before the file.
                        var pIndex = entryName.LastIndexOf(Path.DirectorySeparatorChar);
                        string pathName = pIndex < 0 ? null : entryName.Substring(0, pIndex);
                        if (pathName != null) {
                            string directoryPath = Path.Combine(cacheDir, pathName);
                            if (!Directory.Exists(directoryPath)) {
                                Directory.CreateDirectory(directoryPath);
                            }
                        }
                        var filePath = Path.Combine(cacheDir, entryName);

                        // Copies through a 100 KB buffer until the zip stream reports 0 bytes for
                        // the current entry.
                        using (FileStream streamWriter = new FileStream(Path.Combine(cacheDir, entryName), FileMode.Create, FileAccess.Write)) { // 读取文件到cache
                            int size = 0;
                            do {
                                size = s.Read(buffer, 0, buffer.Length);
                                if (size > 0) {
                                    streamWriter.Write(buffer, 0, size);
                                }
                            }
                            while (size > 0);
                        }
                        // Every extracted file whose name ends in style.css gets the status bar
                        // CSS appended.
                        if (filePath.EndsWith("style.css")) {
                            File.AppendAllText(filePath, androidStatusBarHeight);
                        }
                    }
                    s.Close();
                }
            }
            catch (Exception) {
                try {
                    Directory.Delete(cacheDir, true);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Runs synchronously. The status bar height is passed to UpdateChecker before it is
        /// constructed. Remote lists are compared with the local one in the cache. Only HasUpdate
        /// triggers a download from Host, with message and progress callbacks ignored. The other
        /// statuses return the information unchanged.
        /// </summary>
        public static UpdateInformation CheckUpdate() {
            var cacheDir = CachePath;
            UpdateChecker.androidStatusBarHeight = androidStatusBarHeight;
            UpdateChecker uc = new UpdateChecker();
            
            UpdateInformation updateInfo = uc.CheckUpdate(Scheme, "HUpdate.LocalList.xml", cacheDir);
            switch (updateInfo.Status) {
                case CheckUpdateStatus.HasUpdate:
                    uc.DoUpdate(Host, updateInfo.RawData, cacheDir, CachePath, delegate (string s) { }, delegate (int p) { });
                    break;

                case CheckUpdateStatus.LocalListError:
                case CheckUpdateStatus.Error:
                    break;
                case CheckUpdateStatus.NoUpdate:
                    break;
            }
            return updateInfo;
        }

        #region Stream

        /// <summary>
        /// These views return cached page text through HandleRequest. A missing file gives null,
        /// which HandleRequest turns into an empty HTML body.
        /// </summary>
        [HybridView("login")]
        public string Login() {
            return StreamToString(LoadCachedFileStream("login.html"));
        }

        [HybridView("guide")]
        public string Guide() {
            return StreamToString(LoadCachedFileStream("login.html"));
        }

        [HybridView("home")]
        public string Home() {
            return StreamToString(LoadCachedFileStream("index.html"));
        }

        [HybridView("menu")]
        public string Menu() {
            return StreamToString(LoadCachedFileStream("menu.html"));
        }


        #endregion

    }

    /// <summary>
    /// Derives from HybridMethodAttribute so that a lookup by the base type also finds views; an
    /// "is" check then separates views from actions.
    /// </summary>
    public class HybridViewAttribute : HybridMethodAttribute {
        public HybridViewAttribute(string name)
            : base(name) {
        }
    }

    public class HybridMethodAttribute : Attribute {
        /// <summary>
        /// The URL segment after Scheme that selects the method.
        /// </summary>
        public string Name { get; set; }

        public HybridMethodAttribute(string name) {
            Name = name;
        }
    }

    /// <summary>
    /// Response for intercepted requests; the receiver owns Data and must dispose it.
    /// </summary>
    public class HttpResponse {
        public Stream Data { get; set; }
        public string MimeType { get; set; }
    }
}
