using System;
using System.Windows;

namespace DorleRa.AI
{
    /// <summary>
    /// Remembers where a WPF window was last closed, per named key, using DMUtil's registry
    /// storage.
    ///
    /// Placement is saved live (debounced, ~500 ms of no movement/resizing) and once more on close,
    /// stored as Left/Top/Width/Height, and clamped back onto the Windows virtual desktop on
    /// restore — so a monitor arrangement change between sessions can't strand the window off-screen.
    /// </summary>
    internal static class WindowPlacement
    {
        private const int SaveDebounceMs = 500;

        /// <summary>
        /// Restores the window's last saved bounds (if any) before it is first shown, and wires up
        /// live tracking/saving from then on. Safe to call once per window instance; call it before
        /// Show()/ShowDialog() so the first render already uses the restored position.
        /// </summary>
        public static void Attach(Window window, string key)
        {
            if (window == null || string.IsNullOrEmpty(key)) return;

            Restore(window, key);

            System.Windows.Threading.DispatcherTimer saveTimer = null;
            void scheduleSave()
            {
                // The timer is created lazily on the first move or resize, so a window that is
                // never moved has no timer; Closing still saves through the null-conditional stop.
                if (saveTimer == null)
                {
                    saveTimer = new System.Windows.Threading.DispatcherTimer(
                        System.Windows.Threading.DispatcherPriority.Background,
                        window.Dispatcher)
                    {
                        Interval = TimeSpan.FromMilliseconds(SaveDebounceMs)
                    };
                    // The tick stops the timer so a burst of movement produces one registry write,
                    // not one every 500 ms.
                    saveTimer.Tick += (s, e) =>
                    {
                        saveTimer.Stop();
                        Save(window, key);
                    };
                }
                // Restarting on every move or resize is the debounce: Save runs only after 500 ms
                // with no further change.
                saveTimer.Stop();
                saveTimer.Start();
            }

            window.LocationChanged += (s, e) => scheduleSave();
            window.SizeChanged += (s, e) => scheduleSave();
            window.Closing += (s, e) =>
            {
                // Stopping first keeps a pending tick from saving again after the window has
                // closed.
                saveTimer?.Stop();
                Save(window, key);
            };
        }

        private static void Restore(Window window, string key)
        {
            var width = RegGetInt($"{key}.Width");
            var height = RegGetInt($"{key}.Height");
            var left = RegGetInt($"{key}.Left");
            var top = RegGetInt($"{key}.Top");

            // Saved Width/Height only override the window's defaults when positive, and never
            // go below MinWidth/MinHeight.
            if (width.HasValue && width.Value > 0)
            {
                var w = (double)width.Value;
                if (!double.IsNaN(window.MinWidth)) w = Math.Max(w, window.MinWidth);
                window.Width = w;
            }
            if (height.HasValue && height.Value > 0)
            {
                var h = (double)height.Value;
                if (!double.IsNaN(window.MinHeight)) h = Math.Max(h, window.MinHeight);
                window.Height = h;
            }

            // Position is applied only when both Left and Top were stored; with either missing the
            // window keeps its own startup location.
            if (left.HasValue && top.HasValue)
            {
                double l = left.Value, t = top.Value;
                // Clamping uses the already-restored Width/Height, so a saved size that grew past
                // the desktop edge still pulls the window back on screen.
                ClampToVirtualScreen(ref l, ref t, window.Width, window.Height);
                // Manual is required, otherwise WPF ignores Left/Top and uses CenterOwner or the
                // default placement.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = l;
                window.Top = t;
            }
        }

        private static void Save(Window window, string key)
        {
            try
            {
                // RestoreBounds is the window's "normal" rectangle even while maximized, so this
                // never records a maximized-screen-sized size on the next restore.
                var rb = window.RestoreBounds;
                if (rb.IsEmpty || double.IsNaN(rb.Width) || rb.Width <= 0 ||
                    double.IsNaN(rb.Height) || rb.Height <= 0)
                {
                    // fall back to whatever Left/Top/Width/Height the window settled on, if sane.
                    var l = window.Left;
                    var t = window.Top;
                    var w = window.ActualWidth;
                    var h = window.ActualHeight;
                    if (double.IsNaN(l) || double.IsNaN(t) || w <= 0 || h <= 0) return;
                    rb = new Rect(l, t, w, h);
                }

                // Values are rounded to whole device-independent units; 100.6 is stored as 101.
                DMUtil.RegPut($"{key}.Left", (int)Math.Round(rb.Left));
                DMUtil.RegPut($"{key}.Top", (int)Math.Round(rb.Top));
                DMUtil.RegPut($"{key}.Width", (int)Math.Round(rb.Width));
                DMUtil.RegPut($"{key}.Height", (int)Math.Round(rb.Height));
            }
            catch
            {
                // best-effort persistence — never let a registry failure break a window
            }
        }

        /// <summary>
        /// Pulls the window back onto the current Windows virtual desktop if it's been recorded
        /// outside it. Left/Top are only ever shifted, never resized.
        /// </summary>
        private static void ClampToVirtualScreen(ref double left, ref double top, double width, double height)
        {
            var vLeft = SystemParameters.VirtualScreenLeft;
            var vTop = SystemParameters.VirtualScreenTop;
            var vWidth = SystemParameters.VirtualScreenWidth;
            var vHeight = SystemParameters.VirtualScreenHeight;

            if (vWidth <= 0 || vHeight <= 0) return;
            // A missing size counts as zero, so only the top-left corner is kept on the desktop.
            if (double.IsNaN(width) || width <= 0) width = 0;
            if (double.IsNaN(height) || height <= 0) height = 0;

            // Right/bottom edges are fixed first, then left/top, so a window wider than the
            // desktop ends up aligned to its left/top edge. Example: desktop 0..1920, window 800
            // wide at Left 1500 moves to Left 1120.
            if (left + width > vLeft + vWidth) left = (vLeft + vWidth) - width;
            if (top + height > vTop + vHeight) top = (vTop + vHeight) - height;
            if (left < vLeft) left = vLeft;
            if (top < vTop) top = vTop;
        }

        private static int? RegGetInt(string key)
        {
            try
            {
                var value = DMUtil.RegGet(key);
                if (value == null) return null;
                // Any unreadable or non-numeric stored value becomes null and is treated as never
                // saved.
                return Convert.ToInt32(value);
            }
            catch
            {
                return null;
            }
        }
    }
}
