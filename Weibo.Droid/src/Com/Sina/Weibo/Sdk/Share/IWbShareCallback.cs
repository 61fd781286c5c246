using System;
using Android.Runtime;
using Com.Sina.Weibo.Sdk.Common;

namespace Com.Sina.Weibo.Sdk.Share
{
	[global::Android.Runtime.Register ("com/sina/weibo/sdk/share/WbShareCallback", "", "Com.Sina.Weibo.Sdk.Share.IWbShareCallbackInvoker")]
	public partial interface IWbShareCallback : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.share']/interface[@name='WbShareCallback']/method[@name='onCancel' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onCancel", "()V", "GetOnCancelHandler:Com.Sina.Weibo.Sdk.Share.IWbShareCallbackInvoker, Weibo.Droid")]
		void OnCancel ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.share']/interface[@name='WbShareCallback']/method[@name='onComplete' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onComplete", "()V", "GetOnCompleteHandler:Com.Sina.Weibo.Sdk.Share.IWbShareCallbackInvoker, Weibo.Droid")]
		void OnComplete ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.share']/interface[@name='WbShareCallback']/method[@name='onError' and count(parameter)=1 and parameter[1][@type='com.sina.weibo.sdk.common.UiError']]"
		[global::Android.Runtime.Register ("onError", "(Lcom/sina/weibo/sdk/common/UiError;)V", "GetOnError_Lcom_sina_weibo_sdk_common_UiError_Handler:Com.Sina.Weibo.Sdk.Share.IWbShareCallbackInvoker, Weibo.Droid")]
		void OnError (global::Com.Sina.Weibo.Sdk.Common.UiError p0);

	}
}
