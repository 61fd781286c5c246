// Stand-in for the WeChat SDK (Com.Tencent.MM.Sdk): WeChat is installed; SendReq prints the
// request, and a SendAuth request is answered by starting the app's WXEntryActivity with the
// answer (ErrCode 0, a new code each time), which HandleIntent hands to OnResp.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Graphics;
using Com.Tencent.MM.Sdk.Modelbase;
using Com.Tencent.MM.Sdk.Modelmsg;
using StandIn;

namespace Com.Tencent.MM.Sdk.Modelbase
{
    public abstract class BaseReq : Java.Lang.Object
    {
        public string Transaction { get; set; }
        public abstract int Type { get; }
    }

    public abstract class BaseResp : Java.Lang.Object
    {
        public int ErrCode { get; set; }
        public string ErrStr { get; set; }
        public abstract int Type { get; }
    }
}

namespace Com.Tencent.MM.Sdk.Modelmsg
{
    using Com.Tencent.MM.Sdk.Openapi;

    public class SendAuth
    {
        public class Req : BaseReq
        {
            public string Scope { get; set; }
            public string State { get; set; }
            public override int Type => ConstantsAPI.CommandSendauth;
        }

        public class Resp : BaseResp
        {
            public string Code { get; set; }
            public override int Type => ConstantsAPI.CommandSendauth;
        }
    }

    public class SendMessageToWX
    {
        public class Req : BaseReq
        {
            public const int WXSceneSession = 0;
            public const int WXSceneTimeline = 1;
            public const int WXSceneFavorite = 2;
            public WXMediaMessage Message { get; set; }
            public int Scene { get; set; }
            public override int Type => ConstantsAPI.CommandSendmessageToWx;
        }
    }

    public interface IMediaObject { }

    public class WXWebpageObject : Java.Lang.Object, IMediaObject
    {
        public string WebpageUrl { get; set; }
    }

    public class WXMediaMessage : Java.Lang.Object
    {
        public WXMediaMessage(IMediaObject mediaObject) { MediaObject = mediaObject; }
        public IMediaObject MediaObject { get; }
        public string Title { get; set; }
        public string Description { get; set; }
        public byte[] ThumbData { get; set; }

        public void SetThumbImage(Bitmap thumb)
        {
            var stream = new System.IO.MemoryStream();
            thumb.Compress(Bitmap.CompressFormat.Jpeg, 85, stream);
            ThumbData = stream.ToArray();
        }
    }
}

namespace Com.Tencent.MM.Sdk.Openapi
{
    public static class ConstantsAPI
    {
        public const int CommandSendauth = 1;
        public const int CommandSendmessageToWx = 2;
    }

    public interface IWXAPIEventHandler
    {
        void OnReq(BaseReq p0);
        void OnResp(BaseResp p0);
    }

    public interface IWXAPI
    {
        bool IsWXAppInstalled { get; }
        bool RegisterApp(string appId);
        bool HandleIntent(Intent intent, IWXAPIEventHandler handler);
        bool SendReq(BaseReq req);
    }

    public static class WXAPIFactory
    {
        /// <summary>
        /// The app id and the signature check are ignored here.
        /// </summary>
        public static IWXAPI CreateWXAPI(Context context, string appId, bool checkSignature) => new WXAPI(context);

        class WXAPI : IWXAPI
        {
            const string Answer = "_wxapi_baseresp";
            static readonly string[] Scenes = { "Session", "Timeline", "Favorite" };
            readonly Context _context;

            public WXAPI(Context context) { _context = context; }

            /// <summary>
            /// Always true here, where the SDK checks whether WeChat is installed.
            /// </summary>
            public bool IsWXAppInstalled => true;

            public bool RegisterApp(string appId) => true;

            public bool HandleIntent(Intent intent, IWXAPIEventHandler handler)
            {
                if (!(intent.Extras.TryGetValue(Answer, out var resp) && resp is BaseResp answer)) return false;
                handler.OnResp(answer);
                return true;
            }

            public bool SendReq(BaseReq req)
            {
                if (req is SendMessageToWX.Req send)
                {
                    // Only web page messages are handled here, and any other media object throws
                    // InvalidCastException.
                    var page = (WXWebpageObject)send.Message.MediaObject;
                    Phone.Print("wechat", $"web page to {Scenes[send.Scene]}: '{send.Message.Title}' '{send.Message.Description}' {page.WebpageUrl}, thumb {send.Message.ThumbData?.Length ?? 0} bytes");
                }
                else if (req is SendAuth.Req auth)
                {
                    Phone.Print("wechat", $"SendAuth scope {auth.Scope} state {auth.State}");
                    var entry = _context.GetType().Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.Name == _context.PackageName + ".wxapi.WXEntryActivity");
                    // Login always succeeds here with no step by the user, where WeChat's answer
                    // depends on what the user chooses.
                    var answer = new SendAuth.Resp { ErrCode = 0, Code = Guid.NewGuid().ToString("N") };
                    _context.StartActivity(new Intent(_context, entry).PutExtra(Answer, answer));
                }
                return true;
            }
        }
    }
}
