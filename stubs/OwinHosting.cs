// Stand-in for the OWIN self-host (Microsoft.Owin.Hosting), which is not served: WebApp.Start listens
// on the url with HttpListener until the returned object is disposed.
using System;
using System.Net;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(string url)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            return listener;
        }
    }
}
