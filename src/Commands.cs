/*
 * Serves as the plug-in's entry point in the CAD host: the assembly attributes register Commands
 * both as the extension application, whose Initialize runs on load and Terminate on unload, and as
 * the class that holds the commands and LISP functions. Every feature entry point first calls
 * CheckFunctionLicense, which goes through CheckLicense to DMLicense.Check with the program name
 * and release date, and it returns early when that check fails. The AI features reach their WPF
 * windows only through small private helpers. The licence commands DMACTIVATE, DMABOUT,
 * DMLICENSEREMOVE and DMLICENSEEXPIRE skip the check, so they still work while the plug-in is
 * unlicensed.
 */
using System;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using DorleRa.AI;
using DorleRa.Elec.Lighting;
using DorleRa.Utilities.Lisp;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: ExtensionApplication(typeof(DorleRa.Commands))]
[assembly: CommandClass(typeof(DorleRa.Commands))]

namespace DorleRa
{
    /// <summary>
    /// The class the CAD host calls: it checks the licence when the plug-in loads and before each
    /// function, and registers the commands and LISP functions of the plug-in.
    /// </summary>
    public class Commands : IExtensionApplication
    {
        // DMLicense takes the program name and puts "DorleRa " before it where it shows it.
        private const string ProgramName = "Electrical";
        /// <summary>
        /// Built at compile time from ProgramName and used only in the messages written to the
        /// command line.
        /// </summary>
        private const string ProductName = "DorleRa " + ProgramName;
        /// <summary>
        /// Passed on every DMLicense.Check call, at load time and before each function.
        /// </summary>
        private static readonly DateTime ReleaseDate = new DateTime(2026, 12, 1);

        public void Initialize()
        {
            // Passing true lets DMLicense.Check show its dialog at load. When the check fails,
            // only a note is printed and the commands stay registered, each checking again when it
            // is used.
            if (!CheckLicense(true))
            {
                WriteMessage("\n" + ProductName + " is running unlicensed.");
            }
        }

        public void Terminate()
        {
            // Ends this program's licence network session when the host unloads the plug-in.
            DMLicense.CloseNetworkSession(ProgramName, false);
        }

        [LispFunction("DMCOMcheckUpdateWeb")]
        public object DMCOMcheckUpdateWeb(ResultBuffer rbArgs)
        {
            if (!CheckFunctionLicense())
            {
                // A LispFunction that returns null gives nil to the LISP caller, so the caller can
                // tell the call failed.
                return null;
            }
            return COMcheck.UpdateWeb(rbArgs);
        }

        [LispFunction("DMAIReview")]
        public object DMAIReview(ResultBuffer rbArgs)
        {
            if (!CheckFunctionLicense())
            {
                return null;
            }
            var iterator = new ResultBufferIterator(rbArgs);
            string sDbPath, sProjectName, sModelData, sSystemPrompt;
            // Reads four strings in order; the || chain stops at the first GetString that returns
            // false, so all four arguments must be present.
            if (!iterator.GetString(out sDbPath) || !iterator.GetString(out sProjectName)
                || !iterator.GetString(out sModelData) || !iterator.GetString(out sSystemPrompt))
            {
                WriteMessage("\nDMAIReview needs the project database, project name, model data and system prompt.");
                return null;
            }
            // The review runs asynchronously, so true goes back to LISP as soon as the review
            // starts, not when it ends.
            StartReview(sDbPath, sProjectName, sModelData, sSystemPrompt);
            return true;
        }

        [LispFunction("DMAISystemPrompt")]
        public object DMAISystemPrompt(ResultBuffer rbArgs)
        {
            if (!CheckFunctionLicense())
            {
                return null;
            }
            string sPrompt;
            new ResultBufferIterator(rbArgs).GetString(out sPrompt);
            // ShowDialog is modal, so this LISP call returns true only after the prompt window
            // closes.
            ShowSystemPrompt(sPrompt);
            return true;
        }

        [CommandMethod("DMAIREVIEWWINDOW")]
        public void DMAIReviewWindow()
        {
            if (CheckFunctionLicense())
            {
                ShowReviewWindow();
            }
        }

        [CommandMethod("DMACTIVATE")]
        public void DMActivate()
        {
            // No licence check here, because activation has to work while the plug-in is
            // unlicensed.
            DMLicense.Activate(ProgramName);
        }

        [CommandMethod("DMABOUT")]
        public void DMAbout()
        {
            // Prints the product name, then the name, about and expiry text from DMLicense, and
            // last its validation report.
            WriteMessage("\n" + ProductName);
            WriteMessage("\n" + DMLicense.NameString(ProgramName));
            WriteMessage("\n" + DMLicense.AboutString(ProgramName));
            WriteMessage("\n" + DMLicense.GetExpirationText());
            DMLicense.PrintValidation(ProgramName);
        }

        [CommandMethod("DMLICENSEREMOVE")]
        public void DMLicenseRemove()
        {
            // Remove takes no program name, so Load first selects this program's licence for it to
            // act on.
            DMLicense.Load(ProgramName);
            DMLicense.Remove();
        }

        [CommandMethod("DMLICENSEEXPIRE")]
        public void DMLicenseExpire()
        {
            // As with DMLICENSEREMOVE, the program's licence is loaded before it is replaced.
            DMLicense.Load(ProgramName);
            DMLicense.CreateExpiredLicense(ProgramName);
        }

        // The WPF windows are reached through these methods, so a command checks the licence before
        // the window classes are loaded.
        private static void StartReview(string sDbPath, string sProjectName, string sModelData, string sSystemPrompt)
        {
            // The returned task is discarded, so this method returns as soon as the review starts
            // and nothing waits for it here.
            _ = AIReviewWindow.ShowAndStartReviewAsync(sDbPath, sProjectName, sModelData, sSystemPrompt);
        }

        private static void ShowReviewWindow()
        {
            AIReviewWindow.ShowWindow();
        }

        private static void ShowSystemPrompt(string sPrompt)
        {
            new AISystemPromptWindow(sPrompt).ShowDialog();
        }

        private static bool CheckFunctionLicense()
        {
            // Passing false means no dialog is shown; a failed check prints the hint to use
            // DMACTIVATE.
            if (CheckLicense(false))
            {
                return true;
            }
            WriteMessage("\n" + ProductName + " is not licensed. Use DMACTIVATE to activate a license.");
            return false;
        }

        private static bool CheckLicense(bool bDoDialog)
        {
            // A FileLoadException, raised when an assembly fails to load, counts as unlicensed
            // once its report is printed. Other exceptions pass up to the caller.
            try
            {
                return DMLicense.Check(bDoDialog, ProgramName, ReleaseDate);
            }
            catch (FileLoadException ex)
            {
                DMLicense.PrintFileLoadException(ex);
                return false;
            }
        }

        private static void WriteMessage(string sMessage)
        {
            // Writes to the active document's command line, so MdiActiveDocument must not be null
            // when this runs.
            Editor ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            ed.WriteMessage(sMessage);
        }
    }
}
