/*
 * Launch screen that stores a launch flag and turns the status bar height into a CSS variable for
 * the web content. It then unpacks assets, reloads data and checks for updates on a background
 * task, and opens TabActivity once that task ends. Failures in the task are swallowed, so
 * TabActivity opens either way.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Android.Util;
using System.Threading.Tasks;

namespace LanlaLix
{
    [Activity(Label = "次元岛", MainLauncher = true, Theme = "@style/SplashTheme", ResizeableActivity = true, Icon = "@drawable/icon", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Commit writes synchronously, so the flag is saved before the background work starts.
            var sp = GetSharedPreferences("LanlaLix", FileCreationMode.Private);
            var editor = sp.Edit();
            editor.PutString("appLaunch", "true");
            editor.Commit();

            var metrics = GetDisplayMetrics();
            // The height is divided by 20 and then by the density; for example 80 px at density 2
            // gives 2, which is formatted below as 2.0rem.
            var statusBar = WindowUtility.GetStatusBarHeight(this.ApplicationContext) / 20 / metrics.Density;
            WebEventHandlerBase.androidStatusBarHeight = string.Format("\n:root {{ --status-bar-height: {0:0.0}rem; }}", statusBar);

            var task = new Task(() =>
            {
                try
                {
                    WebEventHandlerBase.UnpackAssets();
                    WebEventHandlerBase.ReloadData();
                    WebEventHandlerBase.CheckUpdate();
                }
                catch (Exception)
                {
                }
            });
            // The continuation is attached before Start and may run off the UI thread, hence
            // RunOnUiThread; Finish removes the splash from the back stack.
            task.GetAwaiter().OnCompleted(() =>
            {
                RunOnUiThread(() =>
                {
                    Intent i = new Intent(this, typeof(TabActivity));
                    StartActivity(i);
                    Finish();
                });
            });
            task.Start();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        #region 状态栏
        public DisplayMetrics GetDisplayMetrics()
        {
            DisplayMetrics dm = new DisplayMetrics();
            // From API 17, the real metrics include the system bar areas; OnCreate uses only
            // Density.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
            {
                WindowManager.DefaultDisplay.GetRealMetrics(dm);
            }
            else
            {
                WindowManager.DefaultDisplay.GetMetrics(dm);
            }
            return dm;
        }
        #endregion
    }
}
