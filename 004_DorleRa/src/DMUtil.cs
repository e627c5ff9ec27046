using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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
    }
}
