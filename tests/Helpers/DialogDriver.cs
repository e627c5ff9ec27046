using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DorleRa.Tests.Helpers
{
    /// <summary>
    /// Tests that open WinForms dialogs or capture the console share this collection, so they
    /// never run in parallel.
    /// </summary>
    [CollectionDefinition("Dialogs", DisableParallelization = true)]
    public class DialogsCollection
    {
    }

    /// <summary>
    /// Answers the modal WinForms dialogs that the code under test opens. A timer on the test's
    /// thread runs inside the dialog's message loop; each newly topmost dialog has its text
    /// recorded and gets the next step. A dialog left with no step is recorded and closed.
    /// </summary>
    internal sealed class DialogDriver : IDisposable
    {
        private readonly Timer m_timer = new Timer { Interval = 100 };
        private readonly Queue<Action<Form>> m_steps;
        private Form m_last;

        public readonly List<string> Texts = new List<string>();

        public DialogDriver(params Action<Form>[] steps)
        {
            m_steps = new Queue<Action<Form>>(steps);
            m_timer.Tick += Tick;
            m_timer.Start();
        }

        private void Tick(object sender, EventArgs e)
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (top == null || top == m_last)
            {
                return;
            }
            m_last = top;
            Texts.Add(TextOf(top));
            Action<Form> step = m_steps.Count > 0 ? m_steps.Dequeue() : f => f.Close();
            top.BeginInvoke(step, top);
        }

        /// <summary>
        /// The caption and every control's text; Mono's message box keeps its text in a field.
        /// </summary>
        public static string TextOf(Control control)
        {
            string text = control.Text;
            FieldInfo messageText = control.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (messageText != null)
            {
                text += "\n" + messageText.GetValue(control);
            }
            foreach (Control child in control.Controls)
            {
                text += "\n" + TextOf(child);
            }
            return text;
        }

        public static void Click(Control form, string buttonText)
        {
            All(form).OfType<Button>().First(b => b.Text.StartsWith(buttonText)).PerformClick();
        }

        /// <summary>
        /// Fills the form's text boxes in their order.
        /// </summary>
        public static void Fill(Control form, params string[] values)
        {
            TextBox[] boxes = All(form).OfType<TextBox>().ToArray();
            for (int i = 0; i < values.Length; i++)
            {
                boxes[i].Text = values[i];
            }
        }

        public static IEnumerable<Control> All(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandchild in All(child))
                {
                    yield return grandchild;
                }
            }
        }

        public void Dispose()
        {
            m_timer.Stop();
            m_timer.Dispose();
        }
    }
}
