/*
 * Runs one streamed AI design review at a time for a project and shows it in an AIReviewControl.
 * StartReviewAsync cancels and waits out any earlier run, then starts RunOneAsync with a fresh
 * token. RunOneAsync initialises the control on first use, builds the request and routes each
 * streamed event to the control. When the stream reports completion, the rendered HTML is written
 * to the current drawing's folder. Clicking element ids in the control echoes them to the active
 * drawing's command line, and after Dispose no new review can start.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace DorleRa.AI
{
    /// <summary>
    /// Per-project AI Review session. Owns an AIReviewControl and an in-flight cancellation
    /// source.
    ///
    /// StartReviewAsync cancels any in-flight review for this session before starting a new one.
    /// </summary>
    internal sealed class ProjectReviewSession : IDisposable
    {
        /// <summary>
        /// Replaced on every start, and its token is the only one whose cancellation RunOneAsync
        /// treats as silent.
        /// </summary>
        private CancellationTokenSource _cts;
        private Task _currentTask;
        /// <summary>
        /// Becomes true only after the first initialisation and ready wait both succeed, so a
        /// failed first setup is tried again on the next run.
        /// </summary>
        private bool _initialized;
        private bool _disposed;

        public string ProjectKey { get; }
        public string ProjectName { get; private set; }
        public AIReviewControl Control { get; }

        public ProjectReviewSession(string projectKey, string projectName)
        {
            ProjectKey = projectKey;
            ProjectName = projectName ?? "";
            Control = new AIReviewControl();
            Control.EidClicked += (s, e) => HandleEidClick(e);
        }

        /// <summary>
        /// Start a new review, canceling any in-flight one for this session. The first
        /// call waits for the WebView2 control to be ready before streaming.
        /// </summary>
        public async Task StartReviewAsync(
            string projectName,
            string modelData,
            string systemPromptData)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(ProjectReviewSession));
            }

            // A null name keeps the previous one.
            ProjectName = projectName ?? ProjectName;

            // The previous run is cancelled and awaited before its token source is disposed, so
            // the old stream never sees a disposed source. The check repeats, because a call made
            // meanwhile may have started a run of its own while this one waited.
            while (_currentTask != null && !_currentTask.IsCompleted)
            {
                try { _cts?.Cancel(); } catch { }
                try { await _currentTask.ConfigureAwait(true); } catch { }
            }

            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            // RunOneAsync is not awaited, so this method returns once the run reaches its first
            // pending await. The task is kept so a later call can cancel it and wait for it.
            _currentTask = RunOneAsync(modelData, systemPromptData, _cts.Token);
        }

        private async Task RunOneAsync(
            string modelData,
            string systemPromptData,
            CancellationToken cancellationToken)
        {
            try
            {
                // Read at the start, before any await, so the save goes to the folder of the
                // drawing that was current when the review began.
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
                    // Later runs reuse the ready control and only clear the previous review's
                    // output.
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

                // The endpoint comes from the DMUtil registry value AIReviewUrl when it holds a
                // string, and from the built-in address otherwise.
                var client = new AISseClient(DMUtil.RegGet("AIReviewUrl") as string ?? "https://review.example/review", null);
                await foreach (AIReviewEvent evt in client.StreamAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // Event types other than these three are ignored.
                    switch (evt.Type)
                    {
                        case "content_delta":
                            Control.AppendMarkdown(evt.Text);
                            break;
                        case "done":
                            Control.Complete(evt.InputTokens, evt.OutputTokens);
                            // Saving comes after Complete, so the rendered HTML is read only after
                            // the final token counts have been handed to the control.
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
                // Superseded by a newer review — silent.
            }
            catch (OperationCanceledException)
            {
                // Reached when cancellation did not come through this session's token, and it is
                // reported as a timeout. Cancellation through the token, whether from a newer
                // review or Dispose, ends silently in the clause above.
                Control.ShowError("Review timed out waiting for the AI service.");
            }
            catch (AIReviewException ex)
            {
                Control.ShowError(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure is shown in the control instead of escaping, since the only
                // awaiter of this task is a later StartReviewAsync, which discards its errors.
                Control.ShowError("Review failed: " + ex.Message);
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Cancels a running review without waiting for it, and any later StartReviewAsync call
            // throws ObjectDisposedException.
            try { _cts?.Cancel(); } catch { }
            _cts?.Dispose();
            _cts = null;
        }

        private static string GetDwgPrefix()
        {
            try
            {
                return Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGPREFIX") as string;
            }
            catch
            {
                return null;
            }
        }

        private async Task SaveReviewHtmlAsync(string dwgPrefix)
        {
            try
            {
                // Nothing is saved when the drawing folder is unknown or no longer exists.
                if (string.IsNullOrEmpty(dwgPrefix) || !Directory.Exists(dwgPrefix))
                {
                    return;
                }

                string html = await Control.GetRenderedHtmlAsync().ConfigureAwait(false);
                if (string.IsNullOrEmpty(html))
                {
                    return;
                }

                string filePath = Path.Combine(dwgPrefix, BuildReviewFileName());
                File.WriteAllText(filePath, html, Encoding.UTF8);
            }
            catch
            {
                // Saving the review is best-effort. Swallow so a permission/IO error
                // doesn't break the review UI flow.
            }
        }

        private string BuildReviewFileName()
        {
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HHmmss");
            string baseName = string.IsNullOrWhiteSpace(ProjectName)
                ? "Design Review " + timestamp
                : "Design Review - " + ProjectName + " - " + timestamp;
            // Each invalid file-name character becomes an underscore, so a project named "Plant 3:
            // East" gives "Design Review - Plant 3_ East - " plus the timestamp and ".html".
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                baseName = baseName.Replace(c, '_');
            }
            return baseName + ".html";
        }

        private static void HandleEidClick(EidClickEventArgs args)
        {
            if (args == null || args.Ids == null || args.Ids.Count == 0)
            {
                return;
            }

            // The ids are copied into an array that is passed as the callback's state, so the
            // callback does not depend on the event arguments.
            var ids = new string[args.Ids.Count];
            for (int i = 0; i < args.Ids.Count; i++)
            {
                ids[i] = args.Ids[i];
            }

            try
            {
                // Runs the callback in AutoCAD's application context. With no active document
                // nothing is written, and any exception from the call is swallowed.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager
                    .ExecuteInApplicationContext(
                        state =>
                        {
                            string[] refs = (string[])state;
                            Autodesk.AutoCAD.ApplicationServices.Document doc =
                                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                            if (doc == null) return;
                            doc.Editor.WriteMessage("\nAI Review: clicked EIDs " + string.Join(", ", refs) + "\n");
                        },
                        ids);
            }
            catch
            {
            }
        }
    }
}
