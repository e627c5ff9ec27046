using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Threading.Tasks;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace DorleRa.AI
{
    /// <summary>
    /// Carries one event from an AI Design Review stream.
    /// </summary>
    public sealed class AIReviewEvent
    {
        public string Type { get; set; }
        public string Text { get; set; }
        public string Message { get; set; }
        public int? InputTokens { get; set; }
        public int? OutputTokens { get; set; }

        public static AIReviewEvent ContentDelta(string text)
        {
            return new AIReviewEvent { Type = "content_delta", Text = text };
        }

        public static AIReviewEvent Done(int? inputTokens, int? outputTokens)
        {
            return new AIReviewEvent { Type = "done", InputTokens = inputTokens, OutputTokens = outputTokens };
        }

        public static AIReviewEvent Error(string message)
        {
            return new AIReviewEvent { Type = "error", Message = message };
        }
    }

    /// <summary>
    /// Carries the parameters for starting one AI Design Review run.
    /// </summary>
    public sealed class AIReviewRequest
    {
        public string LicenseKey { get; set; }
        public string Product { get; set; }
        public string ReviewMode { get; set; }
        public string ModelData { get; set; }
        public string SystemPromptData { get; set; }
        public string User { get; set; }

        /// <summary>
        /// Null system prompt and user become empty strings so the payload always carries those
        /// fields; the other values are sent as they are.
        /// </summary>
        internal Newtonsoft.Json.Linq.JObject ToJson()
        {
            return new Newtonsoft.Json.Linq.JObject
            {
                ["licenseKey"] = LicenseKey,
                ["product"] = Product,
                ["reviewMode"] = ReviewMode,
                ["modelData"] = ModelData,
                ["systemPromptData"] = SystemPromptData ?? "",
                ["user"] = User ?? ""
            };
        }
    }

    /// <summary>
    /// Hosts the AI Design Review experience in a non-modal WPF window. One review session runs
    /// per project: the window shows whichever project's review corresponds to the currently
    /// active document. Switching between drawings keeps each session alive, so a project's
    /// review is still there when the user comes back.
    /// </summary>
    internal sealed class AIReviewWindow : Window
    {
        /// <summary>
        /// Single window shared by every project; it is created lazily and survives hide and show
        /// because closing only hides it.
        /// </summary>
        private static AIReviewWindow _instance;
        private static bool _eventsWired;

        // One session per project - keyed by the project database directory path.
        private static readonly Dictionary<string, ProjectReviewSession> _sessionsByProject =
            new Dictionary<string, ProjectReviewSession>(StringComparer.OrdinalIgnoreCase);

        // The project key each drawing last started a review under, so a drawing that was never
        // saved, or whose database lies in another folder, finds its session again.
        private static readonly Dictionary<string, string> _projectKeyByDocument =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Host grid that shows the active session's container, or an empty-state prompt when the
        // active drawing has no review (or the active drawing is one we don't track).
        private readonly Grid _hostGrid;
        private readonly TextBlock _emptyState;

        private string _currentProjectKey;

        private AIReviewWindow()
        {
            Title = "Design Review";
            Icon = AIWindowIcon.Load();
            Width = 460;
            Height = 720;
            MinWidth = 320;
            MinHeight = 400;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = true;

            _emptyState = new TextBlock
            {
                Text = "No review for this project yet.\nUse the AI->Design Review command to start one.",
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(24),
                Foreground = new SolidColorBrush(Color.FromRgb(0x66, 0x66, 0x66))
            };

            _hostGrid = new Grid();
            _hostGrid.Children.Add(_emptyState);
            Content = _hostGrid;

            SetAutoCadOwner();
            WindowPlacement.Attach(this, "WinPlacement.AIReviewWindow");

            // The handler is attached once per process even though a new window could be
            // constructed, so a DocumentActivated event never runs the switch twice.
            if (!_eventsWired)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += OnDocumentActivated;
                _eventsWired = true;
            }
        }

        /// <summary>Show the window, creating the project's session when needed and starting the first review. Must be called on the UI thread.</summary>
        public static async Task ShowAndStartReviewAsync(string projectDbPath, string projectName, string modelData, string systemPromptData)
        {
            if (_instance == null)
            {
                _instance = new AIReviewWindow();
            }

            // Falls back from the database path to the active drawing's folder, then to one shared
            // key, so a review always has a session to run in even with no project or an unsaved
            // drawing.
            string key = ProjectKeyFromDbPath(projectDbPath) ?? ProjectKeyFromActiveDocument() ?? "__no-project__";
            string docName = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?.Name;
            if (!string.IsNullOrEmpty(docName))
            {
                _projectKeyByDocument[docName] = key;
            }

            ProjectReviewSession session;
            if (!_sessionsByProject.TryGetValue(key, out session))
            {
                try
                {
                    session = new ProjectReviewSession(key, projectName);
                }
                catch (Exception ex) when (IsMissingComponent(ex))
                {
                    MessageBox.Show(
                        "The AI Design Review could not start because a required component could not be loaded:\n\n" + ex.Message +
                        "\n\nThis usually means the Microsoft Edge WebView2 files (Microsoft.Web.WebView2.*.dll) are missing from the folder " +
                        "next to the add-in. Reinstall or repair DorleRa Electrical to restore them.",
                        "Design Review", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                // The session is stored only after it was built, so a missing-component failure
                // leaves no entry and the next call tries again.
                _sessionsByProject[key] = session;
            }

            _instance.ShowSession(key, session);
            _instance.BringToFront();

            // ConfigureAwait(true) resumes on the UI thread, which the session's controls require
            // after the await.
            await session.StartReviewAsync(projectName, modelData, systemPromptData).ConfigureAwait(true);
        }

        /// <summary>Show the window for the active drawing's session. No-op when there is no session for the active drawing.</summary>
        public static void ShowWindow()
        {
            string key = ProjectKeyFromActiveDocument();
            ProjectReviewSession session = null;
            if (key != null)
            {
                _sessionsByProject.TryGetValue(key, out session);
            }
            // Without an existing session there is nothing to show, so the window is neither
            // created nor brought up; starting a review is what creates sessions.
            if (session == null)
            {
                return;
            }
            if (_instance == null)
            {
                _instance = new AIReviewWindow();
            }
            _instance.ShowSession(key, session);
            _instance.BringToFront();
        }

        private void BringToFront()
        {
            Show();
            // Show alone does not restore a minimised window, so the state is reset before
            // Activate brings it forward.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Hide instead of close: sessions live across show/hide cycles.
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }

        private void OnDocumentActivated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            Action switchToActive = SwitchToActiveDocument;
            if (!_hostGrid.Dispatcher.CheckAccess())
            {
                // DocumentActivated may arrive off the window's thread; the switch is posted at
                // Background priority rather than run there, since WPF elements may only be
                // touched on their dispatcher thread.
                _hostGrid.Dispatcher.BeginInvoke(switchToActive, System.Windows.Threading.DispatcherPriority.Background);
                return;
            }
            switchToActive();
        }

        private void SwitchToActiveDocument()
        {
            string key = ProjectKeyFromActiveDocument();
            ProjectReviewSession session = null;
            if (key != null)
            {
                _sessionsByProject.TryGetValue(key, out session);
            }
            if (session != null)
            {
                ShowSession(key, session);
            }
            else
            {
                ShowEmpty();
            }
        }

        private void ShowSession(string key, ProjectReviewSession session)
        {
            // Skips the rebuild when this session's container is already the only child, so
            // repeated activations of the same drawing leave the hosted control untouched.
            if (_currentProjectKey == key && _hostGrid.Children.Count == 1 && ReferenceEquals(_hostGrid.Children[0], session.Control))
            {
                return;
            }
            _hostGrid.Children.Clear();
            // WPF refuses to host an element that still has a different logical parent, so detach
            // the container from any panel that still holds it.
            var previousParent = session.Control.Parent as Panel;
            if (previousParent != null)
            {
                previousParent.Children.Remove(session.Control);
            }
            _hostGrid.Children.Add(session.Control);
            _currentProjectKey = key;
        }

        private void ShowEmpty()
        {
            // Already showing the prompt, so nothing to rebuild.
            if (_hostGrid.Children.Count == 1 && ReferenceEquals(_hostGrid.Children[0], _emptyState))
            {
                return;
            }
            _hostGrid.Children.Clear();
            _hostGrid.Children.Add(_emptyState);
            // Clearing the key means the next ShowSession always rebuilds, even for the project
            // shown before.
            _currentProjectKey = null;
        }

        private void SetAutoCadOwner()
        {
            try
            {
                WindowInteropHelper helper = new WindowInteropHelper(this);
                // Owning the window by the AutoCAD main window keeps it above the application and
                // minimises it along with it.
                helper.Owner = Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle;
            }
            catch
            {
                // AutoCAD main window may not be available at the time the window constructs; ignored.
            }
        }

        private static string ProjectKeyFromDbPath(string projectDbPath)
        {
            if (string.IsNullOrEmpty(projectDbPath))
            {
                return null;
            }
            try
            {
                // The key is the folder holding the project database, so every drawing saved in
                // that folder maps to the same session.
                string dir = Path.GetDirectoryName(Path.GetFullPath(projectDbPath));
                return string.IsNullOrEmpty(dir) ? null : dir;
            }
            catch
            {
                return null;
            }
        }

        private static string ProjectKeyFromActiveDocument()
        {
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc =
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                if (doc == null || string.IsNullOrEmpty(doc.Name))
                {
                    return null;
                }
                string startedKey;
                if (_projectKeyByDocument.TryGetValue(doc.Name, out startedKey))
                {
                    return startedKey;
                }
                // A drawing that was never saved has a bare name rather than a rooted path; such
                // drawings, unless they started a review, get no key and show the empty prompt.
                if (!Path.IsPathRooted(doc.Name))
                {
                    return null; // new unsaved drawing - not a project
                }
                string dir = Path.GetDirectoryName(Path.GetFullPath(doc.Name));
                return string.IsNullOrEmpty(dir) ? null : dir;
            }
            catch
            {
                return null;
            }
        }

        private static bool IsMissingComponent(Exception ex)
        {
            // Missing or broken assemblies and native libraries surface as one of these exception
            // types, possibly wrapped in other exceptions.
            for (Exception cur = ex; cur != null; cur = cur.InnerException)
            {
                if (cur is FileNotFoundException || cur is FileLoadException ||
                    cur is BadImageFormatException || cur is TypeLoadException)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
