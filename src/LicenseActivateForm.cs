/*
 * Builds a fixed-size dialog entirely in code, with three labelled text boxes at fixed pixel
 * positions above an Activate button and a Cancel button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorleRa
{
    /// <summary>
    /// Asks for the license ID, its activation password and the user's email; Activate hands them
    /// to DMLicense.btnActivate_Click, which closes the form once a license is installed.
    /// </summary>
    internal class LicenseActivateForm : Form
    {
        private readonly string m_sProgramName;
        private readonly TextBox textLicenseCode = new TextBox();
        private readonly TextBox textPassword = new TextBox();
        private readonly TextBox textEmail = new TextBox();

        public LicenseActivateForm(string sProgramName)
        {
            m_sProgramName = sProgramName;

            // The title puts the product prefix before the program name, as the licence code does
            // where it shows the name.
            Text = "DorleRa " + sProgramName + " License Activation";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 190);

            Controls.Add(new Label { Text = "Enter the license ID and activation password from the email we sent you.", Location = new Point(12, 12), Size = new Size(396, 32) });
            AddField("License ID:", textLicenseCode, 50);
            AddField("Password:", textPassword, 80);
            AddField("Email:", textEmail, 110);
            // Fills in the email saved under "email" by DMUtil.RegGet; a missing or non-string
            // value leaves the box empty.
            textEmail.Text = DMUtil.RegGet("email") as string ?? "";

            Button btnActivate = new Button { Text = "Activate", Location = new Point(232, 150), Size = new Size(85, 28) };
            // The handler gets the text boxes themselves rather than their text, so it reads what
            // is typed at click time.
            btnActivate.Click += (sender, e) => DMLicense.btnActivate_Click(this, textLicenseCode, textPassword, m_sProgramName, textEmail);
            // A DialogResult on the button closes the form when it is shown with ShowDialog, so
            // Cancel needs no handler.
            Button btnCancel = new Button { Text = "Cancel", Location = new Point(323, 150), Size = new Size(85, 28), DialogResult = DialogResult.Cancel };
            Controls.Add(btnActivate);
            Controls.Add(btnCancel);
            // Enter presses Activate and Esc presses Cancel.
            AcceptButton = btnActivate;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// The label sits 3 px lower than its box so the two line up. A box at x 105 with width 303
        /// ends at 408, the same right edge as the intro label (12 + 396).
        /// </summary>
        private void AddField(string sLabel, TextBox textBox, int iTop)
        {
            Controls.Add(new Label { Text = sLabel, Location = new Point(12, iTop + 3), Size = new Size(90, 20) });
            textBox.Location = new Point(105, iTop);
            textBox.Width = 303;
            Controls.Add(textBox);
        }
    }
}
