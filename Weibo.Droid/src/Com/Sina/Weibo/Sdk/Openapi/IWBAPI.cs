/*
 * Declares the .NET view of the Java interface com/sina/weibo/sdk/openapi/IWBAPI, so managed code
 * can drive a Java object that implements it. Each member's Register attribute pairs a Java method
 * name with its JNI signature and names a handler on IWBAPIInvoker, the type the attribute gives
 * for wrapping Java instances. The three authorize members report back through an IWbAuthListener:
 * OnComplete with an Oauth2AccessToken, OnCancel, or OnError with a UiError. DoResultIntent
 * reports share outcomes the same way through IWbShareCallback, whose OnComplete takes no token.
 * Every interface here extends IJavaObject and IDisposable, so each instance stands for a Java
 * peer object.
 */
using System;
using Android.Content;
using Android.Runtime;
using Com.Sina.Weibo.Sdk.Api;
using Com.Sina.Weibo.Sdk.Auth;
using Com.Sina.Weibo.Sdk.Share;

namespace Com.Sina.Weibo.Sdk.Openapi
{
	[global::Android.Runtime.Register ("com/sina/weibo/sdk/openapi/IWBAPI", "", "Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker")]
	public partial interface IWBAPI : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{

		/// <summary>
		/// Read-only property bound to the Java method isWBAppInstalled rather than to a field. The
		/// JNI signature ()Z means the method takes no arguments and returns a Java boolean, which
		/// arrives here as bool. Reading the property therefore stands for calling that Java method
		/// through the handler named in the attribute. Only a getter is registered, so there is no
		/// setter to bind.
		/// </summary>
		bool IsWBAppInstalled {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='isWBAppInstalled' and count(parameter)=0]"
			[global::Android.Runtime.Register ("isWBAppInstalled", "()Z", "GetIsWBAppInstalledHandler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")] get;
		}

		/// <summary>
		/// Bound the same way as IsWBAppInstalled, to isWBAppSupportMultipleImage with the same ()Z
		/// signature. It is a separate query from the installation check. A caller building a
		/// WeiboMultiMessage for ShareMessage can read it first, but the interface itself declares
		/// no link between this property and ShareMessage.
		/// </summary>
		bool IsWBAppSupportMultipleImage {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='isWBAppSupportMultipleImage' and count(parameter)=0]"
			[global::Android.Runtime.Register ("isWBAppSupportMultipleImage", "()Z", "GetIsWBAppSupportMultipleImageHandler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")] get;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='authorize' and count(parameter)=1 and parameter[1][@type='com.sina.weibo.sdk.auth.WbAuthListener']]"
		[global::Android.Runtime.Register ("authorize", "(Lcom/sina/weibo/sdk/auth/WbAuthListener;)V", "GetAuthorize_Lcom_sina_weibo_sdk_auth_WbAuthListener_Handler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")]
		void Authorize (global::Com.Sina.Weibo.Sdk.Auth.IWbAuthListener p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='authorizeCallback' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='android.content.Intent']]"
		[global::Android.Runtime.Register ("authorizeCallback", "(IILandroid/content/Intent;)V", "GetAuthorizeCallback_IILandroid_content_Intent_Handler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")]
		void AuthorizeCallback (int p0, int p1, global::Android.Content.Intent p2);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='authorizeClient' and count(parameter)=1 and parameter[1][@type='com.sina.weibo.sdk.auth.WbAuthListener']]"
		[global::Android.Runtime.Register ("authorizeClient", "(Lcom/sina/weibo/sdk/auth/WbAuthListener;)V", "GetAuthorizeClient_Lcom_sina_weibo_sdk_auth_WbAuthListener_Handler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")]
		void AuthorizeClient (global::Com.Sina.Weibo.Sdk.Auth.IWbAuthListener p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='authorizeWeb' and count(parameter)=1 and parameter[1][@type='com.sina.weibo.sdk.auth.WbAuthListener']]"
		[global::Android.Runtime.Register ("authorizeWeb", "(Lcom/sina/weibo/sdk/auth/WbAuthListener;)V", "GetAuthorizeWeb_Lcom_sina_weibo_sdk_auth_WbAuthListener_Handler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")]
		void AuthorizeWeb (global::Com.Sina.Weibo.Sdk.Auth.IWbAuthListener p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='doResultIntent' and count(parameter)=2 and parameter[1][@type='android.content.Intent'] and parameter[2][@type='com.sina.weibo.sdk.share.WbShareCallback']]"
		[global::Android.Runtime.Register ("doResultIntent", "(Landroid/content/Intent;Lcom/sina/weibo/sdk/share/WbShareCallback;)V", "GetDoResultIntent_Landroid_content_Intent_Lcom_sina_weibo_sdk_share_WbShareCallback_Handler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")]
		void DoResultIntent (global::Android.Content.Intent p0, global::Com.Sina.Weibo.Sdk.Share.IWbShareCallback p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='registerApp' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='com.sina.weibo.sdk.auth.AuthInfo']]"
		[global::Android.Runtime.Register ("registerApp", "(Landroid/content/Context;Lcom/sina/weibo/sdk/auth/AuthInfo;)V", "GetRegisterApp_Landroid_content_Context_Lcom_sina_weibo_sdk_auth_AuthInfo_Handler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")]
		void RegisterApp (global::Android.Content.Context p0, global::Com.Sina.Weibo.Sdk.Auth.AuthInfo p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='setLoggerEnable' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[global::Android.Runtime.Register ("setLoggerEnable", "(Z)V", "GetSetLoggerEnable_ZHandler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")]
		void SetLoggerEnable (bool p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='shareMessage' and count(parameter)=2 and parameter[1][@type='com.sina.weibo.sdk.api.WeiboMultiMessage'] and parameter[2][@type='boolean']]"
		[global::Android.Runtime.Register ("shareMessage", "(Lcom/sina/weibo/sdk/api/WeiboMultiMessage;Z)V", "GetShareMessage_Lcom_sina_weibo_sdk_api_WeiboMultiMessage_ZHandler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")]
		void ShareMessage (global::Com.Sina.Weibo.Sdk.Api.WeiboMultiMessage p0, bool p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.sina.weibo.sdk.openapi']/interface[@name='IWBAPI']/method[@name='shareStory' and count(parameter)=1 and parameter[1][@type='com.sina.weibo.sdk.api.StoryMessage']]"
		[global::Android.Runtime.Register ("shareStory", "(Lcom/sina/weibo/sdk/api/StoryMessage;)V", "GetShareStory_Lcom_sina_weibo_sdk_api_StoryMessage_Handler:Com.Sina.Weibo.Sdk.Openapi.IWBAPIInvoker, Weibo.Droid")]
		void ShareStory (global::Com.Sina.Weibo.Sdk.Api.StoryMessage p0);

	}
}
