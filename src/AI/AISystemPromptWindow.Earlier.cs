#if !RCV_HOST
using System;
using DorleRa.AI;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Autodesk.AutoCAD.ApplicationServices.Core;


namespace DorleRa.AI
{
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

            var grid = new System.Windows.Controls.Grid { Margin = new Thickness(8) };
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = GridLength.Auto });

            var textBox = new System.Windows.Controls.TextBox
            {
                IsReadOnly = true,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                Padding = new Thickness(4),
                Margin = new Thickness(0, 0, 0, 8),
                Background = System.Windows.SystemColors.ControlBrush,
                Text = systemPrompt ?? ""
            };
            System.Windows.Controls.Grid.SetRow(textBox, 0);

            var buttonPanel = new System.Windows.Controls.StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0)
            };
            System.Windows.Controls.Grid.SetRow(buttonPanel, 1);

            var okButton = new System.Windows.Controls.Button
            {
                Content = "OK",
                IsCancel = true,
                IsDefault = true,
                MinWidth = 80,
                Padding = new Thickness(8, 4, 8, 4)
            };
            okButton.Click += (s, e) => Close();
            buttonPanel.Children.Add(okButton);

            grid.Children.Add(textBox);
            grid.Children.Add(buttonPanel);
            Content = grid;
            WindowPlacement.Attach(this, "WinPlacement.AISystemPromptWindow");
        }
    }

    /// <summary>
    /// Loads the window icon from the plugin's own folder once and caches it.
    /// </summary>
    internal static class AIWindowIcon
    {
        private const string IconFileName = "dm_elec.ico";
        private static BitmapFrame _icon;
        private static bool _loaded;

        public static BitmapFrame Load()
        {
            if (_loaded) return _icon;
            _loaded = true;
            try
            {
                var pluginFolder = Path.GetDirectoryName(typeof(AIWindowIcon).Assembly.Location);
                if (string.IsNullOrEmpty(pluginFolder)) return null;

                var iconPath = Path.Combine(pluginFolder, IconFileName);
                if (!File.Exists(iconPath)) return null;

                _icon = BitmapFrame.Create(new Uri(iconPath), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            catch
            {
                _icon = null;
            }
            return _icon;
        }
    }
}
#endif // !RCV_HOST
