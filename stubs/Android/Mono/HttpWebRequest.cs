// Stand-in for Mono's HttpWebRequest, whose public HttpWebRequest(Uri) constructor the app calls
// and .NET makes internal. It lies in the app's namespace, where the app's code finds it before
// System.Net's class, and hands each call on to System.Net's request.
using System;
using System.Net;

namespace LanlaLix
{
#pragma warning disable SYSLIB0014
    public class HttpWebRequest
    {
        readonly System.Net.HttpWebRequest _request;

        HttpWebRequest(WebRequest request) { _request = (System.Net.HttpWebRequest)request; }

        public HttpWebRequest(Uri uri) : this(WebRequest.Create(uri)) { }

        public static explicit operator HttpWebRequest(WebRequest request) => new HttpWebRequest(request);

        public string Method { get => _request.Method; set => _request.Method = value; }
        public string Referer { get => _request.Referer; set => _request.Referer = value; }

        public WebResponse GetResponse() => _request.GetResponse();
    }
#pragma warning restore SYSLIB0014
}
