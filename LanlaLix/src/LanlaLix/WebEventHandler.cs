/*
 * Connects an Android WebView to the shared hybrid-app logic in WebEventHandlerBase. The
 * constructor enables JavaScript and installs nested WebViewClient and WebChromeClient subclasses
 * that forward page start, finish and error, redirects, intercepted requests and file chooser
 * calls back into the handler. The overrides then carry out page requests on the platform:
 * navigation is delegated to the IWebWindow host and then passed to the base class, while sharing,
 * social login, location, preferences, cookies, dialogs and image saving use Android services and
 * the QQ, WeChat and Weibo SDKs. Static state ties this together: Current is the latest handler
 * built, CurrentActivity must be set before the members that use it, and the Tencent and Weibo
 * clients are created lazily from it.
 */
namespace LanlaLix
{
	using Android.App;
	using Android.Content;
	using Android.Graphics;
	using Android.Net;
	using Android.OS;
	using Android.Webkit;
	using Android.Widget;
	using Java.IO;
	using Microsoft.Win32;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using Org.Json;
	using Android.Provider;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Runtime;
	using System.Security.Cryptography;
	using System.Text;
	using System.Web;
	using LanlaLix;
	using Android.Support.V4.Content;
	using Android.Support.V4.App;
	using Android.Content.PM;
	using Android.Runtime;
	using ZXing.Mobile;
	using Android.Support.V4.Content.Res;
	using Android.Views;
	using ZXing.Common;
	using ZXing;
	using Android;
	using Android.OS.Storage;

	public class WebEventHandler : WebEventHandlerBase
	{
		/// <summary>
		/// Created on the first read of Tencent and then shared by every handler instance.
		/// </summary>
		private static Com.Tencent.Tauth.Tencent _tencent = null;

		/// <summary>
		/// Set from outside this class; the SDK getters, sharing, dialogs, permission checks and
		/// GoBack all dereference it, so it must be non-null before they run.
		/// </summary>
		public static Activity CurrentActivity { get; set; }

		private Android.Webkit.WebView _webView = null;

		private IWebWindow _activity = null;

		public string CurrentUrl
		{
			get { return _currentUrl; }
			set { _currentUrl = value; }
		}

		/// <summary>
		/// Each constructor call replaces this with the new handler.
		/// </summary>
		public static WebEventHandler Current
		{
			get;
			private set;
		}

		public static Com.Tencent.Tauth.Tencent Tencent
		{
			get
			{
				// The client is bound to the application context of whichever activity is current
				// at first use; later changes of CurrentActivity don't recreate it.
				if (_tencent == null)
				{
					_tencent = Com.Tencent.Tauth.Tencent.CreateInstance(QQ_APPID, CurrentActivity.ApplicationContext);
				}
				return _tencent;
			}
		}

		private static Com.Sina.Weibo.Sdk.Openapi.IWBAPI _weibo = null;

		public static Com.Sina.Weibo.Sdk.Openapi.IWBAPI Weibo
		{
			get
			{
				// Built once from the activity current at first use: the factory creates the
				// client and RegisterApp hands it the app id and redirect constants.
				if (_weibo == null)
				{
					var authInfo = new Com.Sina.Weibo.Sdk.Auth.AuthInfo(CurrentActivity, WEIBO_APPID, WEIBO_REDIRECT, "http://lanmedex.com");
					_weibo = Com.Sina.Weibo.Sdk.Openapi.WBAPIFactory.CreateWBAPI(CurrentActivity);
					_weibo.RegisterApp(CurrentActivity, authInfo);
				}
				return _weibo;
			}
		}

        public override string LocalScheme
		{
			get { return CachePath; }
		}

		public const int REQUEST_IMAGE = 2;
		public const int REQUEST_WEIBO = 602;

		private IList<string> mSelectPath = new List<string>();

		public IValueCallback FileChooserCallback
		{
			get;
			set;
		}

		/// <summary>
		/// Enabling JavaScript and installing both clients here is what routes this WebView's page
		/// events, intercepted requests and file chooser calls into this handler.
		/// </summary>
		public WebEventHandler(Android.Webkit.WebView webView, IWebWindow activity)
		{
			_webView = webView;
			_activity = activity;
			_webView.Settings.JavaScriptEnabled = true;
			_webView.SetWebViewClient(new HybridWebViewClient(this));
			_webView.SetWebChromeClient(new HybridChromeClient(this));

			Current = this;
		}

