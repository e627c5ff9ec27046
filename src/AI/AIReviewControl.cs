using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using Markdig;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;

namespace DorleRa.AI
{
    /// <summary>
    /// Carries the entity ids of one clicked link in the review.
    /// </summary>
    internal sealed class EidClickEventArgs : EventArgs
    {
        public EidClickEventArgs(IReadOnlyList<string> ids)
        {
            Ids = ids;
        }

        public IReadOnlyList<string> Ids { get; }
    }

    /// <summary>
    /// Shows one project's review in a WebView2 page: the markdown streamed so far as HTML, then
    /// the token counts or the error. Entity ids written as EID:1A2F (several as EID:1A2F,1A30)
    /// become links whose click raises EidClicked. Every public member may be called from any
    /// thread; the work is queued on the control's Dispatcher in call order.
    /// </summary>
    internal sealed class AIReviewControl : UserControl
    {
        private const string PageResource = "DorleRa.AI.AIReviewPage.html";
        private static readonly Regex EidPattern = new Regex(@"\bEID:([0-9A-Fa-f]+(?:,[0-9A-Fa-f]+)*)\b");
        private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();

        private readonly WebView2 _webView = new WebView2();
        private readonly TaskCompletionSource<bool> _ready = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly StringBuilder _markdown = new StringBuilder();

        public event EventHandler<EidClickEventArgs> EidClicked;

        public AIReviewControl()
        {
            Content = _webView;
            _webView.NavigationCompleted += (s, e) =>
            {
                if (e.IsSuccess)
                {
                    _ready.TrySetResult(true);
                }
                else
                {
                    _ready.TrySetException(new InvalidOperationException("The review page did not load: " + e.WebErrorStatus));
                }
            };
            _webView.WebMessageReceived += (s, e) =>
            {
                string ids = e.TryGetWebMessageAsString();
                if (!string.IsNullOrEmpty(ids))
                {
                    EidClicked?.Invoke(this, new EidClickEventArgs(ids.Split(',')));
                }
            };
        }

        /// <summary>Completes once the page has loaded after InitializeAsync.</summary>
        public Task ReadyTask => _ready.Task;

        /// <summary>Creates the WebView2 environment and loads the page. Call on the UI thread.</summary>
        public async Task InitializeAsync(string projectName, string initialMarkdown)
        {
            WebView2Bootstrap.EnsureLoaderPath();
            // A retry after a failed start takes the error's place again.
            Content = _webView;
            // The host program's folder is usually not writable, so the browser data lives in the
            // user's profile.
            string userDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorleRa", "WebView2");
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, userDataFolder).ConfigureAwait(true);
            await _webView.EnsureCoreWebView2Async(environment).ConfigureAwait(true);
            _webView.CoreWebView2.NavigateToString(LoadPage());
            await ReadyTask.ConfigureAwait(true);
            SetProjectName(projectName);
            if (!string.IsNullOrEmpty(initialMarkdown))
            {
                AppendMarkdown(initialMarkdown);
            }
        }

        public void SetProjectName(string projectName)
        {
            Post(() => Run("setProject", projectName ?? ""));
        }

        /// <summary>Empties the page for a new review.</summary>
        public void ClearContent()
        {
            Post(() =>
            {
                _markdown.Clear();
                Run("setContent", "");
                Run("setStatus", "Reviewing...");
                Run("showError", "");
            });
        }

        public void AppendMarkdown(string markdown)
        {
            Post(() =>
            {
                _markdown.Append(markdown);
                Run("setContent", ToHtml(_markdown.ToString()));
            });
        }

        public void Complete(int? inputTokens, int? outputTokens)
        {
            string status = "Review complete.";
            if (inputTokens.HasValue || outputTokens.HasValue)
            {
                status += " Tokens: " + (inputTokens?.ToString() ?? "?") + " in, " + (outputTokens?.ToString() ?? "?") + " out.";
            }
            Post(() => Run("setStatus", status));
        }

        public void ShowError(string message)
        {
            Post(() =>
            {
                // Before the page is up (no WebView2 runtime, for one) the error is shown in its place.
                if (_webView.CoreWebView2 == null)
                {
                    Content = new TextBlock { Text = message ?? "", TextWrapping = System.Windows.TextWrapping.Wrap, Margin = new System.Windows.Thickness(12) };
                    return;
                }
                Run("setStatus", "");
                Run("showError", message ?? "");
            });
        }

        /// <summary>The page as it stands, after every update queued before this call.</summary>
        public async Task<string> GetRenderedHtmlAsync()
        {
            string json = await Dispatcher.InvokeAsync(
                () => _webView.CoreWebView2.ExecuteScriptAsync("document.documentElement.outerHTML")).Task.Unwrap().ConfigureAwait(false);
            return "<!DOCTYPE html>\n" + JsonConvert.DeserializeObject<string>(json);
        }

        private static string ToHtml(string markdown)
        {
            string html = Markdown.ToHtml(markdown, Pipeline);
            return EidPattern.Replace(html, m => "<a href=\"#\" class=\"eid\" data-eids=\"" + m.Groups[1].Value + "\">" + m.Value + "</a>");
        }

        private static string LoadPage()
        {
            using (Stream stream = typeof(AIReviewControl).Assembly.GetManifestResourceStream(PageResource))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        // Always queued, never run inline, so updates from the UI thread and from pool threads
        // keep the order they were made in.
        private void Post(Action action)
        {
            Dispatcher.InvokeAsync(action);
        }

        private void Run(string function, string argument)
        {
            _webView.CoreWebView2?.ExecuteScriptAsync(function + "(" + JsonConvert.SerializeObject(argument) + ");");
        }
    }
}
