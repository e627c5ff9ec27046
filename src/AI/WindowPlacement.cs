/*
 * Remembers a WPF window's bounds in DMUtil registry values named after a key prefix and reapplies
 * them when the window is attached. Attach restores first, then saves after a 500 ms quiet spell
 * following moves or resizes, and saves at once when the window is closing. Restored values are
 * raised to the window's minimum size and pulled back inside the virtual screen, while bad or
 * missing entries are skipped.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace DorleRa.AI
{
    /// <summary>
    /// Persists Left/Top/Width/Height via DMUtil registry helpers,
    /// and restores on attach. Attach once per WPF window; the helper subscribes to
    /// LocationChanged / SizeChanged with a debounce and flushes on Closing.
    /// </summary>
    internal static class WindowPlacement
    {
        private const int SaveDebounceMs = 500;

        /// <param name="window">Window to persist; safe to pass an unloaded window.</param>
        /// <param name="key">Key prefix for the stored values (e.g. "WinPlacement.AISystemPromptWindow").</param>
        public static void Attach(Window window, string key)
        {
            if (window == null || string.IsNullOrEmpty(key))
            {
                return;
            }

            Restore(window, key);

            // Created on the first move or resize and then shared by every later change through
            // the local function's closure.
            DispatcherTimer saveTimer = null;

            void ScheduleSave()
            {
                if (saveTimer == null)
                {
                    saveTimer = new DispatcherTimer(DispatcherPriority.Background, window.Dispatcher)
                    {
                        Interval = TimeSpan.FromMilliseconds(SaveDebounceMs)
                    };
                    saveTimer.Tick += (s, e) =>
                    {
                        saveTimer.Stop();
                        Save(window, key);
                    };
                }

                // Stopping and restarting means only the last change in a burst saves: moves at 0,
                // 200 and 400 ms produce one save near 900 ms.
                saveTimer.Stop();
                saveTimer.Start();
            }

            window.LocationChanged += (s, e) => ScheduleSave();
            window.SizeChanged += (s, e) => ScheduleSave();
            // A pending delayed save is dropped and replaced by an immediate one, so the final
            // bounds are stored even inside the debounce interval.
            window.Closing += (s, e) =>
            {
                saveTimer?.Stop();
                Save(window, key);
            };
        }

        private static void Restore(Window window, string key)
        {
            int? width = RegGetInt(key + ".Width");
            int? height = RegGetInt(key + ".Height");
            int? left = RegGetInt(key + ".Left");
            int? top = RegGetInt(key + ".Top");

            if (width.HasValue && width.Value > 0)
            {
                double w = width.Value;
                // A stored width below MinWidth is raised, so 300 with a MinWidth of 450 gives
                // 450.
                if (!double.IsNaN(window.MinWidth)) w = Math.Max(w, window.MinWidth);
                window.Width = w;
            }

            if (height.HasValue && height.Value > 0)
            {
                double h = height.Value;
                if (!double.IsNaN(window.MinHeight)) h = Math.Max(h, window.MinHeight);
                window.Height = h;
            }

            // Position is applied only when both Left and Top exist. Manual startup is needed, or
            // WPF would place the window by its startup location instead of Left/Top.
            if (left.HasValue && top.HasValue)
            {
                double l = left.Value;
                double t = top.Value;
                ClampToVirtualScreen(ref l, ref t, window.Width, window.Height);
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = l;
                window.Top = t;
            }
        }

        private static void Save(Window window, string key)
        {
            try
            {
                Rect bounds = window.RestoreBounds;
                if (bounds.IsEmpty || double.IsNaN(bounds.Width) || bounds.Width <= 0
                    || double.IsNaN(bounds.Height) || bounds.Height <= 0)
                {
                    // Maximized/unloaded: fall back to current location/size.
                    double l = window.Left;
                    double t = window.Top;
                    double w = window.ActualWidth;
                    double h = window.ActualHeight;
                    // If the live values are unusable too, nothing is written and the earlier
                    // stored values stay.
                    if (double.IsNaN(l) || double.IsNaN(t) || w <= 0 || h <= 0)
                    {
                        return;
                    }

                    bounds = new Rect(l, t, w, h);
                }

                // Values are rounded to whole pixels, so a Left of 100.6 is stored as 101.
                DMUtil.RegPut(key + ".Left", (int)Math.Round(bounds.Left));
                DMUtil.RegPut(key + ".Top", (int)Math.Round(bounds.Top));
                DMUtil.RegPut(key + ".Width", (int)Math.Round(bounds.Width));
                DMUtil.RegPut(key + ".Height", (int)Math.Round(bounds.Height));
            }
            catch
            {
                // Best effort; never throw out of the placement helper.
            }
        }

        private static void ClampToVirtualScreen(ref double left, ref double top, double width, double height)
        {
            double vsLeft = SystemParameters.VirtualScreenLeft;
            double vsTop = SystemParameters.VirtualScreenTop;
            double vsWidth = SystemParameters.VirtualScreenWidth;
            double vsHeight = SystemParameters.VirtualScreenHeight;

            // An unknown virtual screen leaves the position unchanged.
            if (vsWidth <= 0 || vsHeight <= 0)
            {
                return;
            }

            // Unknown sizes count as zero, so only the top-left corner is kept on screen.
            if (double.IsNaN(width) || width <= 0)
            {
                width = 0;
            }
            if (double.IsNaN(height) || height <= 0)
            {
                height = 0;
            }

            // Right and bottom edges are pulled in first, then left and top. On a screen 0..1920
            // wide, Left 1800 with Width 600 becomes 1320, and a window wider than the screen ends
            // up at the screen's left edge.
            if (left + width > vsLeft + vsWidth)
            {
                left = vsLeft + vsWidth - width;
            }
            if (top + height > vsTop + vsHeight)
            {
                top = vsTop + vsHeight - height;
            }
            if (left < vsLeft)
            {
                left = vsLeft;
            }
            if (top < vsTop)
            {
                top = vsTop;
            }
        }

        private static int? RegGetInt(string key)
        {
            try
            {
                object val = DMUtil.RegGet(key);
                if (val == null)
                {
                    return null;
                }

                // A value that cannot be converted to int makes the lookup return null, so that
                // entry is skipped like a missing one.
                return Convert.ToInt32(val);
            }
            catch
            {
                return null;
            }
        }
    }
}
