using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DorleRa.Tests.Helpers
{
    /// <summary>
    /// Tests that open WinForms dialogs share this collection, so they never run in parallel.
    /// </summary>
    [CollectionDefinition("Dialogs", DisableParallelization = true)]
    public class DialogsCollection
    {
    }

    /// <summary>
    /// Runs code that opens modal dialogs (under Mono a MessageBox is a Form too) and closes each
    /// one from a WinForms timer on the test's own thread, whose modal loop ticks it.
    /// </summary>
    public static class DialogCloser
    {
        /// <summary>
        /// Returns the text of each dialog shown: a message box's message, else the form's caption.
        /// onDialog, when given, handles the dialog (fill, click, close) instead of closing it.
        /// </summary>
        public static List<string> Run(Action action, Action<Form> onDialog = null)
        {
            var texts = new List<string>();
            var handled = new HashSet<Form>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form.Visible && form.Modal && handled.Add(form))
                        {
                            texts.Add(MessageText(form));
                            (onDialog ?? (f => f.Close()))(form);
                        }
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }

        public static string MessageText(Form form)
        {
            FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field != null ? (string)field.GetValue(form) : form.Text;
        }
    }
}
