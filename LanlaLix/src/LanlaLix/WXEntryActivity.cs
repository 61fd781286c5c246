/*
 * Turns an incoming intent into one WeChat SDK operation and then closes the activity. OnCreate
 * creates and registers the API object, hands the intent to the SDK with this activity as handler,
 * and dispatches on the "action" extra. The action is either a login request or a web-page share
 * to chat, timeline or favorites. The share methods read "url", "title" and "image" extras, build
 * a message with a thumbnail, and send it through the API object set up in OnCreate, so they
 * depend on OnCreate having run first. A successful login response reaching OnResp forwards its
 * auth code to WebEventHandler.Current.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Com.Tencent.MM.Sdk.Modelbase;
using System;
using Com.Tencent.MM.Sdk.Modelmsg;
using Com.Tencent.MM.Sdk.Openapi;
using Android.Graphics;

namespace LanlaLix
{
    /// <summary>
    /// The fixed Java class name and Exported = true let an outside app launch this activity
    /// directly by name.
    /// </summary>
    [Activity(Name = "com.cosplay.la.wxapi.WXEntryActivity", Exported = true)]
    public class WXEntryActivity : Activity, IWXAPIEventHandler
    {
        /// <summary>
        /// Created in OnCreate. Every other method dereferences it, so calling any of them before
        /// OnCreate would throw a NullReferenceException.
        /// </summary>
        IWXAPI _weChatApi;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

            if (_weChatApi == null)
            {
                _weChatApi = WXAPIFactory.CreateWXAPI(this, WebEventHandlerBase.WeChatAppId, false);
                _weChatApi.RegisterApp(WebEventHandlerBase.WeChatAppId);
            }

            // Passing this activity as the handler is how OnReq and OnResp get invoked when the
            // intent carries a request or response from the SDK.
            _weChatApi.HandleIntent(Intent, this);

            // A missing or unknown action matches no branch, so the activity only handles the
            // intent and then finishes.
            string action = Intent.GetStringExtra("action");

            if (action == "login")
            {
                WeChatLogin();
            }
            else if (action == "friend")
            {
                ShareToFriend();
            }
            else if (action == "moment")
            {
                ShareToMoment();
            }
            else if (action == "favorite")
            {
                ShareToFavorite();
            }
            // The share methods also call Finish themselves. This call covers the login path and
            // the no-action path.
            Finish();
        }

        /// <summary>
        /// Appends the current time in file-time ticks (100 ns units) to the prefix. For example,
        /// type "webpage" with 133000000000000000 ticks gives "webpage133000000000000000", and a
        /// null type gives only the digits.
        /// </summary>
        string BuildTransaction(string type)
        {
            return (type == null) ? DateTime.Now.ToFileTime().ToString() : type + DateTime.Now.ToFileTime().ToString();
        }

        public void OnReq(BaseReq p0)
        {
            
        }

        /// <summary>
        /// Every response is logged. Only a successful (ErrCode 0) auth response triggers a login,
        /// and share results are otherwise ignored.
        /// </summary>
        public void OnResp(BaseResp p0)
        {
			if (p0.ErrCode == 0)
			{
				if (p0.Type == ConstantsAPI.CommandSendauth)
				{
                    // The binding delivers the base type, so the same JNI handle is rewrapped as
                    // SendAuth.Resp. DoNotRegister keeps p0 as the owner of that handle.
                    SendAuth.Resp resp = Java.Lang.Object.GetObject<SendAuth.Resp>(p0.Handle, JniHandleOwnership.DoNotRegister);
					// "wechat" tags the login source for the handler, and resp.Code is the
					// temporary auth code returned by the SDK.
					WebEventHandler.Current.OnLoggedInWith(resp.Code, "wechat");
				}
			}
			Console.WriteLine(p0.ErrCode + p0.ErrStr);
        }

        /// <summary>
        /// Does nothing when the app isn't installed. The result arrives later through OnResp
        /// rather than being returned here.
        /// </summary>
        public void WeChatLogin()
        {
            if (_weChatApi.IsWXAppInstalled)
            {
                SendAuth.Req req = new SendAuth.Req();
                req.Scope = "snsapi_userinfo";
                // The package name is sent as the state value, which the SDK returns unchanged
                // with the response.
                req.State = PackageName;
                _weChatApi.SendReq(req);
            }
        }

        /// <summary>
        /// Shares the "url" page to a chat session. This is identical to the other two share
        /// methods except for req.Scene.
        /// </summary>
        public void ShareToFriend()
        {
            if (_weChatApi.IsWXAppInstalled)
            {
                string url = Intent.GetStringExtra("url");
                string title = Intent.GetStringExtra("title");
                string image = Intent.GetStringExtra("image");
                WXWebpageObject webPage = new WXWebpageObject();
                webPage.WebpageUrl = url;
                WXMediaMessage msg = new WXMediaMessage(webPage);
                msg.Title = title;
                msg.Description = "分享来自云帆APP";
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    if (!string.IsNullOrEmpty(image))
                    {
                        // The remote image is fully copied into memory before decoding. An empty
                        // or missing "image" extra falls through to the app icon instead.
                        using var response = WebEventHandlerBase.LoadRemoteUrl(image);
                        var remoteStream = response.GetResponseStream();
                        remoteStream.CopyTo(stream);
                        // CopyTo leaves the position at the end, so the stream is rewound to let
                        // DecodeStream read the image from its first byte.
                        stream.Position = 0;
                        Bitmap bitmap = BitmapFactory.DecodeStream(stream);
                        msg.SetThumbImage(bitmap);
                    }
                    else
                    {
                        // Fallback thumbnail used when no image URL was passed.
                        Bitmap thumb = BitmapFactory.DecodeResource(Resources, Resource.Drawable.icon);
                        msg.SetThumbImage(thumb);
                    }
                }

                SendMessageToWX.Req req = new SendMessageToWX.Req();
                req.Transaction = BuildTransaction("webpage");
                req.Message = msg;
                // WXSceneSession targets a single chat rather than the timeline or favorites.
                req.Scene = SendMessageToWX.Req.WXSceneSession;
                _weChatApi.SendReq(req);
            }
            Finish();
        }

        /// <summary>
        /// Same flow as ShareToFriend, but the request goes to the timeline scene.
        /// </summary>
        public void ShareToMoment()
        {
            if (_weChatApi.IsWXAppInstalled)
            {
                string url = Intent.GetStringExtra("url");
                string title = Intent.GetStringExtra("title");
                string image = Intent.GetStringExtra("image");
                WXWebpageObject webPage = new WXWebpageObject();
                webPage.WebpageUrl = url;
                WXMediaMessage msg = new WXMediaMessage(webPage);
                msg.Title = title;
                msg.Description = "分享来自云帆APP";
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    if (!string.IsNullOrEmpty(image))
                    {
                        using var response = WebEventHandlerBase.LoadRemoteUrl(image);
                        var remoteStream = response.GetResponseStream();
                        remoteStream.CopyTo(stream);
                        stream.Position = 0;
                        Bitmap bitmap = BitmapFactory.DecodeStream(stream);
                        msg.SetThumbImage(bitmap);
                    }
                    else
                    {
                        Bitmap thumb = BitmapFactory.DecodeResource(Resources, Resource.Drawable.icon);
                        msg.SetThumbImage(thumb);
                    }
                }

                SendMessageToWX.Req req = new SendMessageToWX.Req();
                req.Transaction = BuildTransaction("webpage");
                req.Message = msg;
                req.Scene = SendMessageToWX.Req.WXSceneTimeline;
                _weChatApi.SendReq(req);
            }
            Finish();
        }

        /// <summary>
        /// Same flow as ShareToFriend, but the request goes to the favorites scene.
        /// </summary>
        public void ShareToFavorite()
        {
            if (_weChatApi.IsWXAppInstalled)
            {
                string url = Intent.GetStringExtra("url");
                string title = Intent.GetStringExtra("title");
                string image = Intent.GetStringExtra("image");
                WXWebpageObject webPage = new WXWebpageObject();
                webPage.WebpageUrl = url;
                WXMediaMessage msg = new WXMediaMessage(webPage);
                msg.Title = title;
                msg.Description = "分享来自云帆APP";
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    if (!string.IsNullOrEmpty(image))
                    {
                        using var response = WebEventHandlerBase.LoadRemoteUrl(image);
                        var remoteStream = response.GetResponseStream();
                        remoteStream.CopyTo(stream);
                        stream.Position = 0;
                        Bitmap bitmap = BitmapFactory.DecodeStream(stream);
                        msg.SetThumbImage(bitmap);
                    }
                    else
                    {
                        Bitmap thumb = BitmapFactory.DecodeResource(Resources, Resource.Drawable.icon);
                        msg.SetThumbImage(thumb);
                    }
                }

                SendMessageToWX.Req req = new SendMessageToWX.Req();
                req.Transaction = BuildTransaction("webpage");
                req.Message = msg;
                req.Scene = SendMessageToWX.Req.WXSceneFavorite;
                _weChatApi.SendReq(req);
            }
            Finish();
        }
    }
}
