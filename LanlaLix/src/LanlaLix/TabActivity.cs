/*
 * Shows the main screen as a bottom tab bar built from mainPage.tabPages in
 * WebEventHandlerBase.Config. Each tab is a WebFragment that gets its page URL and index through a
 * bundle. The instance exposes itself through Current and WebEventHandler.CurrentActivity, so
 * other code can show or hide the bar, switch tabs or react to permission results. Exiting takes a
 * second back press within two seconds.
 */
using Android.Content;
using Android.Widget;
using System;
using Android.Webkit;
using Android.Views;
using Android.App;
using Android.Net;
using Android.OS;
using System.Diagnostics;
using Android.Support.V4.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.PM;
using static Android.Support.V4.App.ActivityCompat;
using Android.Runtime;
using Newtonsoft.Json.Linq;

namespace LanlaLix
{
    /// <summary>
    /// Orientation and screen-size changes are handled in place, so rotating does not recreate the
    /// activity and rebuild the tabs.
    /// </summary>
    [Activity(Label = "次元岛", Theme = "@style/AnimActivityTheme", Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait, ResizeableActivity = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class TabActivity : FragmentActivity
    {
        Android.Support.V4.App.FragmentTabHost _tabHost;
        DateTime _lastBackPressed;
        /// <summary>
        /// Set in both OnCreate and OnResume, so it points at the instance in the foreground.
        /// </summary>
        public static TabActivity Current { get; set; }
        public static int NextIndex { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            WebEventHandler.CurrentActivity = this;
            Current = this;

            SetContentView(Resource.Layout.TabMain);
            _tabHost = (Android.Support.V4.App.FragmentTabHost)FindViewById(Resource.Id.tabhost);
            _tabHost.Setup(this, this.SupportFragmentManager, Resource.Id.tabcontent);
            _tabHost.TabChanged += TabChanged;
            MainActivity.SetStatusBarTransparent(this);

            // Each tabPages entry needs icon and name; icon is a file path relative to CachePath.
            var mainPage = WebEventHandlerBase.Config["mainPage"];
            var tabs = (JArray)mainPage["tabPages"];
            int index = 0;
            foreach (var tb in tabs)
            {
                var icon = System.IO.Path.Combine(WebEventHandlerBase.CachePath, tb["icon"].ToString());
                var bkIcon = Drawable.CreateFromPath(icon);
                var name = tb["name"].ToString();
                // page is optional: when it is absent, the null-conditional gives null and the URL
                // is just Scheme.
                var page = WebEventHandlerBase.Scheme + tb["page"]?.ToString();

                var tabItem = _tabHost.NewTabSpec(name);
                var tabIndicator = GetIndicator(name, bkIcon);
                tabItem.SetIndicator(tabIndicator);
                var bundle = new Android.OS.Bundle();
                bundle.PutString("url", page);
                // Post-increment numbers the tabs 0, 1, 2 in array order, which matches the
                // TabWidget child order used in the loop below.
                bundle.PutInt("index", index++);
                _tabHost.AddTab(tabItem, Java.Lang.Class.FromType(typeof(WebFragment)), bundle);
            }

            for (int i = 0; i < _tabHost.TabWidget.TabCount; i++)
            {
                var tabItem = _tabHost.TabWidget.GetChildAt(i);
                // Copies i on each pass; without the copy, every lambda would share the loop
                // variable and see TabCount.
                var index_t = i;
                tabItem.Click += (s, e) =>
                {
                    // NextIndex is set before CurrentTab changes, so it already holds the target
                    // when the switch and TabChanged run.
                    NextIndex = index_t;
                    _tabHost.CurrentTab = index_t;
                };
            }
        }

        /// <summary>
        /// Recolours every indicator: the current tab's icon and text become #30d1ff and all others
        /// #999999, using the view ids inflated by GetIndicator.
        /// </summary>
        private void TabChanged(object sender, TabHost.TabChangeEventArgs e)
        {
            var index = _tabHost.CurrentTab;
            for (int i = 0; i < _tabHost.TabWidget.TabCount; i++)
            {
                var tabItem = _tabHost.TabWidget.GetChildAt(i);
                var icon = tabItem.FindViewById<ImageView>(Resource.Id.iv_tab_icon);
                var text = tabItem.FindViewById<TextView>(Resource.Id.tv_tab_text);
                if (i == index)
                {
                    icon.SetColorFilter(Color.ParseColor("#30d1ff"));
                    text.SetTextColor(Color.ParseColor("#30d1ff"));
                }
                else
                {
                    icon.SetColorFilter(Color.ParseColor("#999999"));
                    text.SetTextColor(Color.ParseColor("#999999"));
                }
            }
        }

        private Android.Views.View GetIndicator(string title, Drawable icon)
        {
            // Inflated without a parent; if CreateFromPath could not load the file, the icon is
            // null and the image stays empty.
            View v = Android.Views.LayoutInflater.From(this).Inflate(Resource.Layout.tab_indicator, null);
            var vIcon = v.FindViewById<ImageView>(Resource.Id.iv_tab_icon);
            var vText = v.FindViewById<TextView>(Resource.Id.tv_tab_text);
            vIcon.SetImageDrawable(icon);
            vText.SetText(title, TextView.BufferType.Normal);
            return v;
        }

        protected override void OnResume()
        {
            base.OnResume();
            Current = this;
            WebEventHandler.CurrentActivity = this;
        }

        public void ShowTabBar()
        {
            if (_tabHost != null)
                _tabHost.TabWidget.Visibility = Android.Views.ViewStates.Visible;
        }

        public void HideTabBar()
        {
            // Gone, unlike Invisible, gives the bar's space to the content; both methods do
            // nothing until OnCreate sets _tabHost.
            if (_tabHost != null)
                _tabHost.TabWidget.Visibility = Android.Views.ViewStates.Gone;
        }

        public void SwitchTab(int index)
        {
            // Unlike a tab click, this leaves NextIndex unchanged.
            _tabHost.CurrentTab = index;
        }

        public override void OnBackPressed()
        {
            if (IsTaskRoot)
            {
                // _lastBackPressed starts at DateTime.MinValue, so the first press always shows
                // the toast and records the time; a second press within 2 seconds finishes the
                // activity.
                if (DateTime.Now - _lastBackPressed < TimeSpan.FromSeconds(2))
                {
                    Finish();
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

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            switch (requestCode)
            {
                case 666:
                    // Any non-empty result, granted or denied, runs updateGeoInfo() in
                    // WebFragment.Current; an empty result does nothing.
                    if (grantResults.Length > 0)
                    {
                        WebFragment.Current.RunJavascript("updateGeoInfo()", null);
                    }
                    break;
            }
        }
    }
}