		public override string Model()
		{
			return Build.Model;
		}

		public override string Version()
		{
			return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
		}

		public override void LoadString(string html, string url, bool newWindow = true, OpenDirection direction = OpenDirection.Right)
		{
            _activity.LoadHtml(html, url, newWindow, direction);
            // The window loads first and the base class is told afterwards, with the same window and
            // direction, so it pushes history only for a new window and keeps the current URL otherwise.
            base.LoadString(html, url, newWindow, direction);
		}

		public override void ShowWindowFromBottomToTop(string url)
		{
			if (_activity != null)
			{
                // The host shows the page as a new window sliding in from the bottom; without a
                // host neither the host nor the base class is told.
                _activity.LoadUrl(url, true,  OpenDirection.Bottom);
                base.ShowWindowFromBottomToTop(url);
			}
		}

		public override void LoadUrl(string url, bool newWindow = true, OpenDirection direction = OpenDirection.Right)
		{
			// The host performs the navigation; the base class then sees the same url, window flag
			// and direction.
			_activity.LoadUrl(url, newWindow, direction);
            base.LoadUrl(url, newWindow, direction);
		}

        public override void LoadCompleted(object sender, string url)
        {
            // The base class handles the finished page first, and FinishLoading then notifies the
            // host; this is the path OnPageFinished takes to reach the host window.
            base.LoadCompleted(sender, url);

            FinishLoading();
        }

        public override bool OpenWithExternalApp(string url)
        {
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            intent.AddCategory(Intent.CategoryDefault);

            Android.Content.PM.PackageManager manager = CurrentActivity.PackageManager;
            // Only activities that accept the default category are counted, and false tells the
            // caller that no app was found for the URL.
            var appsfound = manager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
            if (appsfound.Count > 0)
            {
                CurrentActivity.StartActivity(intent);
                return true;
            }
            // 没有找到打开应用
            return false;
        }
        
		public override void LoadMenuHtml(string html, string url)
		{
			MenuFragment.Current.LoadHtml(html, url);
		}

		public override void LoadMenuUrl(string url)
		{
			MenuFragment.Current.LoadUrl(url);
		}

		public override void OpenInWindow(string url = "", string html = "")
		{
			// Unlike LoadUrl, this passes newWindow as false and doesn't tell the base class, so
			// the page replaces the current one; non-empty html wins over url, which then only
			// goes along with it.
			HideMenu();

            if (string.IsNullOrEmpty(html))
            {
                _activity.LoadUrl(url, false,  OpenDirection.Right);
            }
            else
            {
                _activity.LoadHtml(html, url, false,  OpenDirection.Right);
            }
        }

		public override void ShowMenu()
		{

		}

		public override void HideMenu()
		{
			
		}

        public override void ToggleMenu()
        {
           
        }

        public override void SetNavigationColor(string color)
		{
			_activity.SetToolbarColor(color);
		}

		public override void ShowNavigation()
		{
            // Showing the toolbar lets the window lay out past the screen limits, and
            // HideNavigation clears the same flag.
            CurrentActivity.Window.AddFlags(WindowManagerFlags.LayoutNoLimits);
            _activity.ShowToolbar();
		}

		public override void HideNavigation()
		{
            CurrentActivity.Window.ClearFlags(WindowManagerFlags.LayoutNoLimits);
            _activity.HideToolbar();
		}

		public override void OnFileSelected(string name)
		{
			// File events reach the base class only while a host window exists.
			if ( _activity != null )
				base.OnFileSelected(name);
		}

		public override void OnFileUploaded(string hash, int index)
		{
			if ( _activity != null )
				base.OnFileUploaded(hash, index);
		}

		public override void HideButton()
		{
			if (_activity != null)
				_activity.HideButton();
		}

		public override void ShowButton(string name, string icon, string action)
		{
			if ( _activity != null )
				_activity.ShowButton(name, icon, action);
		}

