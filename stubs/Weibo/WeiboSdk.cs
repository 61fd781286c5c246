// Stand-in for the Weibo SDK's own types behind Weibo.Droid's interfaces: RegisterApp keeps the
// AuthInfo; ShareMessage prints the message; Authorize opens the Weibo app for a result on the
// registered activity, and AuthorizeCallback hands the listener a new Oauth2AccessToken, an error
// when the user refuses, or OnCancel when the user backs out.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using StandIn;

namespace Com.Sina.Weibo.Sdk.Auth
{
    public class AuthInfo : Java.Lang.Object
    {
        public AuthInfo(Context context, string appKey, string redirectUrl, string scope)
        {
            AppKey = appKey;
            RedirectUrl = redirectUrl;
            Scope = scope;
        }

        public string AppKey { get; }
        public string RedirectUrl { get; }
        public string Scope { get; }
    }

    public class Oauth2AccessToken : Java.Lang.Object
    {
        public string AccessToken { get; set; }
    }
}

namespace Com.Sina.Weibo.Sdk.Common
{
    public class UiError : Java.Lang.Object
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorDetail { get; set; }
    }
}

namespace Com.Sina.Weibo.Sdk.Api
{
    public class TextObject : Java.Lang.Object
    {
        public string Text { get; set; }
    }

    public class WebpageObject : Java.Lang.Object
    {
        public string Identify { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ActionUrl { get; set; }
        public string DefaultText { get; set; }
        public byte[] ThumbData { get; set; }
    }

    public class ImageObject : Java.Lang.Object
    {
        public byte[] ImageData { get; private set; }

        public void SetImageData(Bitmap bitmap)
        {
            var stream = new System.IO.MemoryStream();
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 85, stream);
            ImageData = stream.ToArray();
        }
    }

    public class WeiboMultiMessage : Java.Lang.Object
    {
        public TextObject TextObject { get; set; }
        public ImageObject ImageObject { get; set; }
        public WebpageObject MediaObject { get; set; }
    }

    public class StoryMessage : Java.Lang.Object { }
}

namespace Com.Weibo.Ssosdk
{
    public class WeiboSsoSdk
    {
        public class VisitorLoginInfo : Java.Lang.Object { }
    }
}

namespace Com.Sina.Weibo.Sdk.Openapi
{
    using Com.Sina.Weibo.Sdk.Auth;

    public static class WBAPIFactory
    {
        public static IWBAPI CreateWBAPI(Activity activity) => new WBAPI(activity);

        class WBAPI : Java.Lang.Object, IWBAPI
        {
            const int RequestAuthorize = 32973;
            Activity _activity;
            AuthInfo _authInfo;
            IWbAuthListener _listener;

            public WBAPI(Activity activity) { _activity = activity; }

            /// <summary>
            /// Both answer true here, whatever is installed.
            /// </summary>
            public bool IsWBAppInstalled => true;
            public bool IsWBAppSupportMultipleImage => true;

            public void RegisterApp(Context context, AuthInfo authInfo)
            {
                _activity = context as Activity ?? _activity;
                _authInfo = authInfo;
            }

            public void Authorize(IWbAuthListener listener)
            {
                _listener = listener;
                Phone.Print("weibo", $"authorize {_authInfo.AppKey} to {_authInfo.RedirectUrl}: the Weibo app is open");
                Phone.WaitForResult(_activity, null, RequestAuthorize);
            }

            public void AuthorizeCallback(int requestCode, int resultCode, Intent data)
            {
                if (requestCode != RequestAuthorize || _listener == null) return;
                if (data?.GetStringExtra("error") is string error) _listener.OnError(new Common.UiError { ErrorCode = -1, ErrorMessage = error });
                else if (resultCode == (int)Result.Ok) _listener.OnComplete(new Oauth2AccessToken { AccessToken = Guid.NewGuid().ToString("N") });
                else _listener.OnCancel();
            }

            public void AuthorizeClient(IWbAuthListener listener) => Authorize(listener);
            public void AuthorizeWeb(IWbAuthListener listener) => Authorize(listener);
            /// <summary>
            /// These do nothing here, so a share callback is never called and the logging and story
            /// calls have no effect.
            /// </summary>
            public void DoResultIntent(Intent intent, Share.IWbShareCallback callback) { }
            public void SetLoggerEnable(bool enable) { }
            public void ShareStory(Api.StoryMessage message) { }

            /// <summary>
            /// clientOnly is ignored here, and Weibo is never opened.
            /// </summary>
            public void ShareMessage(Api.WeiboMultiMessage message, bool clientOnly)
            {
                var page = message.MediaObject;
                Phone.Print("weibo", $"share text '{message.TextObject?.Text}', web page '{page?.Title}' '{page?.Description}' {page?.ActionUrl} {page?.DefaultText}, thumb {page?.ThumbData?.Length ?? 0} bytes"
                    + (message.ImageObject == null ? ", no image" : $", image {message.ImageObject.ImageData.Length} bytes"));
            }
        }
    }
}
