/*
 * Declares what a web-page window must offer the app: loading HTML or a URL into the current or a
 * new window opened from a given side, toolbar and button control, reloading, and running
 * JavaScript whose result comes back through a callback.
 */
using Android.Content;
using System;

namespace LanlaLix
{
	public enum OpenDirection {
        Top = 0,
        Left = 1,
        Right = 2,
        Bottom = 3
    }

    public delegate void JavascriptResultHandler(string result);

    public interface IWebWindow
    {
		bool Reloading { get; set; }
        string CurrentUrl { get; }
        bool IsBeingDismissed { get; }
        string Title { get; set; }

        void LoadHtml(string html, string url, bool newWindow, OpenDirection direction);
        void LoadUrl(string url, bool newWindow, OpenDirection direction);
        void ShowButton(string name, string icon, string action);
        void HideButton();
        void SetToolbarColor(string color);
        void ShowToolbar();
        void HideToolbar();
		void Reload();
        /// <summary>
        /// The script's result reaches the caller as a string through the handler.
        /// </summary>
        void RunJavascript(String javascript, JavascriptResultHandler result);
        void LoadCompleted();
		void StartActivityForResult(Intent intent, int requestCode);
    }
}