		public override void OpenShare(string title, string url, string image, string target)
		{
            // The target picks the channel: wechat, moments and favorite go to WXEntryActivity as
            // friend, moment and favorite; weibo, qq and qzone use their SDKs; any other value,
            // null included, opens the system share sheet.
            if (target == "wechat")
            {
                ShareToWeChat(title, url, image, "friend");
            }
            else if (target == "moments")
            {
                ShareToWeChat(title, url, image, "moment");
            }
            else if (target == "favorite")
            {
                ShareToWeChat(title, url, image, "favorite");
            }
            else if (target == "weibo")
            {
                ShareToWeibo(title, url, image);
            }
            else if (target == "qzone")
            {
                ShareToQQ(title, url, image, target);
            }
            else if (target == "qq")
            {
                ShareToQQ(title, url, image, target);
            }
            else
            {
                Intent sendIntent = new Intent();
                sendIntent.SetAction(Intent.ActionSend);
                sendIntent.PutExtra(Intent.ExtraText, title);
                sendIntent.SetType("text/plain");
                sendIntent.PutExtra(Intent.ExtraText, url);
                sendIntent.SetType("text/plain");

                if (!string.IsNullOrEmpty(image))
                {
                    // An MD5 hash of the image URL, made into text by ByteToString, names the
                    // cached file, so the same URL always maps to the same file in cache/images
                    // and a repeat share overwrites it.
                    var md5 = MD5.Create();
                    var hash = ByteToString(md5.ComputeHash(StringToStream(image)));

                    var dir = System.IO.Path.Combine(CurrentActivity.CacheDir.AbsolutePath, "images");
                    if (!System.IO.Directory.Exists(dir))
                        System.IO.Directory.CreateDirectory(dir);

                    var thumb = System.IO.Path.Combine(dir, $"{hash}.jpg");

                    // The download runs synchronously on the calling thread, and a failed request
                    // throws out of OpenShare before any chooser opens.
                    var req = new HttpWebRequest(new System.Uri(image));
                    using var rs = req.GetResponse().GetResponseStream();
                    using var fs = new System.IO.FileStream(thumb, System.IO.FileMode.Create);
                    rs.CopyTo(fs);
                    fs.Flush();
                    fs.Close();

                    var image_file = new Java.IO.File(thumb);
                    // The cached file is exposed through a FileProvider whose authority is the
                    // package name plus ".fileprovider"; the read grant lets the chosen app open
                    // that content URI.
                    var image_uri = FileProvider.GetUriForFile(CurrentActivity, CurrentActivity.PackageName + ".fileprovider", image_file);

                    sendIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    sendIntent.SetDataAndType(image_uri, "image/*");
                    sendIntent.PutExtra(Intent.ExtraStream, image_uri);
                }
                var intent = Intent.CreateChooser(sendIntent, "分享到...");
                CurrentActivity.StartActivity(intent);
            }
		}

		private void ShareToWeChat(string title, string url, string image, string type)
		{
			Intent intent = new Intent();
			intent.PutExtra("url", url);
			intent.PutExtra("title", title);
			intent.PutExtra("image", image);
			// Any type other than friend or favorite, moment included, is sent as the moment
			// action.
			switch (type)
			{
				case "friend":
					intent.PutExtra("action", "friend");
					break;
				case "favorite":
					intent.PutExtra("action", "favorite");
					break;
				default:
					intent.PutExtra("action", "moment");
					break;
			}
			intent.SetClass(CurrentActivity, typeof(WXEntryActivity));
			CurrentActivity.StartActivity(intent);
		}

		private static Android.Net.Uri GetImageContentUri(Context context, Java.IO.File imageFile)
		{
			string filePath = imageFile.AbsolutePath;
			var cursor = context.ContentResolver.Query(
				MediaStore.Images.Media.ExternalContentUri, new String[] { MediaStore.Images.Media.InterfaceConsts.Id},
				MediaStore.Images.Media.InterfaceConsts.Data + "=? ",
				new String[] { filePath }, null);
			Android.Net.Uri result = null;
			
			if (cursor != null)
			{
				if (cursor.MoveToFirst())
				{
					int id = cursor.GetInt(cursor.GetColumnIndex(MediaStore.Images.Media.InterfaceConsts.Id));
					Android.Net.Uri baseUri = Android.Net.Uri.Parse("content://media/external/images/media");
					result = Android.Net.Uri.WithAppendedPath(baseUri, "" + id);
				}
				cursor.Close();
			}
			
			if (result == null)
			{
				ContentValues values = new ContentValues();
				values.Put(MediaStore.Images.Media.InterfaceConsts.Data, filePath);
				result = context.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);
			}
			return result;
		}

