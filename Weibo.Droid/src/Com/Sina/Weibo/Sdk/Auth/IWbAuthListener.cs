using System;
using Android.Runtime;
using Com.Sina.Weibo.Sdk.Common;

namespace Com.Sina.Weibo.Sdk.Auth
{
	[global::Android.Runtime.Register ("com/sina/weibo/sdk/auth/WbAuthListener", "", "Com.Sina.Weibo.Sdk.Auth.IWbAuthListenerInvoker")]
	public partial interface IWbAuthListener : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.auth']/interface[@name='WbAuthListener']/method[@name='onCancel' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onCancel", "()V", "GetOnCancelHandler:Com.Sina.Weibo.Sdk.Auth.IWbAuthListenerInvoker, Weibo.Droid")]
		void OnCancel ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.auth']/interface[@name='WbAuthListener']/method[@name='onComplete' and count(parameter)=1 and parameter[1][@type='com.sina.weibo.sdk.auth.Oauth2AccessToken']]"
		[global::Android.Runtime.Register ("onComplete", "(Lcom/sina/weibo/sdk/auth/Oauth2AccessToken;)V", "GetOnComplete_Lcom_sina_weibo_sdk_auth_Oauth2AccessToken_Handler:Com.Sina.Weibo.Sdk.Auth.IWbAuthListenerInvoker, Weibo.Droid")]
		void OnComplete (global::Com.Sina.Weibo.Sdk.Auth.Oauth2AccessToken p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.auth']/interface[@name='WbAuthListener']/method[@name='onError' and count(parameter)=1 and parameter[1][@type='com.sina.weibo.sdk.common.UiError']]"
		[global::Android.Runtime.Register ("onError", "(Lcom/sina/weibo/sdk/common/UiError;)V", "GetOnError_Lcom_sina_weibo_sdk_common_UiError_Handler:Com.Sina.Weibo.Sdk.Auth.IWbAuthListenerInvoker, Weibo.Droid")]
		void OnError (global::Com.Sina.Weibo.Sdk.Common.UiError p0);

	}
}
