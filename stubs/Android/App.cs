// Stand-in for Android.App: the application, activities (run by the device's activity stack),
// dialogs, the download manager and the activity manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using StandIn;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    public enum DownloadStatus { Successful = 8, Failed = 16 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool ResizeableActivity { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; internal set; }

        /// <summary>
        /// The handle and ownership are ignored here: the base Java.Lang.Object constructor gives
        /// the application a new handle of its own.
        /// </summary>
        public Application(IntPtr handle, JniHandleOwnership ownership) { }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Window Window { get; }
        public IWindowManager WindowManager => Window;
        public Android.App.Application Application => (Android.App.Application)Android.App.Application.Context;
        public string Title { get; set; }
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool IsTaskRoot => Phone.Activities.FirstOrDefault() == this;
        public bool IsFinishing { get; internal set; }
        public override Context ApplicationContext => Android.App.Application.Context;

        internal readonly Menu OptionsMenu = new Menu();

        public Activity() { Window = new Window(this); }

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnDestroy() { }
        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        protected internal virtual void OnSaveInstanceState(Bundle outState) { }
        protected internal virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual void OnBackPressed() => Finish();
        public virtual void Finish() => Phone.Finish(this);

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(this, intent, requestCode, null);
        public void RunOnUiThread(Action action) => Phone.RunOnUiThread(action);
        public void SetContentView(int layoutResID) => Window.SetContent(LayoutInflater.From(this).Inflate(layoutResID, null));
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void RequestPermissions(string[] permissions, int requestCode) => Phone.RequestPermissions(this, permissions, requestCode);
        public void InvalidateOptionsMenu() => Phone.Post(() => OnPrepareOptionsMenu(OptionsMenu));

        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
            foreach (var anim in new[] { enterAnim, exitAnim }.Where(a => a != 0))
                Phone.Transition += " " + Android.Views.Animations.AnimationUtils.LoadAnimation(this, anim).Name;
        }
    }

    public class Dialog : Java.Lang.Object
    {
        /// <summary>
        /// Only an AlertDialog can be shown here, because the cast throws InvalidCastException for
        /// any other Dialog that Android would show.
        /// </summary>
        public void Show() => Phone.ShowDialog((AlertDialog)this);
        public void Dismiss() => Phone.Dialogs.Remove((AlertDialog)this);
    }

    public class AlertDialog : Dialog
    {
        internal string Title, Message;
        internal readonly List<(string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, EventHandler<DialogClickEventArgs>)>();

        public class Builder
        {
            readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            /// <summary>
            /// Positive and negative buttons are appended to one list in call order, so setting a
            /// button twice gives two buttons here, while Android keeps one button of each kind and
            /// replaces it.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons.Add((text, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons.Add((text, handler)); return this; }
            public AlertDialog Create() => _dialog;
        }
    }

    public class DownloadManager : Java.Lang.Object
    {
        public const string ExtraDownloadId = "extra_download_id";
        public const string ColumnLocalUri = "local_uri";
        public const string ColumnTitle = "title";
        public const string ColumnStatus = "status";

        public long Enqueue(Request request) => Phone.Download(request.Uri);

        public Android.Database.ICursor InvokeQuery(Query query) => Phone.DownloadQuery(query.Ids);

        public class Request
        {
            internal Android.Net.Uri Uri;
            public Request(Android.Net.Uri uri) { Uri = uri; }
            /// <summary>
            /// The visibility flag is ignored here, and AllowScanningByMediaScanner does nothing.
            /// </summary>
            public Request SetVisibleInDownloadsUi(bool isVisible) => this;
            public void AllowScanningByMediaScanner() { }
        }

        public class Query
        {
            internal long[] Ids = new long[0];
            public Query SetFilterById(params long[] ids) { Ids = ids; return this; }
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public IList<RunningAppProcessInfo> RunningAppProcesses =>
            new List<RunningAppProcessInfo> { new RunningAppProcessInfo { Pid = Process.MyPid(), ProcessName = Phone.Package } };

        public class RunningAppProcessInfo
        {
            public int Pid { get; internal set; }
            public string ProcessName { get; internal set; }
        }
    }
}

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        /// <summary>
        /// The shown code never sets it, so it is always 0 here, while Android passes -1 for the
        /// positive button and -2 for the negative one.
        /// </summary>
        public int Which { get; internal set; }
    }
}
