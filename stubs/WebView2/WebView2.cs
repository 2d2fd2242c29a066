// Stand-in for the WebView2 browser control (Microsoft.Web.WebView2.WinForms), which has no runtime on Mono:
// only the members PrintWorker calls. A plain panel paints where the page would be; the page itself is kept by
// CoreWebView2 (CoreWebView2.cs), which loads it, runs its scripts and prints it.
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.WinForms
{
    public class CoreWebView2CreationProperties
    {
        /// <summary>Kept only: every print runs the browser with a fresh profile of its own.</summary>
        public string UserDataFolder { get; set; }
    }

    public class WebView2 : Control, ISupportInitialize
    {
        private Uri source;
        private bool initializing;
        private Task initTask;

        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public bool AllowExternalDrop { get; set; }
        public double ZoomFactor { get; set; } = 1;
        public Color DefaultBackgroundColor { get => BackColor; set => BackColor = value; }
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        /// <summary>Navigates; before initialisation it starts it, and the page set last is loaded once it is done.</summary>
        public Uri Source
        {
            get => source;
            set
            {
                source = value;
                if (initializing) return;
                if (CoreWebView2 != null) _ = CoreWebView2.Navigate(value);
                else _ = EnsureCoreWebView2Async();
            }
        }

        public void BeginInit() => initializing = true;

        public void EndInit()
        {
            initializing = false;
            if (source != null) _ = EnsureCoreWebView2Async();
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null, object controllerOptions = null)
        {
            return initTask ?? (initTask = Initialize(environment));
        }

        private async Task Initialize(CoreWebView2Environment environment)
        {
            Exception error = null;
            try
            {
                // The environment is ready once the browser that prints is found.
                CoreWebView2 = new CoreWebView2(this, environment ?? await Task.Run(() => CoreWebView2Environment.Create()));
            }
            catch (Exception e)
            {
                error = e;
            }
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs(error));
            if (error != null) throw error;
            if (source != null) _ = CoreWebView2.Navigate(source);
        }

        public Task<string> ExecuteScriptAsync(string script)
        {
            if (CoreWebView2 == null) throw new InvalidOperationException("CoreWebView2 is not initialized yet.");
            return CoreWebView2.ExecuteScriptAsync(script);
        }

        internal void OnNavigationCompleted(bool ok) => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(ok));

        /// <summary>chrome.webview.postMessage in the page; the event comes later, on the window's thread.</summary>
        internal void OnWebMessage(string json)
        {
            var args = new CoreWebView2WebMessageReceivedEventArgs(json);
            if (IsHandleCreated) BeginInvoke((Action)(() => WebMessageReceived?.Invoke(this, args)));
            else WebMessageReceived?.Invoke(this, args);
        }
    }
}
