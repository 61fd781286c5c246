// Stand-in for the QQ SDK (Com.Tencent.Tauth): shares are printed; a login opens the QQ app for a
// result, and OnActivityResultData hands the listener the JSON answer with a new access_token,
// an error when the user refuses, or a cancel when the user backs out.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using StandIn;

namespace Com.Tencent.Tauth
{
    public interface IUiListener : IJavaObject
    {
        void OnCancel();
        void OnComplete(Java.Lang.Object p0);
        void OnError(UiError p0);
    }

    public class UiError : Java.Lang.Object
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorDetail { get; set; }
    }

    public class Tencent : Java.Lang.Object
    {
        public const int RequestLogin = 11101;
        readonly string _appId;

        Tencent(string appId) { _appId = appId; }

        public static Tencent CreateInstance(string appId, Context context) => new Tencent(appId);

        public void ShareToQQ(Activity activity, Bundle bundle, IUiListener listener) => Phone.Print("qq", "shareToQQ " + bundle);

        public void ShareToQzone(Activity activity, Bundle bundle, IUiListener listener) => Phone.Print("qq", "shareToQzone " + bundle);

        public int Login(Activity activity, string scope, IUiListener listener)
        {
            Phone.Print("qq", $"login {_appId} scope {scope}: the QQ app is open");
            Phone.WaitForResult(activity, null, RequestLogin);
            return 0;
        }

        public static bool OnActivityResultData(int requestCode, int resultCode, Intent data, IUiListener listener)
        {
            if (requestCode != RequestLogin) return false;
            if (data?.GetStringExtra("error") is string error) listener.OnError(new UiError { ErrorCode = -1, ErrorMessage = error });
            else if (resultCode == (int)Result.Ok) listener.OnComplete(new Java.Lang.String($"{{\"ret\":0,\"access_token\":\"{Guid.NewGuid():N}\"}}"));
            else listener.OnCancel();
            return true;
        }
    }
}