		public void ShareToWeibo(string title, string url, string image)
		{
            var message = new Com.Sina.Weibo.Sdk.Api.WeiboMultiMessage();
            var text = new Com.Sina.Weibo.Sdk.Api.TextObject();
            text.Text = title;

            message.TextObject = text;

            var mediaObject = new Com.Sina.Weibo.Sdk.Api.WebpageObject();
            mediaObject.Identify = Java.Util.UUID.RandomUUID().ToString();
            mediaObject.Title = title;
            mediaObject.Description = "分享来自云帆app";
            mediaObject.ActionUrl = url;
            mediaObject.DefaultText = "#云帆#";

            // The same memory stream first holds the downloaded image for decoding and then
            // supplies the thumbnail bytes; with no image URL, the launcher icon is compressed
            // into it at quality 85 and no ImageObject is attached.
            using (var bitmap = new MemoryStream())
            {
                if (!string.IsNullOrEmpty(image))
                {
                    using var response = LoadRemoteUrl(image);
                    var stream = response.GetResponseStream();
                    stream.CopyTo(bitmap);
                    // CopyTo leaves the position at the end, and DecodeStream reads from the
                    // current position, so the stream must be rewound first.
                    bitmap.Position = 0;

                    var thumb = Android.Graphics.BitmapFactory.DecodeStream(bitmap);

                    var imageObject = new Com.Sina.Weibo.Sdk.Api.ImageObject();
                    imageObject.SetImageData(thumb);
                    message.ImageObject = imageObject;
                }
                else
                {
                    var image_bitmap = Android.Graphics.BitmapFactory.DecodeResource(CurrentActivity.Resources, Resource.Drawable.ic_launcher);
                    image_bitmap.Compress(Bitmap.CompressFormat.Jpeg, 85, bitmap);
                }

                // With a remote image, ThumbData receives the downloaded bytes as they came, not a
                // re-encoded copy.
                mediaObject.ThumbData = bitmap.ToArray();
            }
            
            message.MediaObject = mediaObject;

            Weibo.ShareMessage(message, true);
		}

		public void ShareToQQ(string title, string url, string image, string type)
		{
			Android.OS.Bundle bundle = new Android.OS.Bundle();
			bundle.PutString("targetUrl", url);
			bundle.PutString("title", title);
			bundle.PutString("summary", "分享来自云帆app");

			// Only the qq type sends imageUrl as one string; every other type, qzone included,
			// goes to ShareToQzone with the image wrapped in a one-item list. CurrentActivity is
			// passed as the listener and becomes null when it doesn't implement IUiListener.
			if (type == "qq")
			{
				bundle.PutString("imageUrl", image);
				bundle.PutInt("req_type", 1);
				Tencent.ShareToQQ(CurrentActivity, bundle, CurrentActivity as Com.Tencent.Tauth.IUiListener);
			}
			else
			{
				IList<string> images = new List<string>();
				images.Add(image);
				bundle.PutStringArrayList("imageUrl", images);
				bundle.PutInt("req_type", 1);
				Tencent.ShareToQzone(CurrentActivity, bundle, CurrentActivity as Com.Tencent.Tauth.IUiListener);
			}
		}

		public override void Refresh()
		{
			_activity.Reload();
		}

		public override void RequestWebViewFocus()
		{
			_webView.RequestFocus(FocusSearchDirection.Down | FocusSearchDirection.Up);
		}

		public override void GoBack(string refresh = "false", string js = "")
		{
            // Pops entries while they equal the current URL, plus the first one that differs. For
            // example, with history [A, B, C] and current URL C, it pops C and then B, leaving
            // [A].
            if (History.Count > 0)
            {
                var url = History.Pop();
                while(url == _currentUrl)
                {
                    if (History.Count > 0)
                        url = History.Pop();
                    else
                    {
                        break;
                    }
                }
            }

            // A refresh argument of "true", or refresh=true in the host's current URL, sets both
            // base-class reload flags; js is kept in JavaScript before the activity closes.
            if (refresh == "true" || _activity.CurrentUrl.Contains("refresh=true") )
			{
                
                NeedReload = true;
				NeedReloadMenu = true;
			}

			JavaScript = js;

			// Going back means finishing CurrentActivity, not the host window.
			CurrentActivity.Finish();
		}

