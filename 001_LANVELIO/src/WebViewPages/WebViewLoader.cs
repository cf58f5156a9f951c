/*
 * Wraps a WinForms WebView2 control and initializes its browser core when asked.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.WinForms;

namespace WebViewPages
{
    internal class WebViewLoader
    {
        private readonly WebView2 _webView;

        public WebViewLoader(WebView2 webView)
        {
            _webView = webView ?? throw new ArgumentNullException("webView");
        }

        public async Task InitializeAsync()
        {
            // Passing null uses the default WebView2 environment.
            await _webView.EnsureCoreWebView2Async(null);
        }
    }
}
