using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace DorleRa.AI
{
#if !RCV_HOST
    /// <summary>
    /// Holds one design-review session for a given project. The review control is initialized
    /// on the first review and reused for subsequent reviews.
    /// </summary>
    internal sealed class ProjectReviewSession : IDisposable
    {
        public string ProjectKey { get; }
        public string ProjectName { get; private set; }
        public AIReviewControl Control { get; }

        private CancellationTokenSource _cts;
        private Task _currentTask;
        private bool _initialized;
        private bool _disposed;

        public ProjectReviewSession(string projectKey, string projectName)
        {
            ProjectKey = projectKey;
            ProjectName = projectName ?? "";
            Control = new AIReviewControl();
            Control.EidClicked += (s, e) => HandleEidClick(e);
        }

        /// <summary>
        /// Starts (or restarts) a full review. On first call, defers to InitializeAsync which
        /// creates the WebView2 then runs the review. On subsequent calls the existing WebView2
        /// is reused: content is cleared, project name updated, and the review restarted
        /// directly. Any in-flight review is cancelled first.
        /// </summary>
        public async Task StartReviewAsync(string projectName, string modelData, string systemPromptData)
        {
            if (_disposed) throw new ObjectDisposedException(nameof(ProjectReviewSession));
            ProjectName = projectName ?? ProjectName;

            while (_currentTask != null && !_currentTask.IsCompleted)
            {
                try { _cts?.Cancel(); } catch { }
                try { await _currentTask.ConfigureAwait(true); } catch { }
            }

            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            _currentTask = RunOneAsync(modelData, systemPromptData, _cts.Token);
        }

        private async Task RunOneAsync(string modelData, string systemPromptData, CancellationToken cancellationToken)
        {
            try
            {
                string dwgPrefix = GetDwgPrefix();

                if (!_initialized)
                {
                    await Control.InitializeAsync(ProjectName, "").ConfigureAwait(true);
                    await Control.ReadyTask.ConfigureAwait(true);
                    Control.SetProjectName(ProjectName);
                    _initialized = true;
                }
                else
                {
                    Control.ClearContent();
                    Control.SetProjectName(ProjectName);
                }

                var request = new AIReviewRequest
                {
                    LicenseKey = AIReviewClient.GetLicenseKey(),
                    Product = "dm-electrical",
                    ReviewMode = "final",
                    ModelData = modelData,
                    SystemPromptData = systemPromptData,
                    User = AIReviewClient.GetUserDescriptor()
                };

                var client = new AISseClient("https://review-service.example/review", null);

                await foreach (var evt in client.StreamAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    switch (evt.Type)
                    {
                        case "content_delta":
                            Control.AppendMarkdown(evt.Text);
                            break;
                        case "done":
                            Control.Complete(evt.InputTokens, evt.OutputTokens);
                            await SaveReviewHtmlAsync(dwgPrefix).ConfigureAwait(false);
                            break;
                        case "error":
                            Control.ShowError(evt.Message);
                            break;
                    }
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                // cancelled by StartReviewAsync being called again while a review was in flight;
                // don't touch the Control here since the new RunOneAsync is already driving it.
            }
            catch (OperationCanceledException)
            {
                Control.ShowError("Review timed out waiting for the AI service.");
            }
            catch (AIReviewException ex)
            {
                Control.ShowError(ex.Message);
            }
            catch (Exception ex)
            {
                Control.ShowError("Review failed: " + ex.Message);
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try { _cts?.Cancel(); } catch { }
            _cts?.Dispose();
            _cts = null;
        }

        private static string? GetDwgPrefix()
        {
            try { return Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGPREFIX") as string; }
            catch { return null; }
        }

        /// <summary>
        /// Saves the rendered review into the drawing's folder as an HTML file named from the
        /// project name and current date/time. Uses the drawing-folder path captured before the
        /// review started streaming.
        /// </summary>
        private async Task SaveReviewHtmlAsync(string? dwgPrefix)
        {
            try
            {
                if (string.IsNullOrEmpty(dwgPrefix) || !Directory.Exists(dwgPrefix)) return;

                var html = await Control.GetRenderedHtmlAsync().ConfigureAwait(false);
                if (string.IsNullOrEmpty(html)) return;

                var fileName = BuildReviewFileName();
                var fullPath = Path.Combine(dwgPrefix, fileName);
                File.WriteAllText(fullPath, html, System.Text.Encoding.UTF8);
            }
            catch
            {
                // best-effort save; don't break the review experience over a file write failure
            }
        }

        private string BuildReviewFileName()
        {
            var stamp = DateTime.Now.ToString("yyyy-MM-dd HHmmss");
            var name = string.IsNullOrWhiteSpace(ProjectName)
                ? $"Design Review {stamp}"
                : $"Design Review - {ProjectName} - {stamp}";
            // strip filesystem-illegal characters
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name + ".html";
        }

        /// <summary>
        /// Called when a user clicks an entity ID link. Writes the clicked IDs to the active
        /// document's command line from the application context.
        /// </summary>
        private static void HandleEidClick(EidClickEventArgs args)
        {
            if (args == null || args.Ids == null || args.Ids.Count == 0) return;
            var ids = new string[args.Ids.Count];
            for (var i = 0; i < args.Ids.Count; i++) ids[i] = args.Ids[i];

            try
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.ExecuteInApplicationContext((state) =>
                {
                    var eids = (string[])state;
                    var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                    if (doc == null) return;
                    doc.Editor.WriteMessage($"\nAI Review: clicked EIDs {string.Join(", ", eids)}\n");
                }, ids);
            }
            catch
            {
            }
        }
    }
#endif // !RCV_HOST
}
