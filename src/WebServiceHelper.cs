/*
 * Keeps the three licensing web-service addresses, for activation, licence files and network
 * floating licences, in static fields that are not readonly, so other code can reassign them.
 */
namespace DorleRa
{
    /// <summary>
    /// Addresses of the licence web services.
    /// </summary>
    internal static class WebServiceHelper
    {
        internal static string m_XmlActivationServiceUrl = "https://licensing.vendor.example/xmlactivationservice.asmx";
        internal static string m_XmlLicenseFileServiceUrl = "https://licensing.vendor.example/xmllicensefileservice.asmx";
        internal static string m_XmlNetworkFloatingServiceUrl = "https://licensing.vendor.example/xmlnetworkfloatingservice.asmx";
    }
}
