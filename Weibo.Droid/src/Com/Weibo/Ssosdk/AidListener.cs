using System;
using Android.Runtime;

namespace Com.Weibo.Ssosdk
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.weibo.ssosdk']/interface[@name='AidListener']"
	[global::Android.Runtime.Register ("com/weibo/ssosdk/AidListener", "", "Com.Weibo.Ssosdk.IAidListenerInvoker")]
	public partial interface IAidListener : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{

		// Metadata.xml XPath method reference: path="/api/package[@name='com.weibo.ssosdk']/interface[@name='AidListener']/method[@name='handler' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("handler", "(Ljava/lang/String;)V", "GetEventHandler_Ljava_lang_String_Handler:Com.Weibo.Ssosdk.IAidListenerInvoker, Weibo.Droid")]
		void EventHandler (string p0);

	}
}