		public override void GoHome(string url = "")
		{
		
		}

		public override void RunJavascript(string javascript)
		{
			// The result arrives asynchronously and is passed, together with the original script,
			// to JavascriptResult.
			_activity.RunJavascript(javascript, (result) =>
			{
                JavascriptResult(javascript, result);
			});
		}

		public override void ShowMessageBox(string message, string title)
		{
			var dlg = new AlertDialog.Builder(CurrentActivity);
			dlg.SetMessage(message);
			dlg.SetTitle(title);
			dlg.SetPositiveButton("OK", (d, e) =>
			{
				((Dialog)d).Dismiss();
			});
			var dialog = dlg.Create();
			dialog.Show();
		}

		public override string GetValueForKey(string key)
		{
			// Every value lives as a string in the single private "LanlaLix" preference file; a
			// missing key returns an empty string.
			var sp = _webView.Context.GetSharedPreferences("LanlaLix", FileCreationMode.Private);
			return sp.GetString(key, string.Empty);
		}

		public override void SetValueForKey(string value, string key)
		{
			// Commit writes synchronously, so an immediate GetValueForKey sees the new value; note
			// that value comes before key in the parameters.
			var sp = _webView.Context.GetSharedPreferences("LanlaLix", FileCreationMode.Private);
			var ed = sp.Edit();
			ed.PutString(key, value);
			ed.Commit();
		}

		public override void SetTitle(string title)
		{
			_activity.Title = title;

            // A MainActivity host also gets its own SetTitle call, on top of the Title property
            // that every host has.
            if (_activity is MainActivity)
                (_activity as MainActivity).SetTitle(title);
        }

        public override void SetCookie(System.Net.Cookie cookie)
        {
            var cookieManager = Android.Webkit.CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            cookieManager.SetCookie(cookie.Domain, cookie.Value);
        }

        public override string GetCookie(string domain)
        {
            return Android.Webkit.CookieManager.Instance.GetCookie(domain);
        }

        public override void ClearCookie()
        {
            var cookieManager = Android.Webkit.CookieManager.Instance;
            cookieManager.SetAcceptCookie(true);
            // Removes cookies for every domain, not just one.
            cookieManager.RemoveAllCookie();
        }

		public override void PostToMainThread(Action action)
		{
			// Work posted here runs on CurrentActivity's UI thread, which Android requires for
			// touching views.
			CurrentActivity.RunOnUiThread(action);
		}

		public override string IsWeChatInstalled()
		{
			return "true";
		}

        public override string GetLocation()
        {
            Android.App.Activity activity = null;
            // A WebFragment host is resolved through TabActivity.Current and an Activity host is
            // used directly; any other host yields an empty string.
            if (_activity is WebFragment)
            {
                activity = TabActivity.Current;
            }
            else if (_activity is Android.App.Activity)
            {
                activity = _activity as Android.App.Activity;
            }
            if (activity != null)
            {
                // Without fine-location permission, this requests it under code 666 and returns
                // empty at once, so a later call is needed after the user grants it.
                if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                {
                    activity.RequestPermissions(new string[] { Manifest.Permission.AccessFineLocation }, 666);
                    return string.Empty;
                }
                var locationManager = activity.GetSystemService(Context.LocationService) as Android.Locations.LocationManager;
                var provider = Android.Locations.LocationManager.NetworkProvider;
                // GPS is preferred when enabled, otherwise the network provider; only the last
                // known fix is read, so empty also comes back when that provider has none.
                if (locationManager.IsProviderEnabled(Android.Locations.LocationManager.GpsProvider))
                {
                    provider = Android.Locations.LocationManager.GpsProvider;
                }
                var location = locationManager.GetLastKnownLocation(provider);
                if (location != null)
                {
                    // Formats, for example, {"lat":31.2,"long":121.4}.
                    return FormattableString.Invariant($"{{\"lat\":{location.Latitude},\"long\":{location.Longitude}}}");
                }
            }
            return string.Empty;
        }
        
		public override void SwitchTab(string index, string reload)
		{
			var _index = 0;
			// A null or non-numeric index leaves 0, which selects the first tab.
			int.TryParse(index, out _index);
			TabActivity.Current.SwitchTab(_index);
		}

