/*
 * Computes system bar heights in pixels. The navigation bar height is reported only when gesture
 * navigation is off and the bar's background view is visible. The status bar height comes straight
 * from the platform dimension resource. Gesture state is read from a global setting whose key
 * depends on the device brand.
 */
using System;

using Android.Content;
using Android.Provider;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace LanlaLix
{
    public class WindowUtility
    {
        /// <summary>
        /// When gestures are off, context is cast to an Activity, so any other kind of context
        /// throws an InvalidCastException.
        /// </summary>
        public static int GetNavigationBarHeightIfRoom(Android.Content.Context context)
        {
            if (NavigationGestureEnabled(context))
            {
                return 0;
            }
            return GetCurrentNavigationBarHeight((Android.App.Activity)context);
        }

        public static bool NavigationGestureEnabled(Context context)
        {
            // A setting absent on the device reads as 0, which counts as gestures off.
            int val = Settings.Global.GetInt(context.ContentResolver, GetNavigationGestureSettingName(), 0);
            return val != 0;
        }

        /// <summary>
        /// Brand matching ignores case, so "xiaomi" and "XIAOMI" pick the same key. Empty and
        /// unlisted brands share the first key.
        /// </summary>
        public static String GetNavigationGestureSettingName()
        {
            String brand = Android.OS.Build.Brand;
            if (string.IsNullOrEmpty(brand))
                return "navigationbar_is_min";
            else if (brand.Equals("HUAWEI", StringComparison.OrdinalIgnoreCase))
            {
                return "navigationbar_is_min";
            }
            else if (brand.Equals("XIAOMI", StringComparison.OrdinalIgnoreCase))
            {
                return "force_fsg_nav_bar";
            }
            else if (brand.Equals("VIVO", StringComparison.OrdinalIgnoreCase))
            {
                return "navigation_gesture_on";
            }
            else if (brand.Equals("OPPO", StringComparison.OrdinalIgnoreCase))
            {
                return "navigation_gesture_on";
            }
            else
            {
                return "navigationbar_is_min";
            }
        }

        public static int GetCurrentNavigationBarHeight(Android.App.Activity activity)
        {
            if (IsNavigationBarShown(activity))
            {
                return GetNavigationBarHeight(activity);
            }
            else
            {
                return 0;
            }
        }

        public static bool IsNavigationBarShown(Android.App.Activity activity)
        {
            // Looks up the framework's navigation bar background view in this activity's window.
            // If the view doesn't exist, the bar is treated as hidden.
            View view = activity.FindViewById(Android.Resource.Id.NavigationBarBackground);
            if (view == null)
            {
                return false;
            }
            ViewStates visibility = view.Visibility;
            if (visibility == ViewStates.Gone || visibility == ViewStates.Invisible)
            {
                return false;
            }
            return true;
        }

        public static int GetNavigationBarHeight(Android.Content.Context context)
        {
            int result = 0;
            // GetIdentifier returns 0 when the resource doesn't exist, which leaves the height at
            // 0.
            int resourceId = context.Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            if (resourceId > 0)
            {
                result = context.Resources.GetDimensionPixelSize(resourceId);
            }
            return result;
        }

        public static int GetStatusBarHeight(Context context)
        {
            int result = 0;
            int resourceId = context.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            if (resourceId > 0)
                result = context.Resources.GetDimensionPixelSize(resourceId);
            return result;
        }
    }
}
