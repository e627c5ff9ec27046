/*
 * Builds the fixed-size, centered licence dialog: a message naming the program and its release
 * date above four stacked full-width buttons. The Enter, Buy and Request buttons call DMLicense
 * with the program name the constructor keeps. Only Enter license ID and Quit set DialogResult,
 * and setting it is what closes a modal form, so the Buy and Request buttons leave the dialog open
 * after their calls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorleRa
{
    /// <summary>
    /// Shown by DMLicense.Check when the license on this computer can't be used. Quit returns
    /// Cancel; after entering a license ID it returns OK and Check runs again.
    /// </summary>
    internal class LicenseForm : Form
    {
        private readonly string m_sProgramName;

        public LicenseForm(string sProgramName, DateTime dtReleaseDate)
        {
            m_sProgramName = sProgramName;

            Text = "DorleRa " + sProgramName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 250);

            Controls.Add(new Label
            {
                Text = "DorleRa " + sProgramName + " is not licensed on this computer.\n\nThis version was released on " + dtReleaseDate.ToShortDateString() + ". Enter a license ID that covers it, buy a license or request one.",
                Location = new Point(12, 12),
                Size = new Size(396, 80)
            });

            AddButton("Enter license ID", 100, (sender, e) =>
            {
                // Activate's outcome is not checked here: OK is set whatever it does, and the
                // check that runs next decides whether the licence now works.
                DMLicense.Activate(m_sProgramName);
                DialogResult = DialogResult.OK;
            });
            AddButton("Buy a license", 135, (sender, e) => DMLicense.BrowseToBuyNowPage(m_sProgramName));
            AddButton("Request a license", 170, (sender, e) => DMLicense.BrowseToLicenseCheckPage(m_sProgramName));
            // As the CancelButton, Quit also answers the Esc key, so Esc gives Cancel too.
            CancelButton = AddButton("Quit", 205, (sender, e) => DialogResult = DialogResult.Cancel);
        }

        private Button AddButton(string sText, int iTop, EventHandler click)
        {
            // Buttons match the label's 396-pixel width and start 35 pixels apart (100, 135, 170,
            // 205), so the last one ends at 233, inside the 250-pixel client height.
            Button button = new Button { Text = sText, Location = new Point(12, iTop), Size = new Size(396, 28), TextAlign = ContentAlignment.MiddleLeft };
            button.Click += click;
            Controls.Add(button);
            return button;
        }
    }
}