		protected override void LoginWithQQ()
		{
			// QQ login needs a MainActivity host, which is passed both as the activity and as the
			// listener for the result; the flag is set after login starts.
			if (_activity is MainActivity)
			{
				var mainActivity = _activity as MainActivity;
				Tencent.Login(mainActivity, QQ_SCOPE, mainActivity);
				mainActivity.IsTencentInitialized = true;
			}
		}

		protected override void LoginWithWeChat()
		{
			// WeChat login reuses WXEntryActivity with a login action, the same route sharing
			// takes.
			Intent intent = new Intent();
			intent.PutExtra("action", "login");
			intent.SetClass(CurrentActivity, typeof(WXEntryActivity));
			CurrentActivity.StartActivity(intent);
		}

		protected override void LoginWithWeibo()
		{
			if (_activity is MainActivity)
			{
				var mainActivity = _activity as MainActivity;
				// Unlike the QQ path, the flag is set before authorization starts.
				mainActivity.IsWeiboInitialized = true;
				Weibo.Authorize(mainActivity);
			}
		}

        public override void SaveImage(string url)
        {
            // Without write permission, this only requests write and read storage permission and
            // returns, so the user must trigger it again. On confirmation, DownloadManager fetches
            // the URL, and DownloadCompletedReceiver saves the result to the gallery when the
            // download completes.
            if (ContextCompat.CheckSelfPermission(CurrentActivity, Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                ActivityCompat.RequestPermissions(CurrentActivity, new string[] { Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage }, 666);
            }
            else
            {
                var dlg = new AlertDialog.Builder(CurrentActivity);
                dlg.SetMessage("将这张照片保存到相册？");
                dlg.SetTitle("保存图片");
                dlg.SetPositiveButton("好的", (d, e) =>
                {
                    DownloadManager dm = (DownloadManager)_webView.Context.GetSystemService(Context.DownloadService);
                    Android.Net.Uri uri = Android.Net.Uri.Parse(url);
                    DownloadManager.Request request = new DownloadManager.Request(uri);
                    request.SetVisibleInDownloadsUi(true);
                    request.AllowScanningByMediaScanner();
                    dm.Enqueue(request);

                    ((Dialog)d).Dismiss();
                });
                dlg.SetNegativeButton("取消", (d, e) =>
                {
                    ((Dialog)d).Dismiss();
                });

                var dialog = dlg.Create();
                dialog.Show();
            }
        }

		public override void ResetRotate()
		{
			// Only a host that is an Activity can change orientation; any other host is left as it
			// is.
			if   ( _activity is Activity )
				((Activity)_activity).RequestedOrientation = ScreenOrientation.Portrait;
		}

		public override void UnlockRotate()
		{
			if ( _activity is Activity )
            	((Activity)_activity).RequestedOrientation = ScreenOrientation.Sensor;
		}

		public override void UploadFile()
		{

		}

		public override void LoggedOut()
		{
			base.LoggedOut();
		}

		public override void FinishLoading()
		{
			_activity.LoadCompleted();
		}

		public override void ShowTabBar()
		{
			if (TabActivity.Current != null)
				TabActivity.Current.ShowTabBar();
		}

		public override void ShowBadge(string value, string index)
		{

		}

		public override void HideTabBar()
		{
			if ( TabActivity.Current != null )
				TabActivity.Current.HideTabBar();
		}

		/// <summary>
		/// Forwards WebView page events to the handler, and lets the handler serve or redirect
		/// URLs.
		/// </summary>
		private class HybridWebViewClient : WebViewClient
		{
			WebEventHandler _handler = null;

			public HybridWebViewClient(WebEventHandler handler)
			{
				_handler = handler;
			}

			public override void OnPageFinished(Android.Webkit.WebView view, string url)
			{
				base.OnPageFinished(view, url);
				_handler.LoadCompleted(view, url);
			}

			public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon)
			{
				base.OnPageStarted(view, url, favicon);
				_handler.LoadStarted(view, url);
			}

			public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
			{
				// Returning true tells the WebView that the handler took the URL and the WebView
				// should not load it; HandleRedirect makes the decision.
				return _handler.HandleRedirect(request.Url.ToString());
			}

			public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, IWebResourceRequest request)
			{
				var _url = request.Url.ToString();
				// A URL the handler claims is served from its response bytes as UTF-8 with the
				// given MIME type; when it declines or returns null, the WebView loads the URL
				// normally. On Lollipop and later, headers forbid caching and carry the length, so
				// a 1,024-byte payload gets Content-Length 1024.
				if (_handler.ShouldHandleRequest(_url))
				{
					var _response = _handler.HandleRequest(_url);
					if (_response != null)
					{
						if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
						{
							var _headers = new Dictionary<string, string>();
							_headers.Add("Cache-Control", "max-age=0, private, must-revalidate");
							_headers.Add("Content-Length", _response.Data.Length.ToString());

							WebResourceResponse r = new WebResourceResponse(_response.MimeType, "UTF-8", _response.Data);
							r.ResponseHeaders = _headers;
							return r;
						}
						else
						{
							return new WebResourceResponse(_response.MimeType, "UTF-8", _response.Data);
						}
					}
				}
				return base.ShouldInterceptRequest(view, request);
			}

