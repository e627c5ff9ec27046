using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DorleRa
{
    /// <summary>
    /// Shared helpers: text matching, registry settings under HKEY_CURRENT_USER\Software\DorleRa,
    /// and the small dialogs and shell calls the licence code uses.
    /// </summary>
    public static class DMUtil
    {
        private const string RegistryKey = @"Software\DorleRa";

        /// <summary>
        /// Number of single-character insertions, deletions and substitutions that turn one text
        /// into the other; the comparison is case-sensitive.
        /// </summary>
        public static int LevenshteinDistance(string source, string target)
        {
            source = source ?? "";
            target = target ?? "";
            int[] previous = new int[target.Length + 1];
            int[] current = new int[target.Length + 1];
            for (int j = 0; j <= target.Length; j++)
            {
                previous[j] = j;
            }
            for (int i = 1; i <= source.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= target.Length; j++)
                {
                    int cost = source[i - 1] == target[j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                int[] swap = previous;
                previous = current;
                current = swap;
            }
            return previous[target.Length];
        }

        /// <summary>
        /// Jaccard similarity of the two texts' sets of whitespace-separated words, ignoring case:
        /// shared words over all distinct words, from 0 to 1. Punctuation is part of a word, so
        /// callers strip it first where they want that.
        /// </summary>
        public static double CalculateTrueJaccardSimilarity(string first, string second)
        {
            char[] separators = { ' ', '\t', '\r', '\n' };
            var firstWords = new HashSet<string>((first ?? "").Split(separators, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
            var allWords = new HashSet<string>((second ?? "").Split(separators, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
            int shared = firstWords.Count(allWords.Contains);
            allWords.UnionWith(firstWords);
            if (allWords.Count == 0)
            {
                return 0.0;
            }
            return (double)shared / allWords.Count;
        }

        /// <summary>
        /// Returns the stored value, or null when the setting or the key is absent.
        /// </summary>
        public static object RegGet(string sName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKey))
            {
                return key?.GetValue(sName);
            }
        }

        public static void RegPut(string sName, string sValue)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                key.SetValue(sName, sValue ?? "", RegistryValueKind.String);
            }
        }

        public static void RegPut(string sName, int iValue)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                key.SetValue(sName, iValue, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Like C's atoi: the leading optional sign and digits after any leading white space; 0
        /// when there are none.
        /// </summary>
        public static int atoi(string s)
        {
            string text = (s ?? "").TrimStart();
            int end = text.Length > 0 && (text[0] == '-' || text[0] == '+') ? 1 : 0;
            while (end < text.Length && char.IsDigit(text[end]))
            {
                end++;
            }
            int value;
            return int.TryParse(text.Substring(0, end), out value) ? value : 0;
        }

        public static string MakePlural(int iCount, string sSingular, string sPlural)
        {
            return iCount == 1 ? sSingular : sPlural;
        }

        /// <summary>
        /// Opens the page in the user's browser.
        /// </summary>
        public static void Browse(string sUrl)
        {
            try
            {
                Process.Start(sUrl);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("Unable to open " + sUrl, "DorleRa Electrical");
            }
        }

        private const string SupportEmail = "support@vendor.example";

        /// <summary>
        /// Asks the user to pick one of the buttons and returns its 1-based number. iDefault is the
        /// button Enter presses; closing the dialog also counts as that choice.
        /// </summary>
        public static int DoTaskDialog(string sProgramName, string sTitle, string sText, string sButton1, string sButton2, int iDefault)
        {
            return ShowTaskDialog("DorleRa " + sProgramName, sTitle, sText, new[] { sButton1, sButton2 }, iDefault);
        }

        public static int DoTaskDialog(string sProgramName, string sTitle, string sText, string sButton1, string sButton2, string sButton3, int iDefault)
        {
            return ShowTaskDialog("DorleRa " + sProgramName, sTitle, sText, new[] { sButton1, sButton2, sButton3 }, iDefault);
        }

        public static int DoTaskDialog(string sProgramName, string sTitle, string sText, string sButton1, string sButton2, string sButton3, string sButton4, int iDefault)
        {
            return ShowTaskDialog("DorleRa " + sProgramName, sTitle, sText, new[] { sButton1, sButton2, sButton3, sButton4 }, iDefault);
        }

        /// <summary>
        /// Shows the problem and offers to write to support: the mail opens with the subject and
        /// body filled in.
        /// </summary>
        public static void EmailTaskDialog(string sTitle, string sText, string sSubject, string sBody)
        {
            EmailTaskDialog("Electrical", sTitle, sText, sSubject, sBody, "Close");
        }

        public static void EmailTaskDialog(string sProgramName, string sTitle, string sText, string sSubject, string sBody)
        {
            EmailTaskDialog(sProgramName, sTitle, sText, sSubject, sBody, "Close");
        }

        /// <summary>
        /// sCloseButton labels the button that closes the dialog without writing.
        /// </summary>
        public static void EmailTaskDialog(string sProgramName, string sTitle, string sText, string sSubject, string sBody, string sCloseButton)
        {
            if (ShowTaskDialog("DorleRa " + sProgramName, sTitle, sText, new[] { "Ask for help by email to " + SupportEmail, sCloseButton }, 2) == 1)
            {
                Browse("mailto:" + SupportEmail + "?subject=" + Uri.EscapeDataString(sSubject) + "&body=" + Uri.EscapeDataString(sBody));
            }
        }

        /// <summary>
        /// Like EmailTaskDialog; the mail also tells support about this computer.
        /// </summary>
        public static void EmailDiagnosticTaskDialog(string sProgramName, string sTitle, string sText, string sSubject, string sBody)
        {
            string sDiagnostics = "\n\nDorleRa " + sProgramName + " " + typeof(DMUtil).Assembly.GetName().Version
                + "\nOS: " + Environment.OSVersion
                + "\nCLR: " + Environment.Version
                + "\nUser: " + Environment.UserName + ", " + Environment.MachineName;
            EmailTaskDialog(sProgramName, sTitle, sText, sSubject, sBody + sDiagnostics, "Close");
        }

        private static int ShowTaskDialog(string sCaption, string sTitle, string sText, string[] buttons, int iDefault)
        {
            using (Form dialog = new Form())
            {
                dialog.Text = sCaption;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterScreen;
                dialog.MinimizeBox = false;
                dialog.MaximizeBox = false;
                dialog.ShowInTaskbar = false;
                dialog.AutoSize = true;
                dialog.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(12) };
                dialog.Controls.Add(panel);

                Label title = new Label { Text = sTitle, AutoSize = true, MaximumSize = new Size(440, 0) };
                title.Font = new Font(title.Font.FontFamily, title.Font.Size + 2, FontStyle.Bold);
                panel.Controls.Add(title);
                if (sText != "")
                {
                    panel.Controls.Add(new Label { Text = sText, AutoSize = true, MaximumSize = new Size(440, 0), Margin = new Padding(3, 9, 3, 9) });
                }

                int iChoice = iDefault;
                for (int i = 0; i < buttons.Length; i++)
                {
                    int iButton = i + 1;
                    Button button = new Button { Text = buttons[i], Width = 440, Height = 30, TextAlign = ContentAlignment.MiddleLeft };
                    button.Click += (sender, e) =>
                    {
                        iChoice = iButton;
                        dialog.Close();
                    };
                    panel.Controls.Add(button);
                    if (iButton == iDefault)
                    {
                        dialog.AcceptButton = button;
                        dialog.ActiveControl = button;
                    }
                }

                dialog.ShowDialog();
                return iChoice;
            }
        }
    }
}
