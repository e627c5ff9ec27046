// Stand-in for the com.softwarekey licensing library and its servers: no certificate is ever valid and every server call refuses, saying why in its LicenseError.
using System;
using System.Collections.Generic;
using System.IO;
using com.softwarekey.Client.WebService.XmlNetworkFloatingService;

namespace com.softwarekey.Client.Licensing
{
    public class LicenseError
    {
        // The servers here answer every request with this service failure; no server-side code is given.
        internal const int ServiceFailure = 9102;

        private readonly string m_sMessage;

        public LicenseError(int iErrorNumber, int iExtendedErrorNumber, string sMessage, Exception exception = null)
        {
            ErrorNumber = iErrorNumber;
            ExtendedErrorNumber = iExtendedErrorNumber;
            m_sMessage = sMessage;
            ErrorException = exception;
        }

        public int ErrorNumber { get; }
        public int ExtendedErrorNumber { get; }
        public Exception ErrorException { get; }

        internal static LicenseError Refused(string sRequest, string sUrl)
        {
            return new LicenseError(ServiceFailure, 0, sRequest + " refused by " + sUrl + ": this licence server is a stand-in and grants no licence or seat.");
        }

        public override string ToString()
        {
            return m_sMessage;
        }
    }

    public abstract class SystemIdentifierAlgorithm
    {
    }

    public sealed class NicIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
    }

    public sealed class ComputerNameIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
    }

    public sealed class HardDiskVolumeSerialIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
    }

    public sealed class UserNameIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
    }
}

namespace com.softwarekey.Client.Licensing.Network
{
    /// <summary>
    /// A floating seat's certificate file. Its signature can't be checked here, so it never
    /// counts as a granted seat.
    /// </summary>
    public class NetworkSessionCertificate
    {
        public NetworkSessionCertificate(string sKey, string sPath, bool bEncrypted, bool bLoad)
        {
        }

        public string SessionID { get; } = "";
        public DateTime AllocatedDate { get; }
        public DateTime AllocatedUntilDate { get; }
        public DateTime LastPollDate { get; }
    }

    public class NetworkSession
    {
        private readonly string m_sCertificatePath;

        public NetworkSession(string sKey, bool bEncrypted, bool bCompressed, List<SystemIdentifierAlgorithm> algorithms, string sCertificatePath, bool bLoadCertificate)
        {
            m_sCertificatePath = sCertificatePath;
        }

        /// <summary>
        /// The certificate of the seat the server granted; the servers here grant none.
        /// </summary>
        public NetworkSessionCertificate Certificate { get; private set; }
        public LicenseError LastError { get; private set; }

        public bool OpenSession(int iLicenseID, string sPassword, string sInstallationName, XmlNetworkFloatingService service)
        {
            LastError = LicenseError.Refused("Opening a floating seat for licence " + iLicenseID, service.Url);
            return false;
        }

        public bool PollSession(XmlNetworkFloatingService service)
        {
            LastError = LicenseError.Refused("Polling the floating seat", service.Url);
            return false;
        }

        public bool CloseSession(XmlNetworkFloatingService service)
        {
            LastError = LicenseError.Refused("Closing the floating seat", service.Url);
            return false;
        }

        /// <summary>
        /// Forgets the seat on this machine: the certificate and its file.
        /// </summary>
        public void ClearSession()
        {
            Certificate = null;
            if (!string.IsNullOrEmpty(m_sCertificatePath) && File.Exists(m_sCertificatePath))
            {
                File.Delete(m_sCertificatePath);
            }
        }
    }

    public class NetworkSessionValidation
    {
        private readonly NetworkSession m_session;

        public NetworkSessionValidation(NetworkSession session)
        {
            m_session = session;
        }

        public LicenseError LastError { get; private set; }

        public bool Validate()
        {
            LastError = new LicenseError(LicenseError.ServiceFailure, 0, m_session?.Certificate == null ? "No floating seat certificate: the licence server here grants none." : "The seat certificate's signature can't be verified by this stand-in.");
            return false;
        }
    }
}

namespace com.softwarekey.Client.WebService.XmlNetworkFloatingService
{
    public class XmlNetworkFloatingService
    {
        public string Url { get; set; }
    }
}

namespace com.softwarekey.Client.WebService.XmlActivationService
{
    public class XmlActivationService
    {
        public string Url { get; set; }

        /// <summary>
        /// Sends the activation request; the answer would be the new licence file.
        /// </summary>
        public bool ActivateInstallation(string sRequest, out string sLicenseFile, out com.softwarekey.Client.Licensing.LicenseError error)
        {
            sLicenseFile = "";
            error = com.softwarekey.Client.Licensing.LicenseError.Refused("Activation", Url);
            return false;
        }

        /// <summary>
        /// Asks for a freshly signed copy of the licence file of an activated installation.
        /// </summary>
        public bool GetLicenseFile(string sRequest, out string sLicenseFile, out com.softwarekey.Client.Licensing.LicenseError error)
        {
            sLicenseFile = "";
            error = com.softwarekey.Client.Licensing.LicenseError.Refused("Licence refresh", Url);
            return false;
        }
    }
}
