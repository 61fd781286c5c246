// Stand-in for the Android support libraries: fragments and the fragment tab host, AppCompat's
// activity and toolbar, permission checks and the FileProvider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        public Bundle Arguments { get; set; }
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual Android.Views.Animations.Animation OnCreateAnimation(int transit, bool enter, int nextAnim) => null;
        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(Activity, intent, requestCode, this);
    }

    /// <summary>
    /// This class has no members, so it cannot add, replace or find fragments, unlike the support
    /// library's FragmentManager, which does these through transactions.
    /// </summary>
    public class FragmentManager : Java.Lang.Object { }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentManager SupportFragmentManager { get; } = new FragmentManager();
        internal readonly List<Fragment> Fragments = new List<Fragment>();
        internal readonly List<FragmentTabHost> TabHosts = new List<FragmentTabHost>();
    }

    /// <summary>Shows the current tab's fragment in the container, making it on its first show.</summary>
    public class FragmentTabHost : TabHost
    {
        readonly List<(Type Type, Bundle Args)> _tabs = new List<(Type, Bundle)>();
        readonly Dictionary<int, Fragment> _fragments = new Dictionary<int, Fragment>();
        FragmentActivity _activity;
        int _containerId;
        bool _attached;

        public FragmentTabHost(Context context) : base(context) { }

        public void Setup(Context context, FragmentManager manager, int containerId)
        {
            _activity = (FragmentActivity)context;
            _containerId = containerId;
            _activity.TabHosts.Add(this);
        }

        public void AddTab(TabSpec tabSpec, Java.Lang.Class clss, Bundle args)
        {
            _tabs.Add((clss.Type, args));
            AddSpec(tabSpec);
        }

        public Fragment CurrentFragment => _fragments.TryGetValue(CurrentTab, out var f) ? f : null;

        protected override void OnTabChanging(int oldTab, int newTab)
        {
            if (_attached) Show(oldTab, newTab);
        }

        internal void Attach()
        {
            _attached = true;
            if (CurrentTab >= 0) Show(-1, CurrentTab);
        }

        void Show(int oldTab, int newTab)
        {
            var container = (ViewGroup)_activity.FindViewById(_containerId);
            if (oldTab >= 0 && _fragments.TryGetValue(oldTab, out var old))
            {
                old.OnCreateAnimation(0, false, 0);
                old.OnPause();
                container.RemoveView(old.View);
                _activity.Fragments.Remove(old);
            }
            if (!_fragments.TryGetValue(newTab, out var fragment))
            {
                fragment = (Fragment)Activator.CreateInstance(_tabs[newTab].Type);
                fragment.Arguments = _tabs[newTab].Args;
                fragment.Activity = _activity;
                fragment.OnCreate(null);
                _fragments[newTab] = fragment;
            }
            fragment.View = fragment.OnCreateView(LayoutInflater.From(_activity), container, null);
            container.AddView(fragment.View);
            _activity.Fragments.Add(fragment);
            fragment.OnCreateAnimation(0, true, 0);
            if (Phone.Resumed == _activity) fragment.OnResume();
        }
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        /// <summary>
        /// The body is empty, so the toolbar never becomes the activity's action bar, unlike
        /// AppCompat, where this call makes the toolbar act as the action bar.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) { }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public string Title { get; set; }
        public string Logo { get; private set; }
        public string NavigationIcon { get; private set; }
        public event EventHandler NavigationClick;

        public void SetTitle(int resId) { Title = Phone.ResourceValue(resId); }
        /// <summary>
        /// Only the resource's file name is stored as a string, whereas Android's Toolbar loads the
        /// resource as a Drawable.
        /// </summary>
        public void SetLogo(int resId) { Logo = Path.GetFileName(Phone.ResourceFile(resId)); }
        public void SetNavigationIcon(int resId) { NavigationIcon = Path.GetFileName(Phone.ResourceFile(resId)); }
        public void PerformNavigationClick() => NavigationClick?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The context argument is ignored and only the permission name is looked up, whereas the
        /// support library asks the system about the context's own process.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Phone.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    /// <summary>Gives content:// URIs for files under the paths that the manifest's provider declares.</summary>
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (authority != Phone.ProviderAuthority) throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            foreach (var (name, root) in Phone.ProviderPaths)
                if (file.AbsolutePath.StartsWith(root))
                    return Android.Net.Uri.Parse($"content://{authority}/{name}/{file.AbsolutePath.Substring(root.Length).TrimStart('/')}");
            throw new ArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }
    }
}

namespace Android.Support.V4.Content.Res
{
    /// <summary>Only named by a using directive of the app.</summary>
    internal class ResourcesCompat { }
}

namespace Android.Support.V4.Widget
{
    /// <summary>Only named by a using directive of the app.</summary>
    internal class DrawerLayout { }
}

namespace Android.Support.Design.Widget
{
    /// <summary>Only named by a using directive of the app.</summary>
    internal class NavigationView { }
}
