using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Composition;
using LANVELIO.AI.PrimeTranslate;
using LANVELIO.AI.PrimeTranslate.Services;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Sdl.Desktop.IntegrationApi.Interfaces;
using TranslationDtos;
using WebViewPages;

namespace Translation.WebPanel
{
    /// <summary>
    /// The Files-view control: a WebView2 showing the pages under Web/Views, whose messages go to
    /// the TranslationBridge and whose answers come back from it. Without the WebView2 runtime the
    /// control stays up and the host hands it the page's messages through ReceivePageMessageAsync.
    /// </summary>
    internal class WebPanelControl : UserControl, IUIControl
    {
        public const string StartPage = "index.html";

        internal static ServerResponse LastServerResponse;

        private readonly WebView2 _webView;

        private readonly Label _statusLabel;

        private readonly TranslationBridge _bridge;

        private bool _browserReady;

        /// <summary>
        /// Raised with each JSON message the plug-in posts to the page.
        /// </summary>
        public event Action<string> MessagePostedToPage;

        public WebPanelControl()
        {
            AppState.EnsureInitialized();
            this._bridge = AppState.Bridge;
            this._webView = new WebView2 { Dock = DockStyle.Fill, Visible = false };
            this._statusLabel = new Label { Dock = DockStyle.Top, Height = 24, Text = PluginResources.LANVELIO_AI_PrimeTranslate_FilesView };
            this.Controls.Add(this._webView);
            this.Controls.Add(this._statusLabel);
            this._bridge.WebView = this._webView;
            this._bridge.PostToPage += this.OnBridgePost;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _ = this.InitializeBrowserAsync();
        }

        private async Task InitializeBrowserAsync()
        {
            try
            {
                await new WebViewLoader(this._webView).InitializeAsync();
                this._webView.CoreWebView2.WebMessageReceived += (sender, args) => _ = this.ReceivePageMessageAsync(args.WebMessageAsJson);
                this._browserReady = true;
                this._webView.Visible = true;
                this._webView.CoreWebView2.Navigate(PrimeTranslateUi.PrimeTranslateControl.GetViewUri(StartPage) + "?lang=" + Localization2.CultureHelper.GetCultureCode());
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is WebView2RuntimeNotFoundException)
            {
                AppState.Logger()?.LogWarning("WebView2 runtime not available, the Files-view page is not shown: " + ex.Message);
                this._statusLabel.Text = PluginResources.LANVELIO_AI_PrimeTranslate_FilesView + " (WebView2 runtime not available)";
            }
        }

        /// <summary>
        /// Takes one message of the page (a JSON object), as WebView2 hands it over.
        /// </summary>
        public Task ReceivePageMessageAsync(string json)
        {
            return this._bridge.HandlePageMessageAsync(json);
        }

        private void OnBridgePost(string json)
        {
            if (this._browserReady)
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new Action(() => this._webView.CoreWebView2.PostWebMessageAsJson(json)));
                }
                else
                {
                    this._webView.CoreWebView2.PostWebMessageAsJson(json);
                }
            }
            this.MessagePostedToPage?.Invoke(json);
        }
    }
}