            public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                base.OnReceivedError(view, request, error);
                // Only main-frame failures count; a failed image or script inside the page doesn't
                // trigger LoadFailed.
                if (request.IsForMainFrame)
                    _handler.LoadFailed(view, request.Url.ToString());
            }
        }

		private class HybridChromeClient : WebChromeClient
		{
			WebEventHandler _handler = null;

			public HybridChromeClient(WebEventHandler handler)
			{
				_handler = handler;
			}

			public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, Android.Webkit.WebChromeClient.FileChooserParams fileChooserParams)
			{

				// The callback is kept on the handler so the selection can be delivered once the
				// chooser returns; returning true tells the WebView the request is handled. Only
				// images are offered, whatever fileChooserParams asks for.
				_handler.FileChooserCallback = filePathCallback;
				OpenImageChooserActivity();
				return true;
			}

			private void OpenImageChooserActivity()
			{
				var imageIntent = new Intent(Intent.ActionGetContent);
				imageIntent.AddCategory(Intent.CategoryOpenable);
				imageIntent.SetType("image/*");
				// The chooser result comes back under MainActivity.FILECHOOSER_RESULTCODE as the
				// request code.
				_handler._activity.StartActivityForResult(
					Intent.CreateChooser(imageIntent, "Image Chooser"),
					MainActivity.FILECHOOSER_RESULTCODE
				);

			}

		}

		/// <summary>
		/// Adapts the WebView's IValueCallback to a C# event; a value that arrives with no
		/// subscriber is dropped.
		/// </summary>
		public class JavascriptCallback : Java.Lang.Object, IValueCallback
		{
			public void OnReceiveValue(Java.Lang.Object value)
			{
				if (OnValueReceived != null)
					OnValueReceived(value);
			}
			public event CallbackHandler OnValueReceived;

			public delegate void CallbackHandler(Java.Lang.Object value);
		}

        public void OnCancel()
        {
		}

		/// <summary>
		/// A Weibo access token logs in as weibo. Anything else is parsed as JSON and needs an
		/// access_token field to log in as qq; for example, {"access_token":"abc"} gives
		/// OnLoggedInWith("abc", "qq"). A reply without that field does nothing.
		/// </summary>
		public void OnComplete(Java.Lang.Object p0)
		{
			if (p0 is Com.Sina.Weibo.Sdk.Auth.Oauth2AccessToken)
			{
				var token = (Com.Sina.Weibo.Sdk.Auth.Oauth2AccessToken)p0;
				OnLoggedInWith(token.AccessToken, "weibo");
				return;
			}

			var result = p0.ToString();
			var j = (JObject)JsonConvert.DeserializeObject(result);
			if (j != null && j["access_token"] != null)
			{
				var access_token = j["access_token"].ToString();
				OnLoggedInWith(access_token, "qq");
			}
        }

		public void OnError(Com.Tencent.Tauth.UiError p0)
		{
            // The message becomes a single-quoted JavaScript string literal with its quotes
            // escaped, and a null message shows an empty toast.
            RunJavascript($"toastMessage({JsonConvert.ToString(p0.ErrorMessage ?? string.Empty, '\'')})");
		}

        public override void OpenScanner()
        {
			// The scanner library is initialised with the application before the base class opens
			// the scanner.
			MobileBarcodeScanner.Initialize(CurrentActivity.Application);
            base.OpenScanner();
        }

    }
}
