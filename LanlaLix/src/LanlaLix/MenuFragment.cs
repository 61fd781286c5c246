/*
 * Shows a menu page in a WebView inside a support-library fragment, with a WebEventHandler doing
 * the loading. The static Url and Html keep the last content asked for, so every view this
 * fragment creates loads it again in OnCreateView. Html, with Url as its base, wins over Url, and
 * with neither set LoadMenuView is used. LoadUrl, LoadHtml and Reload may run before the view
 * exists, and then they only store the content or do nothing.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Support.V4.App;
using Android.Webkit;
using Android.Content;

namespace LanlaLix
{
    public class MenuFragment : Android.Support.V4.App.Fragment
    {
        WebView _webView;
        WebEventHandler _handler;
        /// <summary>
        /// Set in both OnCreateView and OnResume, so it refers to the instance that last made its
        /// view or was last resumed.
        /// </summary>
        public static MenuFragment Current { get; set; }
        public static string Url { get; set; }
        public static string Html { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override void OnResume()
        {
            base.OnResume();
            // Relies on OnCreateView having already created _webView and _handler, which the
            // fragment lifecycle does before OnResume.
            _handler.CurrentUrl = _webView.Url;
            Current = this;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Current = this;
            View view = inflater.Inflate(Resource.Layout.Menu, container, false);
            _webView = view.FindViewById<WebView>(Resource.Id.tinaWebView);
            _webView.Settings.UserAgentString += " Breeze.Android";
            // The setter exists only from API 16 (Jelly Bean), so older devices skip it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
                _webView.Settings.AllowUniversalAccessFromFileURLs = true;
            _handler = new WebEventHandler(_webView, null);
            _handler.IsMenu = true;
            if (!string.IsNullOrEmpty(Html))
                _handler.LoadString(Html, Url, false, OpenDirection.Right);
            else if (!string.IsNullOrEmpty(Url))
                _handler.LoadUrl(Url, false, OpenDirection.Right);
            else
                _handler.LoadMenuView();
            return view;
        }

        /// <summary>
        /// 加载指定Url
        /// </summary>
        public void LoadUrl(string url)
        {
            Url = url;
            // Cleared so that a view created later loads this URL rather than older HTML.
            Html = null;
            if (_handler != null)
                _handler.LoadUrl(Url, false, OpenDirection.Right);
        }

        /// <summary>
        /// 加载指定Html
        /// </summary>
        public void LoadHtml(string html, string url)
        {
            Html = html;
            Url = url;
            if (_handler != null)
                _handler.LoadString(html, url, false, OpenDirection.Right);
        }

        /// <summary>
        /// 刷新当前页面
        /// </summary>
        public void Reload()
        {
            if (_handler != null)
                _handler.Refresh();
        }
    }
}
