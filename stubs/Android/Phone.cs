// The stand-in device: installs the app from its output folder (manifest, resources, assets),
// keeps its data folder, runs one UI thread with the activity stack, does the user's part
// through typed commands, and prints what a user would see, one line each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace StandIn
{
    public static class Phone
    {
        public const int ScreenWidth = 1080, ScreenHeight = 1920, StatusBarHeight = 72, NavigationBarHeight = 144;
        public const float Density = 3;
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        static readonly Dictionary<int, (string Kind, string Name)> Names = new Dictionary<int, (string, string)>();
        static readonly Dictionary<(string Kind, string Name), int> Ids = new Dictionary<(string, string), int>();
        static readonly List<(long Id, string Title, string Path)> Downloads = new List<(long, string, string)>();
        static readonly List<(int Id, string Path)> Images = new List<(int, string)>();
        static TextWriter _out;
        static Thread _ui;
        static Assembly _app;
        static int _busy, _background;
        static (Activity Activity, Fragment Fragment, int RequestCode) _pendingApp;
        static (Activity Activity, string[] Permissions, int RequestCode) _pendingPermission;

        public static string DataDir { get; private set; }
        public static string AppDir { get; private set; }
        public static string Package { get; private set; }
        public static string VersionName { get; private set; }
        public static string ProviderAuthority { get; private set; }
        public static List<(string Name, string Root)> ProviderPaths { get; } = new List<(string, string)>();
        public static HashSet<string> Declared { get; } = new HashSet<string>();
        public static HashSet<string> Granted { get; } = new HashSet<string>();
        public static List<Activity> Activities { get; } = new List<Activity>();
        public static Activity Top => Activities.LastOrDefault();
        public static Activity Resumed { get; private set; }
        public static List<AlertDialog> Dialogs { get; } = new List<AlertDialog>();
        public static int KeyboardHeight { get; private set; }
        public static bool GpsEnabled { get; private set; } = true;
        /// <summary>The last known fix of each location provider.</summary>
        public static Dictionary<string, Android.Locations.Location> Fixes { get; } = new Dictionary<string, Android.Locations.Location>();
        public static ZXing.Mobile.MobileBarcodeScanner Scanner { get; set; }
        /// <summary>The animations that the app asked for the next window change.</summary>
        public static string Transition { get; set; }

        public static int Run(Assembly app, string[] args, TextReader input, TextWriter output)
        {
            var at = Array.IndexOf(args, "--data");
            if (at < 0 || at + 1 >= args.Length)
            {
                Console.Error.WriteLine("usage: Device --data DIR   (then one command a line on standard input)");
                return 2;
            }
            _out = output;
            _app = app;
            DataDir = Path.GetFullPath(args[at + 1]);
            foreach (var dir in new[] { "cache", "shared_prefs", "downloads", Path.Combine("storage", "Download") })
                Directory.CreateDirectory(Path.Combine(DataDir, dir));
            AppDir = AppContext.BaseDirectory;
            LoadResources();
            LoadManifest();
            _ui = new Thread(Loop) { IsBackground = true, Name = "UI" };
            _ui.Start();

            var application = app.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            Post(() =>
            {
                var instance = (Application)Activator.CreateInstance(application, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.Context = instance;
                instance.OnCreate();
            });
            var launcher = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(null, new Intent(null, launcher), -1, null);
            // The launcher hands over when it has finished (a splash screen starts the next one).
            var until = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < until && (Activities.Count == 0 || Activities.Any(a => a.GetType() == launcher))) Thread.Sleep(10);
            WaitIdle();

            string line;
            while (Activities.Count > 0 && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                Post(() => Command(line));
                WaitIdle();
            }
            return 0;
        }

        public static void Print(string kind, string text)
        {
            lock (Queue) { _out.WriteLine(kind + ": " + text); _out.Flush(); }
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref _busy);
            Queue.Add(action);
        }

        public static void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == _ui) action();
            else Post(action);
        }

        static void Loop()
        {
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Crash(e); }
                finally { Interlocked.Decrement(ref _busy); }
            }
        }

        /// <summary>An exception that reaches the UI thread ends the app, as on a phone.</summary>
        static void Crash(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Print("crash", e.GetType().FullName + ": " + e.Message);
            Console.Error.WriteLine(e);
            Environment.Exit(1);
        }

        static void WaitIdle()
        {
            for (var quiet = 0; quiet < 3; quiet = _busy == 0 && _background == 0 ? quiet + 1 : 0) Thread.Sleep(10);
        }

        /// <summary>Device work that runs off the UI thread; commands wait for it.</summary>
        static void InBackground(Action action)
        {
            Interlocked.Increment(ref _background);
            Task.Run(() =>
            {
                try { action(); }
                catch (Exception e) { Print("error", e.Message); }
                finally { Interlocked.Decrement(ref _background); }
            });
        }

        // ---- the app's package: resources and manifest ----

        static void LoadResources()
        {
            var resource = _app.GetTypes().First(t => t.Name == "Resource" && !t.IsNested);
            foreach (var kind in resource.GetNestedTypes())
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var id = (int)field.GetValue(null);
                    Names[id] = (kind.Name, field.Name);
                    Ids[(kind.Name, field.Name)] = id;
                }
        }

        static void LoadManifest()
        {
            var manifest = XDocument.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml")).Root;
            Package = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(A + "versionName");
            Declared.UnionWith(manifest.Elements("uses-permission").Select(e => (string)e.Attribute(A + "name")));
            var provider = manifest.Descendants("provider").FirstOrDefault();
            if (provider == null) return;
            ProviderAuthority = (string)provider.Attribute(A + "authorities");
            var paths = (string)provider.Element("meta-data")?.Attribute(A + "resource");
            if (paths != null)
                foreach (var p in XDocument.Load(ResourceFile(ResourceId(paths))).Root.Elements("cache-path"))
                    ProviderPaths.Add(((string)p.Attribute("name"), Path.Combine(DataDir, "cache", (string)p.Attribute("path") ?? "")));
        }

        /// <summary>"@+id/name", "@style/Name", "@drawable/name"...: the id in the app's Resource class.</summary>
        public static int ResourceId(string reference)
        {
            if (reference.StartsWith("@android:")) return 0;
            var parts = reference.TrimStart('@', '+').Split('/');
            var kind = parts[0] switch { "id" => "Id", "anim" => "Animation", _ => char.ToUpperInvariant(parts[0][0]) + parts[0].Substring(1) };
            return Ids.TryGetValue((kind, parts[1]), out var id) ? id : throw new Android.Content.Res.Resources.NotFoundException(reference);
        }

        /// <summary>The file of a layout, animation, drawable or xml resource.</summary>
        public static string ResourceFile(int id)
        {
            if (Names.TryGetValue(id, out var r))
            {
                var folder = Path.Combine(AppDir, "Resources", r.Kind == "Animation" ? "anim" : r.Kind.ToLowerInvariant());
                var file = Directory.Exists(folder) ? Directory.GetFiles(folder, r.Name + ".*").FirstOrDefault() : null;
                if (file != null) return file;
            }
            throw new Android.Content.Res.Resources.NotFoundException("#0x" + id.ToString("x"));
        }

        /// <summary>A string's text, or a style's name, from values/*.xml.</summary>
        public static string ResourceValue(int id)
        {
            if (Names.TryGetValue(id, out var r))
                foreach (var file in Directory.GetFiles(Path.Combine(AppDir, "Resources", "values"), "*.xml"))
                {
                    var e = XDocument.Load(file).Root.Elements(r.Kind.ToLowerInvariant()).FirstOrDefault(x => (string)x.Attribute("name") == r.Name);
                    if (e != null) return r.Kind == "String" ? e.Value : r.Name;
                }
            throw new Android.Content.Res.Resources.NotFoundException("#0x" + id.ToString("x"));
        }

        public static Java.Lang.Object Service(string name) => name switch
        {
            Context.ActivityService => new ActivityManager(),
            Context.DownloadService => new DownloadManager(),
            Context.LocationService => new Android.Locations.LocationManager(),
            _ => null
        };

        // ---- activities ----

        public static void StartActivity(Context from, Intent intent, int requestCode, Fragment fragment)
        {
            var caller = from as Activity ?? Top;
            if (intent.Component == null) OtherApp(caller, fragment, intent, requestCode);
            else Post(() => Launch(intent));
        }

        static void Launch(Intent intent)
        {
            var attribute = intent.Component.GetCustomAttribute<ActivityAttribute>();
            if (attribute?.Theme != null) ResourceValue(ResourceId(attribute.Theme));
            if (attribute?.Icon != null) ResourceFile(ResourceId(attribute.Icon));
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.RequestedOrientation = attribute?.ScreenOrientation ?? ScreenOrientation.Unspecified;
            var below = Top;
            Activities.Add(activity);
            Print("activity", "started " + intent.Component.Name + (intent.GetStringExtra("url") is string url ? " " + url : "") + Transitioned());
            if (below != null && Resumed == below) Pause(below);
            // OnCreate always gets a null bundle and there is no OnStart, so an activity goes
            // straight from created to resumed; OnSaveInstanceState and OnRestoreInstanceState are
            // never called by the device here.
            activity.OnCreate(null);
            if (activity is FragmentActivity fragments) foreach (var host in fragments.TabHosts) host.Attach();
            if (!activity.IsFinishing) Resume(activity);
        }

        static string Transitioned()
        {
            var shown = Transition == null ? "" : " (animated:" + Transition + ")";
            Transition = null;
            return shown;
        }

        static void Resume(Activity activity)
        {
            Resumed = activity;
            activity.OnResume();
            if (activity is FragmentActivity f) foreach (var fragment in f.Fragments.ToList()) fragment.OnResume();
            Post(() => activity.Window.Observer.DispatchOnGlobalLayout());
        }

        static void Pause(Activity activity)
        {
            Resumed = null;
            activity.OnPause();
            if (activity is FragmentActivity f) foreach (var fragment in f.Fragments.ToList()) fragment.OnPause();
        }

        public static void Finish(Activity activity)
        {
            if (activity.IsFinishing) return;
            activity.IsFinishing = true;
            Post(() =>
            {
                var wasTop = Top == activity;
                if (!Activities.Remove(activity)) return;
                if (Resumed == activity) Pause(activity);
                Print("activity", "finished " + activity.GetType().Name + Transitioned());
                // OnDestroy follows OnPause directly, with no OnStop step in between as on
                // Android.
                activity.OnDestroy();
                if (Activities.Count == 0)
                {
                    Print("activity", "none left: the app is closed");
                    return;
                }
                if (wasTop) Resume(Top);
            });
        }

        static void Deliver(Activity activity, Fragment fragment, int requestCode, Result result, Intent data)
        {
            if (fragment != null) fragment.OnActivityResult(requestCode, result, data);
            else activity.OnActivityResult(requestCode, result, data);
        }

        /// <summary>The app that takes an intent meant for another app: only the browser is installed.</summary>
        public static string AppFor(Intent intent)
        {
            var scheme = intent.Data?.Scheme;
            return intent.Action == Intent.ActionView && (scheme == "http" || scheme == "https") ? "browser" : null;
        }

        static void OtherApp(Activity caller, Fragment fragment, Intent intent, int requestCode)
        {
            var target = intent.Action == Intent.ActionChooser ? (Intent)intent.Extras[Intent.ExtraIntent] : intent;
            // The share sheet is only printed here: the caller is not paused and no result comes
            // back, while on a device the chooser opens over it.
            if (target.Action == Intent.ActionSend)
            {
                var stream = target.Extras.TryGetValue(Intent.ExtraStream, out var s) ? $", stream {s} ({target.Flags})" : "";
                Print("intent", $"share sheet '{intent.GetStringExtra(Intent.ExtraTitle)}': {target.Type} text {target.GetStringExtra(Intent.ExtraText)}{stream}");
            }
            else if (target.Action == Intent.ActionGetContent)
            {
                Print("intent", "file picker " + target.Type);
                WaitForResult(caller, fragment, requestCode);
            }
            else if (AppFor(target) is string app) Print("intent", app + " " + target.Data);
            else throw new InvalidOperationException("No Activity found to handle " + target.Action);
        }

        /// <summary>Another app is open above the caller until the user answers it (pick, allow, cancel).</summary>
        public static void WaitForResult(Activity caller, Fragment fragment, int requestCode)
        {
            if (Resumed == caller) Pause(caller);
            _pendingApp = (caller, fragment, requestCode);
        }

        static void AnswerApp(Result result, Intent data)
        {
            var (activity, fragment, requestCode) = _pendingApp;
            if (activity == null) { Print("error", "no other app is open"); return; }
            _pendingApp = default;
            Deliver(activity, fragment, requestCode, result, data);
            if (Top == activity) Resume(activity);
        }

        // ---- permissions, dialogs, broadcasts, downloads, gallery ----

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Print("permission", $"{activity.GetType().Name} asks {string.Join(", ", permissions)} ({requestCode})");
            _pendingPermission = (activity, permissions, requestCode);
            if (permissions.All(Granted.Contains)) Post(() => AnswerPermission(true));
        }

        static void AnswerPermission(bool allow)
        {
            var (activity, permissions, requestCode) = _pendingPermission;
            if (activity == null) { Print("error", "no permission is asked"); return; }
            _pendingPermission = default;
            if (allow) Granted.UnionWith(permissions.Where(Declared.Contains));
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
        }

        public static void ShowDialog(AlertDialog dialog)
        {
            Dialogs.Add(dialog);
            Print("dialog", $"{dialog.Title} | {dialog.Message} | {string.Join(" ", dialog.Buttons.Select(b => "[" + b.Text + "]"))}");
        }

        public static void Broadcast(Context context, Intent intent)
        {
            // Only app classes that derive from BroadcastReceiver and carry an
            // IntentFilterAttribute naming the action receive the broadcast, each in a new
            // instance; a receiver registered at run time is never reached, because Context here
            // has no way to register one.
            foreach (var type in _app.GetTypes().Where(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
                if (typeof(BroadcastReceiver).IsAssignableFrom(type))
                    Post(() => ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application.Context, intent));
        }

        public static long Download(Android.Net.Uri uri)
        {
            long id;
            lock (Downloads) id = Downloads.Count + 1;
            var title = Path.GetFileName(new Uri(uri.ToString()).LocalPath);
            InBackground(() =>
            {
                var path = Path.Combine(DataDir, "downloads", id + "-" + title);
                try
                {
                    File.WriteAllBytes(path, Http.GetByteArrayAsync(uri.ToString()).GetAwaiter().GetResult());
                    Print("download", $"{uri} saved as {title}");
                }
                catch (HttpRequestException e)
                {
                    // A failed download completes too: with status Failed and no local file.
                    path = null;
                    Print("download", $"{uri} failed: {e.Message}");
                }
                lock (Downloads) Downloads.Add((id, title, path));
                Broadcast(Application.Context, new Intent("android.intent.action.DOWNLOAD_COMPLETE").PutExtra(DownloadManager.ExtraDownloadId, id));
            });
            return id;
        }

        public static Android.Database.ICursor DownloadQuery(long[] ids)
        {
            lock (Downloads)
                return new Rows(Downloads.Where(d => ids.Contains(d.Id)).Select(d => new Dictionary<string, string>
                {
                    [DownloadManager.ColumnLocalUri] = d.Path == null ? null : "file://" + d.Path,
                    [DownloadManager.ColumnTitle] = d.Title,
                    [DownloadManager.ColumnStatus] = ((int)(d.Path == null ? DownloadStatus.Failed : DownloadStatus.Successful)).ToString()
                }));
        }

        public static class Gallery
        {
            public static Android.Net.Uri Add(string path, string title)
            {
                var id = Images.Count + 1;
                Images.Add((id, path));
                Print("gallery", $"added {Path.GetFileName(path)}" + (title == null ? "" : $" '{title}'"));
                return Android.Net.Uri.Parse("content://media/external/images/media/" + id);
            }

            public static Android.Database.ICursor Query(Android.Net.Uri uri, string[] selectionArgs)
            {
                return new Rows(Images.Where(i => selectionArgs.Contains(i.Path)).Select(i => new Dictionary<string, string> { ["_id"] = i.Id.ToString() }));
            }
        }

        class Rows : Android.Database.ICursor
        {
            readonly List<Dictionary<string, string>> _rows;
            public Rows(IEnumerable<Dictionary<string, string>> rows) { _rows = rows.ToList(); }
            public bool MoveToFirst() => _rows.Count > 0;
            /// <summary>
            /// With no rows this throws ArgumentOutOfRangeException, where an Android cursor still
            /// gives the column's index; every read comes from the first row, whatever MoveToFirst
            /// returned.
            /// </summary>
            public int GetColumnIndex(string columnName) => _rows[0].Keys.ToList().IndexOf(columnName);
            public string GetString(int columnIndex) => _rows[0].Values.ElementAt(columnIndex);
            public int GetInt(int columnIndex) => int.Parse(GetString(columnIndex));
            public void Close() { }
        }

        // ---- the network ----

        public static (string Mime, string Body) Fetch(string url)
        {
            var response = Http.GetAsync(url).GetAwaiter().GetResult();
            if (response.Headers.TryGetValues("Set-Cookie", out var cookies))
                foreach (var cookie in cookies) CookieManager.Instance.SetCookie(url, cookie.Split(';')[0]);
            return (response.Content.Headers.ContentType?.MediaType, response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        public static string TitleOf(string html)
        {
            var m = Regex.Match(html ?? "", "<title>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            return m.Success ? System.Net.WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : null;
        }

        // ---- the user ----

        static WebView TopWebView() => Top.Window.DecorView.All().OfType<WebView>().First();

        static void Command(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "screen": Screen(); break;
                case "tap":
                    var web = TopWebView();
                    if (!web.Client.ShouldOverrideUrlLoading(web, new WebResourceRequest(arg, true))) web.LoadUrl(arg);
                    break;
                case "request": Request(arg); break;
                case "tab":
                    var tabs = Top.Window.DecorView.All().OfType<TabHost>().First().TabWidget;
                    var index = int.Parse(arg);
                    if (index >= 0 && index < tabs.TabCount) tabs.GetChildAt(index).PerformClick();
                    else Print("error", $"no tab {arg}: the screen has {tabs.TabCount}");
                    break;
                case "click": Top.FindViewById(ResourceId("@id/" + arg)).PerformClick(); break;
                case "nav": Top.Window.DecorView.All().OfType<Toolbar>().First().PerformNavigationClick(); break;
                case "button":
                    var item = Top.OptionsMenu.Items.First();
                    item.Listener?.OnMenuItemClick(item);
                    break;
                case "back" when Scanner != null:
                case "cancel" when Scanner != null:
                    // The camera is a screen of its own over the app: back or cancel closes it with no result.
                    Scanner.Cancel();
                    break;
                case "back":
                    if (Dialogs.Count > 0) Dialogs.RemoveAt(Dialogs.Count - 1);
                    else Top.OnBackPressed();
                    break;
                case "dialog":
                    var dialog = Dialogs.Last();
                    var button = dialog.Buttons.First(b => b.Text == arg);
                    Dialogs.Remove(dialog);
                    button.Handler?.Invoke(dialog, new DialogClickEventArgs());
                    break;
                case "allow": case "deny":
                    // With no permission asked, the user answers the sign-in app that is open.
                    if (_pendingPermission.Activity == null && _pendingApp.Activity != null) AnswerApp(Result.Ok, verb == "allow" ? null : new Intent().PutExtra("error", "access_denied"));
                    else AnswerPermission(verb == "allow");
                    break;
                case "pick": AnswerApp(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(arg)))); break;
                case "cancel": AnswerApp(Result.Canceled, null); break;
                case "choose":
                    web = TopWebView();
                    web.ChromeClient.OnShowFileChooser(web, new FileInput(), new WebChromeClient.FileChooserParams());
                    break;
                case "download":
                    var parts = arg.Split(' ');
                    TopWebView().DownloadListener?.OnDownloadStart(parts[0], TopWebView().Settings.UserAgentString, "", parts[1], 0);
                    break;
                case "scan": Scanner?.Frame(arg); break;
                case "location":
                    // `location LAT LONG network`: GPS is off and only the network knows the fix.
                    var fix = arg.Split(' ');
                    GpsEnabled = fix.Length < 3;
                    Fixes.Clear();
                    foreach (var provider in GpsEnabled ? new[] { "gps", "network" } : new[] { fix[2] })
                        Fixes[provider] = new Android.Locations.Location { Latitude = double.Parse(fix[0], CultureInfo.InvariantCulture), Longitude = double.Parse(fix[1], CultureInfo.InvariantCulture) };
                    break;
                case "keyboard": KeyboardHeight = int.Parse(arg); break;
                default: Print("error", "unknown command " + verb); break;
            }
            Post(() => Top?.Window.Observer.DispatchOnGlobalLayout());
        }

        class FileInput : Java.Lang.Object, IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object value) => Print("chooser", "the page's file input got " + (value?.ToString() ?? "nothing"));
        }

        static void Request(string url)
        {
            var web = TopWebView();
            var response = web.Client.ShouldInterceptRequest(web, new WebResourceRequest(url, false));
            string mime, body;
            if (response != null)
            {
                mime = response.MimeType + (response.ResponseHeaders == null ? "" : " [" + string.Join(", ", response.ResponseHeaders.Select(h => h.Key + ": " + h.Value)) + "]");
                body = new StreamReader(response.Data).ReadToEnd();
            }
            else
            {
                try { (mime, body) = Fetch(url); }
                catch (Exception e) { Print("request", "failed: " + e.Message); return; }
            }
            Print("request", mime + " " + body.Replace("\r", "").Replace("\n", "\\n"));
        }

        static void Screen()
        {
            var activity = Top;
            var window = activity.Window;
            Print("screen", $"activity {activity.GetType().Name}, orientation {activity.RequestedOrientation}, flags {window.Flags}, status bar {window.StatusBarColor?.ToString() ?? "default"}, navigation bar {window.NavigationBarColor?.ToString() ?? "default"}");
            var views = window.DecorView.All().ToList();
            var toolbar = views.OfType<Toolbar>().FirstOrDefault();
            if (toolbar != null && toolbar.Visibility == ViewStates.Visible)
            {
                var title = toolbar.All().OfType<TextView>().FirstOrDefault()?.Text;
                var button = activity.OptionsMenu.Items.FirstOrDefault();
                Print("screen", $"toolbar shown: title '{title}{toolbar.Title}', colour {toolbar.BackgroundColor?.ToString() ?? "default"}, logo {toolbar.Logo}, navigation {toolbar.NavigationIcon}"
                    + (button == null ? ", no button" : $", button '{button.Title}' icon {Path.GetFileName(button.Icon?.Path)}"));
            }
            else Print("screen", "toolbar hidden");
            var root = views.FirstOrDefault(v => v.Id == ResourceIdOrZero("@id/root"));
            if (root?.BackgroundColor != null) Print("screen", $"root colour {root.BackgroundColor}");
            var web = views.OfType<WebView>().FirstOrDefault();
            if (web != null) Print("screen", $"web view {web.Url} '{web.Title}', height {(web.LayoutParameters.Height < 0 ? "match_parent" : web.LayoutParameters.Height.ToString())}, cookies {CookieManager.Instance.GetCookie(web.Url) ?? "none"}");
            var progress = views.OfType<ProgressBar>().FirstOrDefault();
            if (progress != null) Print("screen", "progress " + progress.Visibility);
            var host = views.OfType<TabHost>().FirstOrDefault();
            if (host == null) return;
            var tabs = host.TabWidget.Children.Select((t, i) =>
            {
                var icon = t.All().OfType<ImageView>().First();
                var text = t.All().OfType<TextView>().First();
                return $"{(i == host.CurrentTab ? "*" : "")}{i} {text.Text} ({Path.GetFileName(icon.Drawable?.Path)}, {text.TextColor}/{icon.ColorFilter})";
            });
            Print("screen", "tabs " + string.Join("; ", tabs));
            Print("screen", "tab bar " + (host.TabWidget.Visibility == ViewStates.Visible ? "shown" : "hidden"));
        }

        static int ResourceIdOrZero(string reference)
        {
            try { return ResourceId(reference); }
            catch (Android.Content.Res.Resources.NotFoundException) { return -1; }
        }
    }
}
