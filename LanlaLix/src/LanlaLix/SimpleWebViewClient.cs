/*
 * Raises OnLoadCompleted, with the WebView as sender and null event data, whenever a page finishes
 * loading.
 */
using System;
using Android.Webkit;
using Android.Graphics;

namespace LanlaLix
{
    public class SimpleWebViewClient: WebViewClient
    {
        public event EventHandler OnLoadCompleted;

        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            OnLoadCompleted?.Invoke(view, null);
        }
    }
}
