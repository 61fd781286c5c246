using System;
using Android.Runtime;

namespace Com.Weibo.Ssosdk
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.weibo.ssosdk']/interface[@name='VisitorLoginListener']"
	[global::Android.Runtime.Register ("com/weibo/ssosdk/VisitorLoginListener", "", "Com.Weibo.Ssosdk.IVisitorLoginListenerInvoker")]
	public partial interface IVisitorLoginListener : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{

		// Metadata.xml XPath method reference: path="/api/package[@name='com.weibo.ssosdk']/interface[@name='VisitorLoginListener']/method[@name='handler' and count(parameter)=1 and parameter[1][@type='com.weibo.ssosdk.WeiboSsoSdk.VisitorLoginInfo']]"
		[global::Android.Runtime.Register ("handler", "(Lcom/weibo/ssosdk/WeiboSsoSdk$VisitorLoginInfo;)V", "GetEventHandler_Lcom_weibo_ssosdk_WeiboSsoSdk_VisitorLoginInfo_Handler:Com.Weibo.Ssosdk.IVisitorLoginListenerInvoker, Weibo.Droid")]
		void EventHandler (global::Com.Weibo.Ssosdk.WeiboSsoSdk.VisitorLoginInfo p0);

	}
}
