/*
 * Builds a read-only dialog that shows a prompt string in a scrolling, wrapping text box above a
 * single OK button, with its size and position kept through WindowPlacement. It also holds a
 * process-wide icon cache that loads an icon file from the assembly's folder at most once and
 * hands the same frame to each caller.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace DorleRa.AI
{
    /// <summary>
    /// Modal read-only window showing the resolved system prompt for AI Review.
    /// </summary>
    internal sealed class AISystemPromptWindow : Window
    {
        public AISystemPromptWindow(string systemPrompt)
        {
            Title = "System Prompt";
            Icon = AIWindowIcon.Load();
            Width = 600;
            Height = 500;
            MinWidth = 450;
            MinHeight = 300;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            var grid = new Grid { Margin = new Thickness(8) };
            // The star row gives the text box all height left over after the auto-sized button
            // row.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // A null prompt is shown as empty text, and wrapping with an automatic vertical
            // scrollbar keeps long prompts readable without horizontal scrolling.
            var promptBox = new TextBox
            {
                IsReadOnly = true,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Padding = new Thickness(4),
                Margin = new Thickness(0, 0, 0, 8),
                Background = SystemColors.ControlBrush,
                Text = systemPrompt ?? ""
            };
            Grid.SetRow(promptBox, 0);

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0)
            };
            Grid.SetRow(buttons, 1);

            // Being both default and cancel, the button answers Enter and Escape alike.
            var okButton = new Button
            {
                Content = "OK",
                IsCancel = true,
                IsDefault = true,
                MinWidth = 80,
                Padding = new Thickness(8, 4, 8, 4)
            };
            okButton.Click += (s, e) => Close();
            buttons.Children.Add(okButton);

            grid.Children.Add(promptBox);
            grid.Children.Add(buttons);

            Content = grid;

            // Called last, after the size limits and CenterOwner are set, so a restored size is
            // raised to MinWidth/MinHeight and a stored position replaces centering.
            WindowPlacement.Attach(this, "WinPlacement.AISystemPromptWindow");
        }
    }

    /// <summary>
    /// Shared icon loader for the AI Review and AI System Prompt windows.
    /// </summary>
    internal static class AIWindowIcon
    {
        private const string IconFileName = "dm_elec.ico";
        private static BitmapFrame _icon;
        /// <summary>
        /// Set before the load is tried, so a missing file or a failed decode caches null and later
        /// calls return null without trying again.
        /// </summary>
        private static bool _loaded;

        public static BitmapFrame Load()
        {
            if (_loaded)
            {
                return _icon;
            }

            _loaded = true;
            try
            {
                string asmDir = Path.GetDirectoryName(typeof(AIWindowIcon).Assembly.Location);
                if (string.IsNullOrEmpty(asmDir))
                {
                    return null;
                }

                string iconPath = Path.Combine(asmDir, IconFileName);
                if (!File.Exists(iconPath))
                {
                    return null;
                }

                // OnLoad caching reads the whole image during creation, so the file is not kept
                // open afterwards.
                _icon = BitmapFrame.Create(
                    new Uri(iconPath),
                    BitmapCreateOptions.None,
                    BitmapCacheOption.OnLoad);
            }
            catch
            {
                _icon = null;
            }

            return _icon;
        }
    }
}
