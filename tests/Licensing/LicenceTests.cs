/*
 * Drives DMLicense's check, activation, removal, expiry, information and network session calls,
 * and the plug-in's commands, starting from a state with no licence. The constructor points the
 * application data folder at a temporary folder and clears any stored licence along with
 * DMLicense's static pp and session. It also saves the current user's DorleRa registry values,
 * which Dispose puts back. DialogDriver handlers answer the dialogs in the order they appear.
 * Check asserts that the check never passes and returns only its error text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using DorleRa.Tests.Helpers;
using DorleRa.Utilities.Lisp;
using LogicNP.CryptoLicensing;
using Microsoft.Win32;
using Xunit;

namespace DorleRa.Tests.Licensing
{
    /// <summary>
    /// The licence jobs through DMLicense's public calls, with the licensing stand-ins: nothing
    /// ever passes. Licence files go to a temporary application data folder (Mono reads
    /// XDG_CONFIG_HOME); the registry values the check writes are put back afterwards.
    /// </summary>
    [Collection("Dialogs")]
    public class LicenceTests : IDisposable
    {
        private const string Program = "Electrical";
        private static readonly DateTime Released = new DateTime(2025, 1, 1);
        private static readonly string AppData = Path.Combine(Path.GetTempPath(), "DorleRaLicenceTests");
        /// <summary>
        /// Registry values that existed before the test, keyed by name, so Dispose can restore
        /// them.
        /// </summary>
        private readonly Dictionary<string, object> m_registry = new Dictionary<string, object>();

        public LicenceTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            if (Directory.Exists(AppData))
            {
                // Each test starts from an empty folder even if an earlier run left files behind.
                Directory.Delete(AppData, true);
            }
            new CryptoLicense().Remove();
            // These statics survive from one test to the next; clearing them keeps one test's
            // loaded licence or session out of the next test.
            DMLicense.pp = null;
            DMLicense.session = null;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\DorleRa"))
            {
                foreach (string name in key.GetValueNames())
                {
                    m_registry[name] = key.GetValue(name);
                }
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\DorleRa"))
            {
                foreach (string name in key.GetValueNames())
                {
                    // Values created during the test are deleted first, then the saved values are
                    // written back, which undoes changes to values that already existed.
                    if (!m_registry.ContainsKey(name))
                    {
                        key.DeleteValue(name);
                    }
                }
                foreach (KeyValuePair<string, object> value in m_registry)
                {
                    key.SetValue(value.Key, value.Value);
                }
            }
            new CryptoLicense().Remove();
            Directory.Delete(AppData, true);
        }

        private static string Check()
        {
            string sError;
            // Every test expects the check to fail; the error text tells the outcomes apart, e.g.
            // DEMO, QUIT or empty.
            Assert.False(DMLicense.Check(false, Program, Released, out sError));
            return sError;
        }

        /// <summary>
        /// What the action writes on the host's command line (the console).
        /// </summary>
        private static string CommandLine(Action action)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restoring in finally keeps a throwing action from leaving the console redirected
                // for later tests.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// A licence file as the server would write it, without its signature.
        /// </summary>
        private static void SaveUnsignedLicenceFile()
        {
            // The written file carries no signature, so loading it never gives a valid licence.
            Assert.True(new ProtectionPLUSLicense(Program).Save(new XElement("License",
                new XElement("LicenseID", 12345),
                new XElement("CompanyName", "Example Engineering"),
                new XElement("QuantityOrdered", 3),
                new XElement("SignatureDate", DateTime.UtcNow),
                new XElement("EffectiveEndDate", DateTime.Today.AddYears(1))).ToString()));
        }

        [Fact]
        public void Check_WithNoLicence_RunsAsDemo()
        {
            Assert.Equal("DEMO", Check());
            Assert.True(DMLicense.IsDemo);
        }

        [Fact]
        public void Check_WithStoredCodeThatDoesNotLoad_ShowsLicenceFormAndQuitOnCancel()
        {
            // A stored code that does not load brings up the licence form, and the handler presses
            // Quit.
            new CryptoLicense { LicenseCode = "NOT-A-LICENCE" }.Save();
            using (var dialogs = new DialogDriver(f => DialogDriver.Click(f, "Quit")))
            {
                Assert.Equal("QUIT", Check());
                Assert.Contains("is not licensed on this computer", Assert.Single(dialogs.Texts));
            }
        }

        [Fact]
        public void Check_WithUnsignedLicenceFile_FailsAndRemoveLeavesDemo()
        {
            SaveUnsignedLicenceFile();
            using (var dialogs = new DialogDriver(f => DialogDriver.Click(f, "Close")))
            {
                // An unsigned file gives an empty error and one expiry message, yet NameString
                // still reads the company name from the file.
                Assert.Equal("", Check());
                Assert.Contains("Safety License Has Expired", Assert.Single(dialogs.Texts));
                Assert.Equal("Example Engineering", DMLicense.NameString(Program));

                DMLicense.Remove();

                // After Remove the check falls back to demo without any further message box.
                Assert.Equal("DEMO", Check());
                Assert.Equal("", DMLicense.NameString(Program));
                Assert.Single(dialogs.Texts);
            }
        }

        [Fact]
        public void CreateExpiredLicense_DropsTheLicenceFile()
        {
            SaveUnsignedLicenceFile();
            // Loads the file first so that CreateExpiredLicense acts on a loaded licence.
            DMLicense.Load(Program);

            DMLicense.CreateExpiredLicense(Program);

            Assert.Equal("", DMLicense.NameString(Program));
            Assert.Equal("DEMO", Check());
        }

        [Fact]
        public void Activate_WithNoCode_AsksForIt()
        {
            // Handlers in order: press Activate on the empty form, close the message asking for
            // the code, then cancel the form shown again.
            using (var dialogs = new DialogDriver(
                f => DialogDriver.Click(f, "Activate"),
                f => f.Close(),
                f => DialogDriver.Click(f, "Cancel")))
            {
                DMLicense.Activate(Program);

                Assert.Equal(3, dialogs.Texts.Count);
                Assert.Contains("Copy your license ID from the email we sent to this dialog box.", dialogs.Texts[1]);
            }
        }

        [Fact]
        public void Activate_WithLicenceIdAndPassword_IsRefusedAndTheFormStaysOpen()
        {
            using (var dialogs = new DialogDriver(
                f => { DialogDriver.Fill(f, "12345", "secret", ""); DialogDriver.Click(f, "Activate"); },
                f => DialogDriver.Click(f, "Try activating again"),
                f => DialogDriver.Click(f, "Cancel")))
            {
                DMLicense.Activate(Program);

                Assert.Equal(3, dialogs.Texts.Count);
                Assert.Contains("Activation Failed", dialogs.Texts[1]);
                Assert.Contains("Activation refused by https://licensing.vendor.example/", dialogs.Texts[1]);
                Assert.Contains("12345", dialogs.Texts[2]);
            }
            Assert.Equal("DEMO", Check());
        }

        [Fact]
        public void Activate_WithNonNumericCode_KeepsItButItIsNotValid()
        {
            using (var dialogs = new DialogDriver(
                f => { DialogDriver.Fill(f, "ABCD-EFGH", "", ""); DialogDriver.Click(f, "Activate"); },
                f => DialogDriver.Click(f, "Close"),
                f => DialogDriver.Click(f, "Close"),
                f => DialogDriver.Click(f, "Cancel")))
            {
                DMLicense.Activate(Program);

                Assert.Equal(4, dialogs.Texts.Count);
                Assert.Contains("Invalid License ID", dialogs.Texts[1]);
                Assert.Contains("License Loading Error", dialogs.Texts[2]);
                Assert.Contains("ABCD-EFGH", dialogs.Texts[3]);
            }
            // cl keeps the code that was entered, but its status is not Valid.
            Assert.NotEqual(LicenseStatus.Valid, DMLicense.cl.Status);
            Assert.Equal("DEMO", Check());
        }

        [Fact]
        public void LicenceInformation_WithNoLicence()
        {
            Assert.Equal("", DMLicense.NameString(Program));
            Assert.Equal("", DMLicense.AboutString(Program));
            Assert.Equal("License is not currently installed.", DMLicense.GetExpirationText());
            Assert.False(DMLicense.Expired(Program));

            // With no licence the validation writes a single line that starts with a newline.
            Assert.Equal("\nProtection Plus license not in use.", CommandLine(() => DMLicense.PrintValidation(Program)));
        }

        [Fact]
        public void Start_ChecksTheLicenceAtLoadAndBeforeEachFunctionAndRunsTheLicenceCommands()
        {
            string folder = Path.Combine(AppData, "project");
            string db = ProjectDb.Create(folder);
            string xml = Path.Combine(folder, "project.xml");
            // Export target for the command below; it is compared unchanged afterwards, so the
            // unlicensed command must not write to it.
            File.WriteAllText(xml, "<project />");
            var rb = new Autodesk.AutoCAD.DatabaseServices.ResultBuffer(
                new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)AdsCode.RTSTR, db),
                new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)AdsCode.RTSTR, xml));
            var commands = new Commands();

            using (var dialogs = new DialogDriver())
            {
                // Initialize reports the unlicensed state, and the export command reports it again
                // and returns null.
                Assert.Equal("\nDorleRa Electrical is running unlicensed."
                             + "\nDorleRa Electrical is not licensed. Use DMACTIVATE to activate a license.",
                             CommandLine(() =>
                             {
                                 commands.Initialize();
                                 Assert.Null(commands.DMCOMcheckUpdateWeb(rb));
                             }));
                // Both messages go to the command line only; no dialog appears.
                Assert.Empty(dialogs.Texts);

                commands.DMActivate();
                Assert.StartsWith("DorleRa Electrical License Activation", Assert.Single(dialogs.Texts));
            }
            Assert.Equal("<project />", File.ReadAllText(xml));

            // Removal clears the licence objects; each licence command makes them again.
            commands.DMLicenseRemove();
            // There are no asserts here: the test fails only if a command throws after the one
            // before it cleared the licence objects.
            commands.DMLicenseExpire();
            commands.DMLicenseRemove();
        }

        [Fact]
        public void CloseNetworkSession_ReleasesOnlyASeatLeftOnDisk()
        {
            // With no session and no certificate file, the call leaves the session null.
            DMLicense.CloseNetworkSession(Program, true);
            Assert.Null(DMLicense.session);

            // The floating licence certificate path lies under the temporary application data
            // folder.
            string certificate = new ProtectionPLUSLicense(Program).sAppDataFloatingLicense;
            Directory.CreateDirectory(Path.GetDirectoryName(certificate));
            // A certificate left on disk marks a held seat, and the next close must delete it.
            File.WriteAllText(certificate, "<NetworkSessionCertificate />");

            DMLicense.CloseNetworkSession(Program, true);

            Assert.False(File.Exists(certificate));
            Assert.Null(DMLicense.session);
        }
    }
}
