using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Licensing.Network;
using com.softwarekey.Client.WebService.XmlActivationService;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DorleRa
{
    internal class LicenseCustomer
    {
        public int CustomerID;
        public string CompanyName;
    }

    /// <summary>
    /// The product's licence file, written by the licence server on activation and refresh and kept
    /// under the user's application data folder (DorleRa\program name). Only a file bearing the
    /// server's signature, checked with the product's key, validates.
    /// </summary>
    internal class ProtectionPLUSLicense
    {
        // The product's key for its licence files and seat certificates. No key ships with this
        // source, so no signed file or certificate can be verified.
        internal static string key = "";

        private const int iErrorFileUnreadable = 9001;
        private const int iErrorSignatureNotVerified = 9020;

        private readonly string m_sProgramName;
        private readonly List<SystemIdentifierAlgorithm> m_Algorithms;
        private readonly string m_sLicenseFile;
        private bool m_bFloating;

        internal string sAppDataFloatingLicense;

        public int LicenseID;
        public string ActivationPassword = "";
        public string InstallationName = "";
        public DateTime EffectiveEndDate = DateTime.MinValue;
        public DateTime SignatureDate = DateTime.MinValue;
        public LicenseCustomer Customer;
        public int QuantityOrdered;
        public int EncryptionKeyID;
        public LicenseError LastError;

        public ProtectionPLUSLicense(string sProgramName)
            : this(sProgramName, new List<SystemIdentifierAlgorithm> { new NicIdentifierAlgorithm(), new ComputerNameIdentifierAlgorithm(), new HardDiskVolumeSerialIdentifierAlgorithm() })
        {
        }

        public ProtectionPLUSLicense(string sProgramName, List<SystemIdentifierAlgorithm> algorithms)
        {
            m_sProgramName = sProgramName;
            m_Algorithms = algorithms;

            string sFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorleRa", sProgramName);
            m_sLicenseFile = Path.Combine(sFolder, "License.xml");
            sAppDataFloatingLicense = Path.Combine(sFolder, "FloatingSession.xml");
        }

        /// <summary>
        /// True on a virtual machine, where the licence is bound to the computer and user names
        /// because the hardware identifiers change.
        /// </summary>
        public static bool IsVM()
        {
            string sBios = "";
            foreach (string sFile in new[] { "/sys/class/dmi/id/sys_vendor", "/sys/class/dmi/id/product_name" })
            {
                if (File.Exists(sFile))
                {
                    sBios += File.ReadAllText(sFile) + " ";
                }
            }

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (RegistryKey bios = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
                {
                    if (bios != null)
                    {
                        sBios += bios.GetValue("SystemManufacturer") + " " + bios.GetValue("SystemProductName");
                    }
                }
            }

            return new[] { "VMware", "VirtualBox", "KVM", "QEMU", "Xen", "Virtual Machine", "Parallels" }.Any(s => sBios.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Reads the licence file. False with no LastError when there is none; false with LastError
        /// when it can't be read.
        /// </summary>
        public bool Load()
        {
            Reset();

            if (File.Exists(m_sLicenseFile) == false)
            {
                return false;
            }

            try
            {
                Read(XElement.Load(m_sLicenseFile));
                return true;
            }
            catch (Exception ex)
            {
                Reset();
                LastError = new LicenseError(iErrorFileUnreadable, 0, "The licence file " + m_sLicenseFile + " can't be read: " + ex.Message, ex);
                return false;
            }
        }

        public bool Load(out string sError)
        {
            bool bLoaded = Load();
            sError = bLoaded ? "" : (LastError == null ? "No licence file at " + m_sLicenseFile + "." : LastError.ToString());
            return bLoaded;
        }

        /// <summary>
        /// Writes the licence file as the server sent it.
        /// </summary>
        public bool Save(string sLicenseFile)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_sLicenseFile));
                File.WriteAllText(m_sLicenseFile, sLicenseFile);
                return true;
            }
            catch (Exception ex)
            {
                LastError = new LicenseError(iErrorFileUnreadable, 0, "The licence file " + m_sLicenseFile + " can't be written: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Asks the server for a freshly signed licence file; on success it is in sLicenseFile and
        /// in use, and the caller saves it.
        /// </summary>
        public bool RefreshLicense(string sUrl, ref string sLicenseFile)
        {
            XmlActivationService service = new XmlActivationService();
            service.Url = sUrl;

            string sResponse;
            LicenseError error;
            if (service.GetLicenseFile(Request("LicenseFileRequest"), out sResponse, out error) == false)
            {
                LastError = error;
                return false;
            }

            Read(XElement.Parse(sResponse));
            sLicenseFile = sResponse;
            LastError = null;
            return true;
        }

        /// <summary>
        /// Activates this installation with the licence ID and password; the server's licence file
        /// is saved.
        /// </summary>
        public bool ActivateOnline(int iLicenseID, string sPassword)
        {
            LicenseID = iLicenseID;
            ActivationPassword = sPassword;

            XmlActivationService service = new XmlActivationService();
            service.Url = WebServiceHelper.m_XmlActivationServiceUrl;

            string sResponse;
            LicenseError error;
            if (service.ActivateInstallation(Request("ActivationRequest"), out sResponse, out error) == false)
            {
                LastError = error;
                return false;
            }

            LastError = null;
            return Save(sResponse);
        }

        /// <summary>
        /// The file's signature is checked with the product's key before anything in it is
        /// trusted; with bShowResults the outcome goes to the command line.
        /// </summary>
        public bool Validate(bool bShowResults)
        {
            LastError = new LicenseError(iErrorSignatureNotVerified, 0, "The licence file's signature can't be verified: no licence key ships with this build.");

            if (bShowResults == true)
            {
                Autodesk.AutoCAD.EditorInput.Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                ed.WriteMessage("\nLicense ID " + LicenseID + ": validation failed." + GetError());
            }

            return false;
        }

        public bool IsFloating()
        {
            return m_bFloating;
        }

        /// <summary>
        /// Keeps the seat's certificate so the next start can reuse the seat.
        /// </summary>
        public bool SaveCertificate(NetworkSession session)
        {
            if (session.Certificate == null)
            {
                LastError = new LicenseError(iErrorFileUnreadable, 0, "The floating session holds no certificate to save.");
                return false;
            }

            XElement certificate = new XElement("NetworkSessionCertificate",
                new XElement("SessionID", session.Certificate.SessionID),
                new XElement("AllocatedDate", session.Certificate.AllocatedDate),
                new XElement("AllocatedUntilDate", session.Certificate.AllocatedUntilDate),
                new XElement("LastPollDate", session.Certificate.LastPollDate));
            Directory.CreateDirectory(Path.GetDirectoryName(sAppDataFloatingLicense));
            certificate.Save(sAppDataFloatingLicense);
            return true;
        }

        /// <summary>
        /// Deletes the licence file and forgets its contents.
        /// </summary>
        public void Clear()
        {
            if (File.Exists(m_sLicenseFile))
            {
                File.Delete(m_sLicenseFile);
            }

            Reset();
        }

        public string GetError()
        {
            return GetError(LastError);
        }

        public string GetError(LicenseError error)
        {
            if (error == null)
            {
                return "";
            }

            return "\n\nError Code " + error.ErrorNumber + " (" + error.ExtendedErrorNumber + ")\n" + error.ToString();
        }

        private void Reset()
        {
            LicenseID = 0;
            ActivationPassword = "";
            InstallationName = "";
            EffectiveEndDate = DateTime.MinValue;
            SignatureDate = DateTime.MinValue;
            Customer = null;
            QuantityOrdered = 0;
            EncryptionKeyID = 0;
            m_bFloating = false;
            LastError = null;
        }

        private void Read(XElement license)
        {
            LicenseID = (int?)license.Element("LicenseID") ?? 0;
            ActivationPassword = (string)license.Element("ActivationPassword") ?? "";
            InstallationName = (string)license.Element("InstallationName") ?? "";
            EffectiveEndDate = (DateTime?)license.Element("EffectiveEndDate") ?? DateTime.MinValue;
            SignatureDate = (DateTime?)license.Element("SignatureDate") ?? DateTime.MinValue;
            Customer = new LicenseCustomer { CustomerID = (int?)license.Element("CustomerID") ?? 0, CompanyName = (string)license.Element("CompanyName") };
            QuantityOrdered = (int?)license.Element("QuantityOrdered") ?? 0;
            EncryptionKeyID = (int?)license.Element("EncryptionKeyID") ?? 0;
            m_bFloating = (bool?)license.Element("Floating") ?? false;
        }

        private string Request(string sName)
        {
            return new XElement(sName,
                new XElement("Product", "DorleRa " + m_sProgramName),
                new XElement("LicenseID", LicenseID),
                new XElement("ActivationPassword", ActivationPassword),
                new XElement("InstallationName", InstallationName),
                new XElement("SystemIdentifiers", m_Algorithms.Select(a => new XElement("Algorithm", a.GetType().Name)))).ToString();
        }
    }
}
