// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res, Android.OS, Android.Net,
// Android.Database, Android.Preferences and Android.Util: contexts, intents, preferences kept on
// disk, the package's manifest and resources, and the device's build and storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1, ClearTop = 0x4000000 }

    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string DownloadService = "download";
        public const string LocationService = "location";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public Java.IO.File CacheDir => new Java.IO.File(Path.Combine(Phone.DataDir, "cache"));
        public string PackageName => Phone.Package;
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public Res.Resources Resources { get; } = new Res.Resources();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        /// <summary>
        /// The mode is ignored and every call reads the file anew, so an object got earlier does
        /// not see later commits; Android hands out one shared object per name, and that object
        /// sees them.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(name);

        public Java.Lang.Object GetSystemService(string name) => Phone.Service(name);

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1, null);

        public void SendBroadcast(Intent intent) => Phone.Broadcast(this, intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { Component = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public Type Component { get; set; }
        public ActivityFlags Flags { get; set; }
        public readonly List<string> Categories = new List<string>();
        public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent PutExtra(string name, object value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => Extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public long GetLongExtra(string name, long defaultValue) => Extras.TryGetValue(name, out var v) && v is long l ? l : defaultValue;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetClass(Context context, Type type) { Component = type; return this; }
        public Intent SetClass(Context context, Java.Lang.Class type) { Component = type.Type; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        bool Commit();
    }

    /// <summary>A preference file: shared_prefs/NAME.xml in the data folder, as a map of strings.</summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly string _path;
        readonly Dictionary<string, string> _values;

        public SharedPreferences(string name)
        {
            _path = Path.Combine(Phone.DataDir, "shared_prefs", name + ".xml");
            _values = File.Exists(_path)
                ? XDocument.Load(_path).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                : new Dictionary<string, string>();
        }

        public string GetString(string key, string defValue) => _values.TryGetValue(key, out var v) ? v : defValue;
        /// <summary>
        /// The editor starts from the file on disk, not from the values this object read earlier.
        /// </summary>
        public ISharedPreferencesEditor Edit() => new SharedPreferences(Path.GetFileNameWithoutExtension(_path));
        public ISharedPreferencesEditor PutString(string key, string value) { _values[key] = value; return this; }

        /// <summary>
        /// A failed write throws from Save here instead of returning false, as Android's Commit
        /// does.
        /// </summary>
        public bool Commit()
        {
            var stored = new SharedPreferences(Path.GetFileNameWithoutExtension(_path))._values;
            foreach (var v in _values) stored[v.Key] = v.Value;
            new XDocument(new XElement("map", stored.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(_path);
            return true;
        }
    }

    public class ContentValues : Java.Lang.Object
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        public void Put(string key, string value) { Values[key] = value; }
    }

    public class ContentResolver : Java.Lang.Object
    {
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // Only selectionArgs are used, matched against the paths of images the app added; the
            // uri, projection, selection and sort order are ignored.
            return Phone.Gallery.Query(uri, selectionArgs);
        }

        public Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values)
        {
            // The uri is ignored and only the Data column is read, so values without it throw
            // KeyNotFoundException, where Android would still insert a row.
            return Phone.Gallery.Add(values.Values[Android.Provider.MediaStore.Images.Media.InterfaceConsts.Data], null);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    [Flags]
    public enum PackageInfoFlags { MatchDefaultOnly = 0x10000 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The package name and flags are ignored: any name gives this app's version name from
            // its manifest.
            return new PackageInfo { VersionName = Phone.VersionName };
        }

        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
        {
            // Only an intent the browser takes resolves, giving one empty ResolveInfo; the flags
            // are ignored.
            return Phone.AppFor(intent) == null ? new List<ResolveInfo>() : new List<ResolveInfo> { new ResolveInfo() };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        // The system's own dimensions: the status bar and the navigation bar of this screen.
        static readonly string[] Dimens = { "status_bar_height", "navigation_bar_height" };

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return defType == "dimen" && defPackage == "android" ? Array.IndexOf(Dimens, name) + 1 : 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            // Only ids 1 and 2, which GetIdentifier gives for the two system dimensions, resolve
            // here; any other id throws, even one for a dimension the app defines.
            return id == 1 ? Phone.StatusBarHeight : id == 2 ? Phone.NavigationBarHeight : throw new NotFoundException(id);
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(object id) : base("Resource ID #" + id) { }
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Phone.AppDir, "Assets", fileName));
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBean = 16, JellyBeanMr1 = 17, Kitkat = 19, Lollipop = 21, M = 23, P = 28 }

    public static class Build
    {
        public static string Model => "StandIn Phone";
        public static string Brand => "StandIn";

        public static class VERSION
        {
            /// <summary>
            /// Fixed at Android 9 (P), so every API-level check in the app takes the newer branch,
            /// such as the Jelly Bean check in MenuFragment.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public interface IParcelable { }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public void PutString(string key, string value) { _values[key] = value; }
        public void PutInt(string key, int value) { _values[key] = value; }
        public void PutStringArrayList(string key, IList<string> value) { _values[key] = value; }
        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;
        public int GetInt(string key) => _values.TryGetValue(key, out var v) && v is int i ? i : 0;

        public override string ToString()
        {
            return "{" + string.Join(", ", _values.Select(v => v.Key + "=" + (v.Value is IList<string> l ? "[" + string.Join(", ", l) + "]" : v.Value))) + "}";
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
    }

    public static class Environment
    {
        public static string DirectoryDownloads => "Download";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            // Points into the storage folder under the data folder, not into shared device
            // storage.
            return new Java.IO.File(Path.Combine(Phone.DataDir, "storage", type));
        }
    }
}

namespace Android.OS.Storage
{
    /// <summary>Only named by a using directive of the app.</summary>
    internal class StorageManager { }
}

namespace Android.Preferences
{
    /// <summary>Only named by a using directive of the app.</summary>
    internal class PreferenceManager { }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string _value;
        Uri(string value) { _value = value; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public static Uri WithAppendedPath(Uri baseUri, string pathSegment) => new Uri(baseUri._value.TrimEnd('/') + "/" + pathSegment);

        public string Scheme => _value.Contains(':') ? _value.Substring(0, _value.IndexOf(':')) : null;
        /// <summary>
        /// System.Uri accepts only an absolute URI, so a relative one throws here, where Android
        /// returns its path.
        /// </summary>
        public string Path => new System.Uri(_value).LocalPath;
        public override string ToString() => _value;
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        int GetInt(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}
