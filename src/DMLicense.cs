/*
 * Decides whether an AutoCAD add-in may run by combining a CryptoLicense held in cl, a
 * ProtectionPLUSLicense held in pp and, for floating pp licenses, a network session. Check is the
 * entry point. It refreshes and validates the pp license and, when that license is floating, opens
 * or polls a server session. When the pp path fails it lets UseFallbackLicense judge the cl
 * "safety" license; with no pp license at all it judges cl alone. Results are cached in static
 * fields so later calls can return quickly, and dialogs call Activate and then re-enter Check
 * recursively. CreateLicense must run before cl or pp is used; GetExpirationText, Remove,
 * CreateExpiredLicense and btnActivate_Click use them without calling it.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Licensing.Network;
using com.softwarekey.Client.WebService.XmlActivationService;
using com.softwarekey.Client.WebService.XmlNetworkFloatingService;
using LogicNP.CryptoLicensing;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace DorleRa
{
    /// <summary>
    /// All members are static, so one license state is shared by every caller in the process and
    /// the cached result of Check outlives each call.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "all", ApplyToMembers = true)]
    internal class DMLicense
    {
        /// <summary>
        /// Product-specific CryptoLicense. CreateLicense creates it once, using the validation key
        /// for the first program name passed, and keeps it in isolated storage. SetFallbackLicense
        /// rewrites it as the fallback license after good pp checks.
        /// </summary>
        internal static CryptoLicense cl;
        /// <summary>
        /// Protection PLUS license. It is null until CreateLicense runs and is set back to null by
        /// Remove. Successful activation and CreateExpiredLicense replace it with a fresh instance.
        /// </summary>
        internal static ProtectionPLUSLicense pp;
        /// <summary>
        /// Floating-license session shared by Check, CloseNetworkSession and
        /// ValidateNetworkSession; CloseNetworkSession always sets it back to null after closing.
        /// </summary>
        internal static NetworkSession session = null;
        /// <summary>
        /// NetworkSessionValidated and NetworkSessionFails give ValidateNetworkSession its grace
        /// window: after a success, up to four later failures in a row are still reported as
        /// success.
        /// </summary>
        internal static bool NetworkSessionValidated = false;
        internal static int NetworkSessionFails = 0;
        /// <summary>
        /// UseFallbackLicense sets this when a valid cl safety license keeps the program running;
        /// sSafetyLicenseReason holds the display error that caused it, and AboutString shows both.
        /// </summary>
        internal static bool bUsingSafety = false;
        internal static string sSafetyLicenseReason = "";

        /// <summary>
        /// Cached result of the last full check. When true, a call without the dialog takes the
        /// fast path at the top of Check. Activation sets it back to false so the next Check runs
        /// the full path again.
        /// </summary>
        private static bool bLicensed = false;
        /// <summary>
        /// True when the license is held through a floating session. The fast path then re-polls
        /// the session instead of trusting bLicensed, and CloseNetworkSession only shows close
        /// errors while it is set.
        /// </summary>
        private static bool bFloating = false;


        private static bool bCheckReturnFalse = false;

        /// <summary>
        /// Start of a 300-second window in which the floating fast path returns bLicensed without
        /// polling. It is reset when the user keeps working although all floating seats are
        /// reported taken.
        /// </summary>
        private static DateTime dtRecheckFloating = DateTime.UtcNow;
        public static bool IsDemo = false;

        /// <summary>
        /// Days after the pp file's signature date before Check asks the server to refresh it; a
        /// file signed 7.5 days ago is already over the limit and is refreshed on the next full
        /// check.
        /// </summary>
        private static int iRefreshFrequency = 7;
        private static int iRefreshRequired = 14;
        /// <summary>
        /// Grace periods for an expired subscription, in whole days past the end date. From 15 days
        /// on the program goes to demo mode; below 5 days the grant is cached in bLicensed; in
        /// between the check passes without being cached.
        /// </summary>
        private static int iExpirationShortGracePeriod = 5;
        private static int iExpirationLongGracePeriod = 15;

        /// <summary>
        /// Minimum gap, in seconds, between floating-session polls on the fast path.
        /// </summary>
        private const double dNetworkSessionPollSeconds = 300d;

        /// <summary>
        /// cl feature number whose presence, together with an expired status, makes cl count as a
        /// permanent license whose support and upgrades have ended.
        /// </summary>
        private const int iSubscriptionFeature = 1;

        /// <summary>
        /// Compared with LicenseError.ErrorNumber from pp, the session or the session validation.
        /// </summary>
        private const int iErrorNone = 0;
        private const int iErrorInvalidOfflineCertificate = 9021;
        private const int iErrorInvalidToken = 9022;
        private const int iErrorTransmissionFailed = 9101;
        private const int iErrorServiceFailure = 9102;
        private const int iErrorSubscriptionExpired = 9203;
        private const int iErrorLicensePeriodRanOut = 9301;
        private const int iErrorSystemChanged = 9400;

        /// <summary>
        /// Compared with LicenseError.ExtendedErrorNumber. iExtendedGenericServerError together
        /// with iErrorServiceFailure earns one retry after a five-second pause in the floating
        /// path.
        /// </summary>
        private const int iExtendedGenericServerError = 5000;
        private const int iExtendedLicenseIDInvalid = 5008;
        private const int iExtendedTooManyMachinesForLicense = 5013;
        private const int iExtendedLicenseExpired = 5019;
        private const int iExtendedLicenseFloatingAllUsed = 5028;

        /// <summary>
        /// Overload that discards the error code.
        /// </summary>
        public static bool Check(bool bDoDialog, string sProgramName, DateTime dtReleaseDate)
        {
            string sError;
            return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
        }

        /// <summary>
        /// Returns whether the program may run. sError is "" on ordinary outcomes, "DEMO" for demo
        /// mode (IsDemo is then true), "QUIT" when the user chose to stop, "30DAYEXPIRED" for an
        /// expired evaluation, or validation detail text from one floating failure branch.
        /// bDoDialog forces the license dialog and bypasses the fast path. dtReleaseDate is
        /// compared with a permanent license's end date, so that license only covers builds
        /// released before its support ended.
        /// </summary>
        public static bool Check(bool bDoDialog, string sProgramName, DateTime dtReleaseDate, out string sError)
        {
            sError = "";

            if (bCheckReturnFalse)
            {
                return false;
            }

            // check for overwrite of other instance of the running app
            if (bLicensed == true && bDoDialog == false)
            {
                // A standalone license stays valid for the rest of the process once granted, so no
                // server work is done.
                if (bFloating == false)
                {
                    return bLicensed;
                }
                else
                {
                    // A floating license needs a live seat. If the certificate was polled within
                    // 300 seconds, or dtRecheckFloating was set within that window, the cached
                    // answer stands. Otherwise the session is polled and validated; success keeps
                    // the cached result, and failure releases the seat and falls through to the
                    // full check. A null session also falls through.
                    if (session != null)
                    {
                        if (session.Certificate != null)
                        {
                            // LastPollDate comes from the session certificate, so a poll made by
                            // any earlier call counts toward the 300 seconds.
                            if (DateTime.UtcNow.Subtract(session.Certificate.LastPollDate).TotalSeconds < dNetworkSessionPollSeconds)
                            {
                                return true;
                            }
                        }

                        if (DateTime.UtcNow.Subtract(dtRecheckFloating).TotalSeconds < dNetworkSessionPollSeconds)
                        {
                            return bLicensed;
                        }

                        XmlNetworkFloatingService floating = new XmlNetworkFloatingService();
                        floating.Url = WebServiceHelper.m_XmlNetworkFloatingServiceUrl;

                        // A poll must succeed before validation is tried; a failure in either step
                        // leads to CloseNetworkSession and then the full check.
                        if (session.PollSession(floating) == true)
                        {
                            if (ValidateNetworkSession(sProgramName) == true)
                            {
                                return bLicensed;
                            }
                        }

                        // Releases the seat before the full check below tries to acquire one
                        // again.
                        CloseNetworkSession(sProgramName, false);
                    }
                }
            }


            // The full check starts here; CreateLicense does nothing after the first call because
            // cl and pp already exist.
            CreateLicense(sProgramName);

            // bCheckDone holds the pp-path outcome, bDoPPCheck says whether that outcome is final,
            // and bFoundCLLicense marks a permanent cl license that does not cover this release.
            bool bCheckDone = false;
            bool bDoPPCheck = false;
            bool bFoundCLLicense = false;

            // Reset on every full check; only the demo returns set it back to true.
            IsDemo = false;

            // A permanent cl license whose support ended still covers builds released before that
            // end. If DateExpires is later than dtReleaseDate the program is licensed at once.
            // Otherwise bFoundCLLicense sends later pp failures to ExpiredPermanentLicenseMessage
            // instead of the grace dialogs.
            if ((cl.Load() == true) && (cl.IsFeaturePresentEx(iSubscriptionFeature) == true) && (cl.Status == LicenseStatus.ExpirationExpired))
            {
                SaveLicenseIdentityCrypto();

                if (cl.DateExpires > dtReleaseDate)
                {
                    bLicensed = true;
                    return bLicensed;
                }

                bFoundCLLicense = true;
            }

            // The pp license file loaded. Its identity is recorded before any network work, so it
            // is stored even when the refresh or validation fails.
            if (pp.Load() == true)
            {
                SaveLicenseIdentityPP();

                // From here on, bCheckDone decides the result at the end unless a branch returns
                // early or opens the dialog.
                bDoPPCheck = true;

                // Age of the signature in fractional days; for example 7.5 is over the 7-day
                // limit.
                double days = DateTime.UtcNow.Subtract(pp.SignatureDate).TotalDays;
                bool bValidateNoError = true;

                // A refresh is due when the file is stale or the effective end date has passed.
                // bValidateNoError stays false until the refresh succeeds, so a failed refresh
                // skips Validate entirely.
                if ((days > iRefreshFrequency) || (DateTime.Today > pp.EffectiveEndDate))
                {
                    bValidateNoError = false;

                    string sFinalRefreshResponse = "";
                    if (pp.RefreshLicense(WebServiceHelper.m_XmlLicenseFileServiceUrl, ref sFinalRefreshResponse) == true)
                    {
                        bValidateNoError = true;

                        // A failed save only offers a diagnostic email; the check goes on.
                        if (pp.Save(sFinalRefreshResponse) == false)
                        {
                            DMUtil.EmailDiagnosticTaskDialog(sProgramName, "Error Saving License File", "Error saving license file.\n\nThe software will continue to work, but this error could cause problems in the future." + pp.GetError(), "Error Saving PP License File", "There was an error saving my PP license file." + pp.GetError());
                        }

                        // If the date is still past the end after a refresh, the file is reloaded.
                        // A load failure is then handled like the load-failure branch at the
                        // bottom, with the same fallback, demo and dialog outcomes.
                        if (DateTime.Today > pp.EffectiveEndDate)
                        {
                            if (pp.Load() == false)
                            {
                                bValidateNoError = false;

                                if (pp.LastError != null)
                                {
                                    bDoPPCheck = true;
                                    bCheckDone = UseFallbackLicense(sProgramName, dtReleaseDate, "Error loading license." + pp.GetError(), "Loading Error" + pp.GetError(), "load_failed", pp.LastError);
                                }
                                else
                                {
                                    bDoPPCheck = false;

                                    // A cl license that loads leaves bDoDialog unchanged, so its
                                    // status is judged by the cl-only checks after the dialog
                                    // step.
                                    if (cl.Load() == false)
                                    {
                                        if (cl.LicenseCode == null)
                                        {
                                            sError = "DEMO";
                                            IsDemo = true;
                                            LogDemo();

                                            return false;
                                        }
                                        else
                                        {
                                            bDoDialog = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The refresh failed, for example with no server reachable. The fallback
                        // license decides and no license dialog is shown.
                        bCheckDone = UseFallbackLicense(sProgramName, dtReleaseDate, "Error refreshing your license." + pp.GetError(), "Refresh Error" + pp.GetError(), "refresh_failed", pp.LastError);
                        bDoDialog = false;
                    }
                }

                if (bValidateNoError == true)
                {
                    // A standalone pp license that validates goes straight to SetFallbackLicense;
                    // a floating one also needs a server session.
                    if (pp.Validate(false) == true)
                    {
                        if (pp.IsFloating() == true)
                        {
                            XmlNetworkFloatingService floating = new XmlNetworkFloatingService();
                            floating.Url = WebServiceHelper.m_XmlNetworkFloatingServiceUrl;

                            string sErrorOpen = "";

                            // A certificate file left by an earlier session is reused so the same
                            // seat can be resumed. A generic server error on its poll gets one
                            // retry after five seconds. Any other failure records the message in
                            // sErrorOpen and drops the session, so a new one is opened below.
                            if (System.IO.File.Exists(pp.sAppDataFloatingLicense) == true)
                            {
                                new NetworkSessionCertificate(ProtectionPLUSLicense.key, pp.sAppDataFloatingLicense, true, true);
                                session = new NetworkSession(ProtectionPLUSLicense.key, true, true, new List<SystemIdentifierAlgorithm> { new NicIdentifierAlgorithm(), new ComputerNameIdentifierAlgorithm(), new HardDiskVolumeSerialIdentifierAlgorithm() }, pp.sAppDataFloatingLicense, true);

                                if (session.PollSession(floating) == false)
                                {
                                    if (session.LastError.ErrorNumber == iErrorServiceFailure && session.LastError.ExtendedErrorNumber == iExtendedGenericServerError)
                                    {
                                        System.Threading.Thread.Sleep(5000);

                                        if (session.PollSession(floating) == false)
                                        {
                                            sErrorOpen = pp.GetError(session.LastError);

                                            session = null;
                                        }
                                    }
                                    else
                                    {
                                        sErrorOpen = pp.GetError(session.LastError);

                                        session = null;
                                    }
                                }
                            }
                            else
                            {
                                // We don't have a session file, so close a session with the server if needed.
                                CloseNetworkSession(sProgramName, false);
                            }

                            // Stays true when a session read from the certificate polled
                            // successfully; that session then skips OpenSession.
                            bool bSessionOpened = true;

                            // Opens a new session named "user, machine" with the license ID and
                            // activation password. A generic server error gets one retry after
                            // five seconds, whose result replaces bSessionOpened.
                            if (session == null)
                            {
                                session = new NetworkSession(ProtectionPLUSLicense.key, true, true, new List<SystemIdentifierAlgorithm> { new NicIdentifierAlgorithm(), new ComputerNameIdentifierAlgorithm(), new HardDiskVolumeSerialIdentifierAlgorithm() }, pp.sAppDataFloatingLicense, false);

                                if (session.OpenSession(pp.LicenseID, pp.ActivationPassword, System.Environment.UserName + ", " + System.Environment.MachineName, floating) == false)
                                {
                                    bSessionOpened = false;

                                    if ((session.LastError.ErrorNumber == iErrorServiceFailure) && (session.LastError.ExtendedErrorNumber == iExtendedGenericServerError))
                                    {
                                        System.Threading.Thread.Sleep(5000);

                                        bSessionOpened = session.OpenSession(pp.LicenseID, pp.ActivationPassword, System.Environment.UserName + ", " + System.Environment.MachineName, floating);
                                    }
                                }
                            }

                            bool bSessionPolled = false;
                            bool bSessionValidated = false;
                            string sValidationResult = "";

                            // The session is polled and then validated, with the same single
                            // five-second retry on a generic server error. Open, poll and
                            // validation must all succeed for the seat to count.
                            if ((session != null) & (bSessionOpened == true))
                            {
                                bSessionPolled = session.PollSession(floating);

                                if (bSessionPolled == true)
                                {
                                    bSessionValidated = ValidateNetworkSession(sProgramName, out sValidationResult);
                                }
                                else
                                {
                                    if (session.LastError.ErrorNumber == iErrorServiceFailure && session.LastError.ExtendedErrorNumber == iExtendedGenericServerError)
                                    {
                                        System.Threading.Thread.Sleep(5000);

                                        bSessionPolled = session.PollSession(floating);

                                        if (bSessionPolled == true)
                                        {
                                            bSessionValidated = ValidateNetworkSession(sProgramName, out sValidationResult);
                                        }
                                    }
                                }
                            }

                            if ((session != null) & (bSessionOpened == true) & (bSessionPolled == true) & (bSessionValidated == true))
                            {
                                // Success: the session certificate is saved through pp, and
                                // SetFallbackLicense refreshes the cl fallback so it is ready if a
                                // later check fails.
                                pp.SaveCertificate(session);

                                SetFallbackLicense(sProgramName);

                                // bFloating makes later fast-path calls keep polling this session.
                                bFloating = true;
                                bCheckDone = true;
                                bDoPPCheck = true;
                            }
                            else
                            {
                                if (session == null)
                                {
                                    bFloating = false;

                                    bCheckDone = UseFallbackLicense(sProgramName, dtReleaseDate, "Error getting floating license session.", "Floating License Session Error", "floating_session_failed", null);
                                    bDoDialog = false;
                                }
                                else
                                {
                                    // The server reports the subscription expired. A permanent cl
                                    // license older than this release takes the permanent-license
                                    // path; otherwise the grace periods apply.
                                    if ((session.LastError.ErrorNumber == iErrorServiceFailure) && (session.LastError.ExtendedErrorNumber == iExtendedLicenseExpired))
                                    {
                                        if (bFoundCLLicense == true)
                                        {
                                            return ExpiredPermanentLicenseMessage(bDoDialog, sProgramName, dtReleaseDate, "Check 1", out sError);
                                        }
                                        else
                                        {
                                            // Example: 3 days past the end date shows "12 Days
                                            // Remaining" and caches the grant because 3 < 5. 8
                                            // days past shows 7 remaining and returns true without
                                            // touching bLicensed. 15 or more days goes to demo
                                            // mode.
                                            TimeSpan expiredDays = DateTime.Today - pp.EffectiveEndDate;

                                            // expired long ago, block startup
                                            if (expiredDays.Days >= iExpirationLongGracePeriod)
                                            {
                                                sError = "DEMO";
                                                IsDemo = true;
                                                LogDemo();

                                                return false;
                                            }

                                            // Choosing option 1 opens a prefilled email about the
                                            // expiry; either choice then continues to the grace
                                            // decision.
                                            if (DMUtil.DoTaskDialog(sProgramName, "Temporary License State, " + Convert.ToString(iExpirationLongGracePeriod - expiredDays.Days) + " Days Remaining", "Our license server is reporting that your license expired on " + pp.EffectiveEndDate.ToShortDateString() + ".\n\nIt is possible you are seeing this message in error.\n\nContact us and we can help you resolve the problem.\n\nYou can continue to work while your license is in this temporary state.\n\nLicense ID: " + Convert.ToString(pp.LicenseID) + " (Error 1)\n\nPhone number: 866-555-0100 x2", "Send email to ask for help", "Ignore and continue working", 2) == 1)
                                            {
                                                DMUtil.EmailTaskDialog("License is expired.", "", "Expired " + sProgramName + " License", "My " + sProgramName + " license is marked expired. Can you update the license if I have paid or provide me billing details so I can pay?\n\nLicense ID: " + Convert.ToString(pp.LicenseID) + "\n\nExpiration Error Code 1\nExpiration Date: " + pp.EffectiveEndDate.ToString("d") + pp.GetError());
                                            }

                                            if (expiredDays.Days < iExpirationShortGracePeriod)
                                            {
                                                bLicensed = true;
                                                return bLicensed;
                                            }

                                            return true;
                                        }
                                    }
                                    else if ((session.LastError.ErrorNumber == iErrorServiceFailure) && (session.LastError.ExtendedErrorNumber == iExtendedLicenseFloatingAllUsed))
                                    {
                                        // All floating seats are reported taken. If the stored
                                        // certificate failed to poll (sErrorOpen is set), the user
                                        // decides. Otherwise the report is doubted, a diagnostic
                                        // is offered and work goes on. In both continue cases
                                        // OpenSession is tried again and bFloating is set even
                                        // without a confirmed seat. dtRecheckFloating starts the
                                        // 300-second polling throttle.
                                        if (sErrorOpen != "")
                                        {
                                            int iOption = DMUtil.DoTaskDialog(sProgramName, "No Floating Licenses Remaining", "All your floating licenses are in use.", "Use the software anyway. A note will be made that you need more licenses.", "Do not use the software.", 2);

                                            if (iOption == 1)
                                            {
                                                // The result of this second open only decides
                                                // whether validation runs; the check is granted
                                                // either way.
                                                if (session.OpenSession(pp.LicenseID, pp.ActivationPassword, Environment.UserName + ", " + Environment.MachineName, floating) == true)
                                                {
                                                    ValidateNetworkSession(sProgramName);
                                                }

                                                bFloating = true;
                                                bCheckDone = true;
                                                bDoDialog = false;
                                                dtRecheckFloating = DateTime.UtcNow;
                                            }

                                            // Any other dialog result changes no state, and the
                                            // method goes on to the end with bCheckDone still
                                            // false.
                                            if (iOption == 2)
                                            {
                                                bCheckDone = false;
                                                bDoDialog = false;
                                                sError = "QUIT";

                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            // Records which of open, poll and validate succeeded,
                                            // so the diagnostic shows where the session failed.
                                            string sOpen = "\n\nOpened: ";
                                            string sPoll = "\nPolled: ";
                                            string sValid = "\nValidated: ";

                                            if (bSessionOpened == true)
                                            {
                                                sOpen += "Success";
                                            }
                                            else
                                            {
                                                sOpen += "Failed";
                                            }

                                            if (bSessionPolled == true)
                                            {
                                                sPoll += "Success";
                                            }
                                            else
                                            {
                                                sPoll += "Failed";
                                            }

                                            if (bSessionValidated == true)
                                            {
                                                sValid += "Success";
                                            }
                                            else
                                            {
                                                sValid += "Failed";
                                            }

                                            DMUtil.EmailDiagnosticTaskDialog(sProgramName, "No Floating Licenses Remaining", "The server is reporting that all your floating licenses are in use, though it appears it might be confused about that.", "No Floating Licenses Remaining", "The server reported that all floating licenses are in use.\n\nPollSession failed when reading in existing certificate file.\n\nIt is possible the PollSession error is causing the license count to be reported incorrectly." + pp.GetError(session.LastError) + sOpen + sPoll + sValid);

                                            if (session.OpenSession(pp.LicenseID, pp.ActivationPassword, Environment.UserName + ", " + Environment.MachineName, floating) == true)
                                            {
                                                ValidateNetworkSession(sProgramName);
                                            }

                                            bFloating = true;
                                            bCheckDone = true;
                                            bDoDialog = false;
                                            dtRecheckFloating = DateTime.UtcNow;
                                        }
                                    }
                                    else if ((session.LastError.ErrorNumber == iErrorTransmissionFailed) && (session.LastError.ToString().Contains("licensing.vendor.example") == true))
                                    {
                                        // Transmission failures whose error text names the
                                        // licensing server host are treated as the server being
                                        // unreachable. The error is captured before
                                        // CloseNetworkSession clears session, and then the
                                        // fallback license decides.
                                        string sErrorThis = pp.GetError(session.LastError);
                                        LicenseError lastError = session.LastError;

                                        CloseNetworkSession(sProgramName, false);

                                        bFloating = false;

                                        bCheckDone = UseFallbackLicense(sProgramName, dtReleaseDate, "Error connecting to floating license server.", "Remote Connection Error" + sErrorThis, "floating_server_unreachable", lastError);
                                        session = null;
                                        bDoDialog = false;
                                    }
                                    else
                                    {
                                        // Any other session failure: details are collected, the
                                        // seat is released and the fallback license decides. The
                                        // email detail carries the open, poll and validate states
                                        // and the validation text.
                                        string sOpen = "\n\nOpened: ";
                                        string sPoll = "\nPolled: ";
                                        string sValid = "\nValidated: ";

                                        if (bSessionOpened == true)
                                        {
                                            sOpen += "Success";
                                        }
                                        else
                                        {
                                            sOpen += "Failed";
                                        }

                                        if (bSessionPolled == true)
                                        {
                                            sPoll += "Success";
                                        }
                                        else
                                        {
                                            sPoll += "Failed";
                                        }

                                        if (bSessionValidated == true)
                                        {
                                            sValid += "Success";
                                        }
                                        else
                                        {
                                            sValid += "Failed";
                                        }

                                        sError = "";
                                        string sEmailDetails = "";
                                        LicenseError lastError = null;
                                        // The error is read before CloseNetworkSession sets
                                        // session to null. For a generic server error the
                                        // encryption key ID is added to the email detail.
                                        if (session != null && session.LastError != null)
                                        {
                                            lastError = session.LastError;
                                            sError = pp.GetError(session.LastError);
                                            if (session.LastError.ExtendedErrorNumber == iExtendedGenericServerError && pp != null)
                                                sEmailDetails += $"\n\nEncryption Key ID: {pp.EncryptionKeyID}";
                                        }
                                        CloseNetworkSession(sProgramName, false);

                                        bFloating = false;
                                        // sError ends up holding the validation text and is handed
                                        // back to the caller with the result of Check.
                                        if (bSessionValidated == false)
                                        {
                                            if (sError != "")
                                            {
                                                sError = "\n\nValidation Error:\n" + sValidationResult + sError;
                                            }
                                            else
                                            {
                                                sError = "\n\nValidation Error:\n" + sValidationResult;
                                            }
                                        }

                                        bCheckDone = UseFallbackLicense(sProgramName, dtReleaseDate, "Error opening floating license session.", "Opening Floating License Session Error" + sError + sEmailDetails + sOpen + sPoll + sValid, "floating_open_failed", lastError);
                                        bDoDialog = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A standalone pp license validated: the cl fallback is refreshed and
                            // the check passes.
                            SetFallbackLicense(sProgramName);

                            bFloating = false;
                            bCheckDone = true;
                            bDoPPCheck = true;
                        }
                    }
                    else
                    {
                        // Validation failed. A permanent cl license that does not cover this
                        // release takes priority over the pp error.
                        if (bFoundCLLicense == true)
                        {
                            return ExpiredPermanentLicenseMessage(bDoDialog, sProgramName, dtReleaseDate, "Check 2", out sError);
                        }

                        // Same grace handling as the floating expiry branch, keyed on the local
                        // validation error instead of the server response.
                        if (pp.LastError.ErrorNumber == iErrorSubscriptionExpired)
                        {
                            TimeSpan expiredDays = DateTime.Today - pp.EffectiveEndDate;

                            // license has gone well beyond the end + 15 days
                            if (expiredDays.Days >= iExpirationLongGracePeriod)
                            {
                                sError = "DEMO";
                                IsDemo = true;
                                LogDemo();

                                return false;
                            }

                            if (DMUtil.DoTaskDialog(sProgramName, "Temporary License State, " + Convert.ToString(iExpirationLongGracePeriod - expiredDays.Days) + " Days Remaining", "Our license server is reporting that your license expired on " + pp.EffectiveEndDate.ToShortDateString() + ".\n\nIt is possible you are seeing this message in error.\n\nContact us and we can help you resolve the problem.\n\nYou can continue to work while your license is in this temporary state.\n\nLicense ID: " + Convert.ToString(pp.LicenseID) + " (Error 2)\n\nPhone number: 866-555-0100 x2", "Send email to ask for help", "Ignore and continue working", 2) == 1)
                            {
                                DMUtil.EmailTaskDialog("License is expired.", "", "Expired " + sProgramName + " License", "My " + sProgramName + " license is marked expired. Can you update the license if I have paid or provide me billing details so I can pay?\n\nLicense ID: " + Convert.ToString(pp.LicenseID) + "\n\nExpiration Error Code 2\nExpiration Date: " + pp.EffectiveEndDate.ToString("d") + pp.GetError());
                            }

                            if (expiredDays.Days < iExpirationShortGracePeriod)
                            {
                                bLicensed = true;
                                return bLicensed;
                            }

                            return true;
                        }
                        else if (pp.LastError.ErrorNumber == iErrorSystemChanged)
                        {
                            // Option 1 enters a license ID, 2 opens the request page, 3 emails for
                            // the license and 4 ignores the error. The activation paths re-enter
                            // Check with the same arguments. Option 3 only sends email and leaves
                            // bCheckDone false. Ignoring, or any unexpected dialog result, uses
                            // the fallback license.
                            int iOption = DMUtil.DoTaskDialog(sProgramName, "License Error", "Your system configuration has changed. You need to license this computer again.", "Enter license ID", "Fast license request", "Slow license request", "Ignore and continue working", 3);
                            
                            if (iOption == 1)
                            {
                                Activate(sProgramName);

                                return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
                            }

                            if (iOption == 2)
                            {
                                BrowseToLicenseCheckPage(sProgramName);

                                int iOptionNested = DMUtil.DoTaskDialog(sProgramName, "Fast License Request", "A web page has been opened in your browser.\n\nFollow the instructions on that page to request your license.\n\nYour license information will be emailed to you.", "Enter license ID", "License key request did not work", 1);

                                if (iOptionNested == 1)
                                {
                                    Activate(sProgramName);

                                    return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
                                }

                                // "License key request did not work" continues as option 3, the
                                // email path.
                                if (iOptionNested == 2)
                                {
                                    iOption = 3;
                                }
                            }
                            
                            if (iOption == 3)
                            {
                                DMUtil.EmailTaskDialog(sProgramName, "System Configuration has Changed", "", "System Configuration has Changed", "My system configuration has changed. I need my license ID and password sent to me.\n\nLicense ID: " + Convert.ToString(pp.LicenseID) + pp.GetError());
                                bDoDialog = false;
                            }
                            else
                            {
                                bCheckDone = UseFallbackLicense(sProgramName, dtReleaseDate, "Error validating license." + pp.GetError(), "Validation Error" + pp.GetError(), "system_changed", pp.LastError);
                                bDoDialog = false;
                            }
                        }
                        else if (pp.LastError.ErrorNumber == iErrorInvalidOfflineCertificate || pp.LastError.ErrorNumber == iErrorInvalidToken)
                        {
                            // Valid for a different product.
                            bCheckDone = UseFallbackLicense(sProgramName, dtReleaseDate, "Your license ID is for a different DorleRa product. It is not a DorleRa " + sProgramName + " license.\n\nThis needs to be corrected on our end. Press \"Ask for help\" and we will fix it." + pp.GetError(), "My license ID is not working for DorleRa " + sProgramName + ". It appears to be set up for a different DorleRa product.\n\nValidation Error" + pp.GetError(), "wrong_product", pp.LastError, true);
                            // bWarnNow was passed as true, so the fallback dialog appears even
                            // while many safety-license days remain.
                            bDoDialog = false;
                        }
                        else
                        {
                            // Any other validation error also falls back to the cl license.
                            bCheckDone = UseFallbackLicense(sProgramName, dtReleaseDate, "Error validating license." + pp.GetError(), "Validation Error" + pp.GetError(), "validation_failed", pp.LastError);
                            bDoDialog = false;
                        }
                    }
                }
            }
            else
            {
                // the PP license failed to load
                if (pp.LastError != null)
                {
                    // pp has a LastError, so a license exists but failed to load; the fallback
                    // decides and its result is final.
                    bDoPPCheck = true;

                    bCheckDone = UseFallbackLicense(sProgramName, dtReleaseDate, "Error loading license." + pp.GetError(), "Loading Error" + pp.GetError(), "load_failed", pp.LastError);
                }
                else
                {
                    // No pp license at all: the cl license alone decides below. With no cl license
                    // code either, the program runs as a demo; a code that fails to load opens the
                    // license dialog.
                    bDoPPCheck = false;

                    if (cl.Load() == false)
                    {
                        if (cl.LicenseCode == null)
                        {
                            sError = "DEMO";
                            IsDemo = true;
                            LogDemo();

                            return false;
                        }
                        else
                        {
                            bDoDialog = true;
                        }
                    }
                }
            }

            // The license dialog is modal inside AutoCAD. Any result other than Cancel re-runs
            // Check without the dialog, so entering a license is followed by a full check.
            if (bDoDialog == true)
            {
                // modal or quit dialog; do not check PP expirations

                LicenseForm dialog = new LicenseForm(sProgramName, dtReleaseDate);

                DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dialog);
                dialog.Dispose();
                if (dr == DialogResult.Cancel)
                {
                    sError = "QUIT";
                    return false;
                }
                else
                {
                    return Check(false, sProgramName, dtReleaseDate, out sError);
                }
            }

            // The pp path was taken: its outcome is cached and returned without consulting the cl
            // status below.
            if (bDoPPCheck == true)
            {
                bLicensed = bCheckDone;

                return bCheckDone;
            }

            // Reached only without a usable pp license; the cl status alone decides.
            if (cl.Status == LicenseStatus.Valid)
            {
                SaveLicenseIdentityCrypto();
                bLicensed = true;

                return bLicensed;
            }
            else if (cl.Status == LicenseStatus.NotActivated)
            {
                // Products other than Photometrics show the trial-expired dialog and return its
                // result, which is false unless the user activates a license that then passes.
                if (sProgramName != "Photometrics")
                    return TaskDialog_ExpiredDemo(sProgramName, dtReleaseDate);

                // Option 1 activates and re-checks, 2 opens the purchase page and 3 emails for
                // help. Options 2, 3, 4 and any other result return false with "30DAYEXPIRED".
                int iOption = DMUtil.DoTaskDialog(sProgramName, "Your 30 day license has expired.", "You can renew your license on our website or by calling us.\n\nIf you are seeing this message in error, contact us and we will help you get the correct license installed.\n\nPhone number: 866-555-0100 x1", "Enter new license ID", "Visit the purchasing page on our website", "Ask for help", "Ignore and work in evaluation mode", 4);

                if (iOption == 1)
                {
                    Activate(sProgramName);

                    return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
                }

                if (iOption == 2)
                {
                    DMUtil.Browse("https://www.vendor.example/photometrics");
                }
                else if (iOption == 3)
                {
                    DMUtil.EmailTaskDialog(sProgramName, "License has expired.", "", "Expired 30-day " + sProgramName + " License", "My " + sProgramName + " license has expired. Can you please help me renew it?");
                }

                sError = "30DAYEXPIRED";
                return false;
            }
            else if (cl.Status == LicenseStatus.ExpirationExpired)
            {
                // A cl license that expired without being a permanent license older than this
                // release gets the 15- and 5-day grace, measured from cl.DateExpires. Dates with a
                // year of 2000 or earlier, such as an unset DateTime.MinValue, are left out of the
                // message.
                if (bFoundCLLicense == false)
                {
                    DateTime now = DateTime.Today;
                    TimeSpan expiredDays = now - cl.DateExpires;

                    // license has gone well beyond the end + 15 days
                    if (expiredDays.Days >= iExpirationLongGracePeriod)
                    {
                        sError = "DEMO";
                        IsDemo = true;
                        LogDemo();

                        return false;
                    }

                    string sPPLicense = "";
                    if (pp.LicenseID != 0)
                    {
                        sPPLicense = "\n\nPP License ID: " + Convert.ToString(pp.LicenseID);
                    }

                    if (pp.EffectiveEndDate.Year > 2000)
                    {
                        sPPLicense += " (" + pp.EffectiveEndDate.ToString("d") + ")";
                    }

                    string sCLLicense = "";
                    if (cl.DateExpires.Year > 2000)
                    {
                        sCLLicense = " (" + cl.DateExpires.ToString("d") + ")";
                    }

                    if (DMUtil.DoTaskDialog(sProgramName, "Temporary License State, " + Convert.ToString(iExpirationLongGracePeriod - expiredDays.Days) + " Days Remaining", "Our license server is reporting that your license expired on " + pp.EffectiveEndDate.ToShortDateString() + ".\n\nIt is possible you are seeing this message in error.\n\nContact us and we can help you resolve the problem.\n\nYou can continue to work while your license is in this temporary state." + sPPLicense + "\n\nCL License ID: " + cl.LicenseCode + sCLLicense + "\n\nPhone number: 866-555-0100 x2", "Send email to ask for help", "Ignore and continue working", 2) == 1)
                    {
                        DMUtil.EmailTaskDialog("License is expired.", "", "Expired " + sProgramName + " License", "My " + sProgramName + " license is marked expired. Can you update the license if I have paid or provide me billing details so I can pay?\n\nPP License ID: " + Convert.ToString(pp.LicenseID) + "\nPP Expiration Date: " + pp.EffectiveEndDate.ToString("d") + "\n\nCL License ID: " + cl.LicenseCode + "\nCL Expiration Date: " + cl.DateExpires.ToString("d"));
                    }

                    // Same split as the pp grace branches: under 5 days past expiry the grant is
                    // cached, otherwise true is returned without caching.
                    if (expiredDays.Days < iExpirationShortGracePeriod)
                    {
                        bLicensed = true;
                        return bLicensed;
                    }


                    return true;
                }

                // A permanent cl license whose support ended before this release.
                return ExpiredPermanentLicenseMessage(bDoDialog, sProgramName, dtReleaseDate, "Check 3", out sError);
            }
            else if (cl.Status != LicenseStatus.Valid)
            {
                // Any other cl status: offer activation, otherwise fail and clear the cache.
                // NotFound gets a plainer message with no error code.
                string sFirstLine = "Your license ID needs to be updated";
                string sSecondLine = "License Error: " + cl.Status.ToString();

                if (cl.Status == LicenseStatus.NotFound)
                {
                    sFirstLine = "Your license ID is not valid.";
                    sSecondLine = "";
                }

                if (DMUtil.DoTaskDialog(sProgramName, sFirstLine, sSecondLine, "Enter new license ID", "Ignore and continue working", 2) == 1)
                {
                    Activate(sProgramName);

                    return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
                }

                bLicensed = false;
                return false;
            }

            return false;
        }


        /// <summary>
        /// Writes license type, ID, customer ID, company and seat type through DMUtil.RegPut,
        /// replacing the values of the previous license.
        /// </summary>
        private static void SaveLicenseIdentity(string sKeyType, string sLicenseId, string sCustomerId, string sCompanyName, string sSeatType)
        {
            DMUtil.RegPut("LicenseKeyType", sKeyType);
            DMUtil.RegPut("LicenseId", sLicenseId);
            DMUtil.RegPut("CustomerId", sCustomerId);
            DMUtil.RegPut("CompanyName", sCompanyName);
            DMUtil.RegPut("SeatType", sSeatType);
        }
        /// <summary>
        /// Crypto licenses have no customer or seat data, so those three values are written empty.
        /// </summary>
        private static void SaveLicenseIdentityCrypto()
        {
            SaveLicenseIdentity("crypto", cl.LicenseCode, "", "", "");
        }
        /// <summary>
        /// Zero customer IDs and null company names are written as empty strings. The seat type is
        /// "floating" or "standalone" according to pp.IsFloating.
        /// </summary>
        private static void SaveLicenseIdentityPP()
        {
            string sCustomerId = "";
            string sCompanyName = "";

            if (pp.Customer != null)
            {
                if (pp.Customer.CustomerID != 0)
                {
                    sCustomerId = pp.Customer.CustomerID.ToString();
                }

                if (pp.Customer.CompanyName != null)
                {
                    sCompanyName = pp.Customer.CompanyName;
                }
            }

            SaveLicenseIdentity("softwarekey", pp.LicenseID.ToString(), sCustomerId, sCompanyName, pp.IsFloating() ? "floating" : "standalone");
        }

        private static void LogDemo()
        {
        }

        /// <summary>
        /// Shown when a permanent license's support ended before dtReleaseDate. Returns false
        /// unless the user enters a new license ID and the re-entered Check passes. sBodyText tells
        /// which caller raised it and goes into the help email.
        /// </summary>
        private static bool ExpiredPermanentLicenseMessage(bool bDoDialog, string sProgramName, DateTime dtReleaseDate, string sBodyText, out string sError)
        {
            sError = "";

            int iOption = DMUtil.DoTaskDialog(sProgramName, "Expired Permanent License", "You are not licensed to use this version of DorleRa " + sProgramName + ".\n\nReinstall an older version of DorleRa " + sProgramName + ", or contact DorleRa Software to obtain a new license.\n\n1-866-555-0100 x2\nsupport@vendor.example", "Enter new license ID", "Visit the purchasing page on our website", "Ask for help", 3);

            if (iOption == 1)
            {
                Activate(sProgramName);

                return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
            }

            if (iOption == 2)
            {
                DMLicense.BrowseToBuyNowPage(sProgramName);
            }

            if (iOption == 3)
            {
                DMUtil.EmailTaskDialog(sProgramName, "Expired Permanent License", "Contact us and we can help you get this error resolved.", sProgramName + ": Expired Permanent License", "Expired permanent license.\nLicense ID: " + cl.LicenseCode + "\nLicense Expiration Date: " + cl.DateExpires.ToShortDateString() + "\nSoftware Release Date: " + dtReleaseDate.ToShortDateString() + "\n" + sBodyText);
            }

            return false;
        }

        /// <summary>
        /// Opens the purchase page for the given product name; a name outside the five listed does
        /// nothing.
        /// </summary>
        public static void BrowseToBuyNowPage(string sProgramName)
        {
            if (sProgramName == "Electrical")
            {
                DMUtil.Browse("https://www.vendor.example/electrical");
            }
            else if (sProgramName == "Electrical RT")
            {
                DMUtil.Browse("https://www.vendor.example/revit");
            }
            else if (sProgramName == "HVAC")
            {
                DMUtil.Browse("https://www.vendor.example/hvac");
            }
            else if (sProgramName == "Plumbing")
            {
                DMUtil.Browse("https://www.vendor.example/plumbing/release");
            }
            else if (sProgramName == "Photometrics")
            {
                DMUtil.Browse("https://www.vendor.example/photometrics");
            }
        }

        /// <summary>
        /// Opens the license request page for the given product name; other names do nothing.
        /// </summary>
        public static void BrowseToLicenseCheckPage(string sProgramName)
        {
            if (sProgramName == "Electrical")
            {
                DMUtil.Browse("https://www.vendor.example/electrical/license-request");
            }
            else if (sProgramName == "Electrical RT")
            {
                DMUtil.Browse("https://www.vendor.example/revit/license-request");
            }
            else if (sProgramName == "HVAC")
            {
                DMUtil.Browse("https://www.vendor.example/hvac/license-request");
            }
            else if (sProgramName == "Plumbing")
            {
                DMUtil.Browse("https://www.vendor.example/plumbing/release");
            }
            else if (sProgramName == "Photometrics")
            {
                DMUtil.Browse("https://www.vendor.example/photometrics/license-request");
            }
        }


        /// <summary>
        /// Removes the stored cl license (reset and remove run twice), clears the pp license and
        /// drops the pp object, so pp must be recreated by CreateLicense before its next use.
        /// </summary>
        public static void Remove()
        {
            cl.ResetEvaluationInfo();
            cl.Remove();
            cl.ResetEvaluationInfo();
            cl.Remove();

            pp.Clear();
            pp = null;
            bLicensed = false;
        }

        /// <summary>
        /// Releases the floating seat. With no session in memory, for example in a new process, the
        /// stored certificate file is read to rebuild one so the server seat can still be closed.
        /// The local session is cleared and set to null even when the server close fails. The error
        /// box appears only when bDisplayError and bFloating are both true.
        /// </summary>
        public static void CloseNetworkSession(string sProgramName, bool bDisplayError)
        {
            if (session == null)
            {
                Load(sProgramName);

                if (System.IO.File.Exists(pp.sAppDataFloatingLicense) == true)
                {
                    new NetworkSessionCertificate(ProtectionPLUSLicense.key, pp.sAppDataFloatingLicense, true, true);

                    session = new NetworkSession(ProtectionPLUSLicense.key, true, true, new List<SystemIdentifierAlgorithm> { new NicIdentifierAlgorithm(), new ComputerNameIdentifierAlgorithm(), new HardDiskVolumeSerialIdentifierAlgorithm() }, pp.sAppDataFloatingLicense, true);
                }
            }

            if (session != null)
            {
                XmlNetworkFloatingService floating = new XmlNetworkFloatingService();
                floating.Url = WebServiceHelper.m_XmlNetworkFloatingServiceUrl;

                if (session.CloseSession(floating) == false)
                {
                    if (bDisplayError == true)
                    {
                        if (bFloating == true)
                        {
                            MessageBox.Show("Error closing session.\n\n" + session.LastError.ToString(), "DorleRa " + sProgramName);
                        }
                    }
                }

                session.ClearSession();
                session = null;
            }
        }

        /// <summary>
        /// Overload that discards the error text.
        /// </summary>
        private static bool ValidateNetworkSession(string sProgramName)
        {
            string sError;
            return ValidateNetworkSession(sProgramName, out sError);
        }

        /// <summary>
        /// Validates the current session, so session must be non-null. Grace example: after one
        /// success, failures one to four return true as NetworkSessionFails goes from 1 to 4. The
        /// fifth failure resets both fields and returns false, and later failures return false at
        /// once until a success. On a real failure sError collects the error code, session ID,
        /// allocation dates for iErrorLicensePeriodRanOut and up to two levels of inner exceptions.
        /// </summary>
        private static bool ValidateNetworkSession(string sProgramName, out string sError)
        {
            sError = "";

            NetworkSessionValidation floatingValidation = new NetworkSessionValidation(session);

            if (floatingValidation.Validate() == true)
            {
                NetworkSessionValidated = true;
                NetworkSessionFails = 0;

                return true;
            }

            // adding in a grace period for just session validation issues
            // without this grace period, VMWare issues cause users to get randomly shut off
            else
            {
                if (NetworkSessionValidated == true)
                {
                    if (NetworkSessionFails < 4)
                    {
                        NetworkSessionFails++;

                        return true;
                    }
                    else
                    {
                        NetworkSessionFails = 0;
                        NetworkSessionValidated = false;
                    }
                }
            }


            // A null LastError gives "Unknown error."; an ErrorNumber equal to iErrorNone leaves
            // sError empty although false is returned.
            if (floatingValidation.LastError == null)
            {
                sError = "Unknown error.";
            }
            else
            {
                if (floatingValidation.LastError.ErrorNumber != iErrorNone)
                {
                    sError = "Error Code " + floatingValidation.LastError.ErrorNumber;
                    sError += "\n" + floatingValidation.LastError.ToString();

                    sError += "\nSession ID: " + session.Certificate.SessionID;

                    if (floatingValidation.LastError.ErrorNumber == iErrorLicensePeriodRanOut)
                    {
                        sError += "\nCurrent System Date: " + DateTime.UtcNow;
                        sError += "\nAllocated Date: " + session.Certificate.AllocatedDate;
                        sError += "\nAllocated Until Date: " + session.Certificate.AllocatedUntilDate;
                        sError += "\nLast Poll Date: " + session.Certificate.LastPollDate;
                    }
                    else if (floatingValidation.LastError.ErrorNumber == iErrorSubscriptionExpired)
                    {
                        sError += "\nYour license expired on " + pp.EffectiveEndDate.ToShortDateString() + ".";
                    }

                    sError += "\n\nExtended Error Code " + floatingValidation.LastError.ExtendedErrorNumber;

                    if (floatingValidation.LastError.ErrorException != null)
                    {
                        sError += "\n\nException: " + floatingValidation.LastError.ErrorException.Message;

                        if (floatingValidation.LastError.ErrorException.InnerException != null)
                        {
                            sError += "\n\nInner Exception: " + floatingValidation.LastError.ErrorException.InnerException.Message;

                            if (floatingValidation.LastError.ErrorException.InnerException.InnerException != null)
                            {
                                sError += "\n\nInner Inner Exception: " + floatingValidation.LastError.ErrorException.InnerException.InnerException.Message;
                            }
                            else
                            {
                                sError += "\n\nInner Inner Exception: NULL";
                            }
                        }
                        else
                        {
                            sError += "\n\nInner Exception: NULL";
                        }
                    }
                    else
                    {
                        sError += "\n\nException: NULL";
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Trial-expired dialog. Option 1 activates and returns the result of a fresh Check without
        /// the dialog; option 2 opens a prefilled email; everything else returns false.
        /// </summary>
        public static bool TaskDialog_ExpiredDemo(string sProgramName, DateTime dtReleaseDate)
        {
            int iOption = DMUtil.DoTaskDialog(sProgramName, "Your 30 day trial license has expired.", "If you would like to extend it, contact us directly.\n\nWe know 30 days is often not enough time and are happy to extend your trial.\n\nPhone number: 866-555-0100 x1", "Enter new license ID", "Send an email to support@vendor.example", "Ignore and continue working", 3);

            if (iOption == 1)
            {
                Activate(sProgramName);

                return Check(false, sProgramName, dtReleaseDate);
            }

            if (iOption == 2)
            {
                DMUtil.EmailTaskDialog("Trial license has expired.", "", "Expired DorleRa " + sProgramName + " Trial", "My trial of DorleRa " + sProgramName + " has expired. I need a little more time to evaluate the software. Can you send me an extension?\n\n<Please provide a little more information about your use here. Have you used it on any projects? Are you having any trouble with the add-in?>");
            }

            return false;
        }

        /// <summary>
        /// After a good pp check, rewrites cl with the product's fallback code, unless cl carries
        /// the subscription feature; such a permanent license is kept. Evaluation info is reset
        /// before saving so the usage count starts over, and VerifyFallbackReset confirms it did.
        /// </summary>
        public static void SetFallbackLicense(string sProgramName)
        {
            cl.Load();

            // Returning here keeps a permanent license from being replaced by the fallback code.
            if (cl.IsFeaturePresentEx(iSubscriptionFeature) == true)
            {
                return;
            }

            cl.ResetEvaluationInfo();
            cl.Remove();

            cl.ResetEvaluationInfo();
            cl.Remove();

            if (sProgramName == "Electrical")
            {
                cl.LicenseCode = "FALLBACK_LICENSE_CODE_ELECTRICAL";
            }
            else if (sProgramName == "Electrical RT")
            {
                cl.LicenseCode = "FALLBACK_LICENSE_CODE_ELECTRICAL_RT";
            }
            else if (sProgramName == "HVAC")
            {
                cl.LicenseCode = "FALLBACK_LICENSE_CODE_HVAC";
            }
            else if (sProgramName == "Plumbing")
            {
                cl.LicenseCode = "FALLBACK_LICENSE_CODE_PLUMBING";
            }
            else if (sProgramName == "Photometrics")
            {
                cl.LicenseCode = "FALLBACK_LICENSE_CODE_PHOTOMETRICS";
            }

            cl.ResetEvaluationInfo();
            cl.Save();

            VerifyFallbackReset();
        }

        /// <summary>
        /// If the reloaded license limits unique usage days and fewer than 9 remain, the reset and
        /// save are repeated once and the count is checked again. A count still below 9 goes to
        /// ReportLicenseCheckFailed.
        /// </summary>
        private static void VerifyFallbackReset()
        {
            cl.Load();

            if (cl.HasMaxUniqueUsageDays && cl.RemainingUniqueUsageDays < 9)
            {
                cl.ResetEvaluationInfo();
                cl.Save();

                cl.Load();

                if (cl.RemainingUniqueUsageDays < 9)
                {
                    ReportLicenseCheckFailed("safety_reset_failed", null, "", cl.RemainingUniqueUsageDays, "Safety license day count did not reset after a good license check.");
                }
            }
        }

        


        private static void ReportLicenseCheckFailed(
            string sReason,
            LicenseError error,
            string sFallbackState,
            int iDaysRemaining,
            string sMessage)
        {
        }

        /// <summary>
        /// Decides the outcome when the pp path failed, using whatever cl license is stored. A
        /// permanent license returns true if its end date is later than dtReleaseDate and otherwise
        /// shows ExpiredPermanentLicenseMessage. A valid cl license is the safety license and
        /// always returns true. It stays silent only when it limits unique usage days, 8 or more
        /// remain and bWarnNow is false; in every other case a dialog is shown. Example: with 10
        /// days left it passes silently; with 7 it shows "7 more days". Any other status returns
        /// false.
        /// </summary>
        public static bool UseFallbackLicense(
            string sProgramName,
            DateTime dtReleaseDate,
            string sDisplayError,
            string sEmailError,
            string sReason,
            LicenseError error,
            bool bWarnNow = false)
        {
            cl.Load();

            if (cl.Status == LicenseStatus.ExpirationExpired && cl.IsFeaturePresentEx(iSubscriptionFeature) == true)
            {
                ReportLicenseCheckFailed(sReason, error, "permanent", -1, sDisplayError);

                if (cl.DateExpires > dtReleaseDate)
                {
                    bLicensed = true;
                    return true;
                }

                return ExpiredPermanentLicenseMessage(true, sProgramName, dtReleaseDate, "UseFallbackLicense", out string sBogus);
            }
            else if (cl.Status == LicenseStatus.Valid)
            {
                // Marks the run as relying on the safety license; AboutString reports this.
                bUsingSafety = true;
                sSafetyLicenseReason = sDisplayError;

                if (cl.HasMaxUniqueUsageDays)
                {
                    if (cl.RemainingUniqueUsageDays >= 8 && !bWarnNow)
                    {
                        ReportLicenseCheckFailed(sReason, error, "silent", cl.RemainingUniqueUsageDays, sDisplayError);
                        return true;
                    }

                    ReportLicenseCheckFailed(sReason, error, "warned", cl.RemainingUniqueUsageDays, sDisplayError);

                    int iOption = DMUtil.DoTaskDialog(
                        sProgramName,
                        "License Error",
                        sDisplayError + "\n\nSafety license in use.\n\nIt will work for " +
                            cl.RemainingUniqueUsageDays + " more " +
                            DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") +
                            ".\n\nPress the \"Ask for help\" button before the number of days reaches 0.",
                        "Ask for help",
                        "Ignore and continue working",
                        2);

                    if (iOption == 1)
                    {
                        DMUtil.EmailTaskDialog(
                            "Safety license is in use.",
                            "",
                            sProgramName + " License Error",
                            "License Error",
                            "Safety license in use.\n\nLicense ID: " + pp.LicenseID + "\n\n" + sEmailError);
                    }
                }
                else if (cl.HasDateExpires)
                {
                    // Days until expiry, clamped at 0, so an expiry that is already past reports 0
                    // rather than a negative count.
                    ReportLicenseCheckFailed(
                        sReason,
                        error,
                        "warned",
                        Math.Max(0, (cl.DateExpires.Date - DateTime.Today).Days),
                        sDisplayError);

                    int iOption = DMUtil.DoTaskDialog(
                        sProgramName,
                        "License Error",
                        sDisplayError + "\nSafety license in use.\n\nIt expires on " +
                            cl.DateExpires.ToShortDateString(),
                        "Ask for help",
                        "Ignore and continue working",
                        2);

                    if (iOption == 1)
                    {
                        DMUtil.EmailTaskDialog(
                            "Safety license is in use.",
                            "",
                            sProgramName + " License Error",
                            "License Error",
                            "Safety license in use.\n\nLicense ID: " + pp.LicenseID + "\n\n" + sEmailError);
                    }
                }
                else
                {
                    ReportLicenseCheckFailed(sReason, error, "not_configured", -1, sDisplayError);

                    int iOption = DMUtil.DoTaskDialog(
                        sProgramName,
                        "License Error",
                        sDisplayError + "\nYour safety license is not properly configured.\n\nPress the \"Ask for help\" button for assistance with this error.",
                        "Ask for help",
                        "Ignore and continue working",
                        2);

                    if (iOption == 1)
                    {
                        DMUtil.EmailTaskDialog(
                            "Safety license is not configured properly.",
                            "",
                            sProgramName + " License Error",
                            "License Error",
                            "Safety license in use.\n\nLicense ID: " + pp.LicenseID + "\n\n" + sEmailError);
                    }
                }

                return true;
            }
            else
            {
                // No usable cl license: an expired-safety diagnostic is offered and the check
                // fails.
                ReportLicenseCheckFailed(sReason, error, "expired", 0, sDisplayError);

                DMUtil.EmailDiagnosticTaskDialog(
                    sProgramName,
                    "Safety License Has Expired",
                    "Your safety license has expired.\n\nPress the \"Ask for help\" button for assistance with this error.\n\nWe are available M-F, 9am to 5pm Eastern time.\n\n1-866-555-0100 x2\nsupport@vendor.example",
                    "Safety License Has Expired",
                    "Expired safety license.\n\nLicense ID: " + pp.LicenseID + "\n\n" + sEmailError);

                return false;
            }
        }

        /// <summary>
        /// Creates cl and pp only when they are null, so the first program name passed fixes cl's
        /// validation key. On a virtual machine pp identifies the system by computer name and user
        /// name instead of the constructor's default.
        /// </summary>
        private static void CreateLicense(string sProgramName)
        {
            if (cl == null)
            {
                cl = new CryptoLicense();


                if (sProgramName == "Electrical")
                {
                    cl.ValidationKey = "VALIDATION_KEY_ELECTRICAL";
                }
                else if (sProgramName == "Electrical RT")
                {
                    cl.ValidationKey = "VALIDATION_KEY_ELECTRICAL_RT";
                }
                else if (sProgramName == "HVAC")
                {
                    cl.ValidationKey = "VALIDATION_KEY_HVAC";
                }
                else if (sProgramName == "Plumbing")
                {
                    cl.ValidationKey = "VALIDATION_KEY_PLUMBING";
                }
                else if (sProgramName == "Photometrics")
                {
                    cl.ValidationKey = "VALIDATION_KEY_PHOTOMETRICS";
                }


                cl.StorageMode = LicenseStorageMode.IsolatedStorage;
            }

            if (pp == null)
            {
                if (ProtectionPLUSLicense.IsVM() == true)
                {
                    pp = new ProtectionPLUSLicense(sProgramName, new List<SystemIdentifierAlgorithm> { new ComputerNameIdentifierAlgorithm(), new UserNameIdentifierAlgorithm() });
                }
                else
                {
                    pp = new ProtectionPLUSLicense(sProgramName);
                }
            }
        }


        /// <summary>
        /// Creates both licenses if needed and loads them, ignoring the load results.
        /// </summary>
        public static void Load(string sProgramName)
        {
            CreateLicense(sProgramName);

            cl.Load();
            pp.Load();
        }

        /// <summary>
        /// Loads both licenses and shows the activation form modally; callers in Check and the
        /// dialogs then re-enter Check to judge the result.
        /// </summary>
        public static void Activate(string sProgramName)
        {
            CreateLicense(sProgramName);

            cl.Load();
            pp.Load();

            LicenseActivateForm dialog = new LicenseActivateForm(sProgramName);
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dialog);
            dialog.Dispose();
        }

        /// <summary>
        /// Installs a license typed into the activation form. Spaces and tabs are stripped. A code
        /// starting with a digit is a pp license ID, optionally followed by ':' and a cl code;
        /// anything else goes straight to the cl path. Example: "12345 : ABC" becomes "12345:ABC",
        /// which activates pp license 12345 and then saves "ABC" as the cl code.
        /// </summary>
        public static void btnActivate_Click(Form dialog, TextBox textLicenseCode, TextBox textPassword, string sProgramName, TextBox textEmail)
        {
            if (textEmail.Text != "")
            {
                DMUtil.RegPut("email", textEmail.Text);
            }

            // A code made only of spaces or tabs passes this test but is empty after stripping, so
            // it goes to the cl path.
            if (textLicenseCode.Text == "")
            {
                MessageBox.Show(dialog, "Copy your license ID from the email we sent to this dialog box.", "DorleRa " + sProgramName);
                textLicenseCode.Focus();
                textLicenseCode.SelectAll();

                return;
            }

            // fix for people who copy both in one line
            string sLicenseCode = textLicenseCode.Text;
            sLicenseCode = sLicenseCode.Replace(" ", "");
            sLicenseCode = sLicenseCode.Replace("\t", "");

            if (sLicenseCode.Length > 0 && Char.IsDigit(sLicenseCode, 0))
            {
                // try to activate a PP license

                if (textPassword.Text == "")
                {
                    // Without a password nothing is activated. The user may open the request page,
                    // and focus returns to the password box.
                    if (DMUtil.DoTaskDialog(sProgramName, "Activation Password Needed", "This license ID requires an activation password.", "Request activation password", "Enter activation password", 2) == 1)
                    {
                        if (sProgramName == "Electrical")
                        {
                            DMUtil.Browse("https://www.vendor.example/electrical/license-request");
                        } 
                        else if (sProgramName == "HVAC")
                        {
                            DMUtil.Browse("https://www.vendor.example/hvac/license-request");
                        }
                        else if (sProgramName == "Plumbing")
                        {
                            DMUtil.Browse("https://www.vendor.example/plumbing/release");
                        }
                        else if (sProgramName == "Photometrics")
                        {
                            DMUtil.Browse("https://www.vendor.example/photometrics/license-request");
                        }
                    }

                    textPassword.Focus();
                    textPassword.SelectAll();

                    return;
                }

                string sInstallationName = "";
                if (textEmail.Text != "")
                {
                    sInstallationName += textEmail.Text + ", ";
                }

                // Installation name sent with the activation: "email, user, machine", or "user,
                // machine" when no email was entered.
                sInstallationName += Environment.UserName + ", " + Environment.MachineName;

                pp.InstallationName = sInstallationName;
                string[] splitLicenseCode = sLicenseCode.Split(':');

                // remove whitespace if they copied out extra stuff
                string sPassword = textPassword.Text;
                sPassword = sPassword.Replace(" ", "");
                sPassword = sPassword.Replace("\t", "");

                // DMUtil.atoi turns the part before ':' into the numeric license ID.
                bool bSuccess = pp.ActivateOnline(DMUtil.atoi(splitLicenseCode[0]), sPassword);

                // load it
                bool bLoadSuccess = false;
                string sLoadError = "";
                if (bSuccess == true)
                {
                    // A new pp object is built after activation, so Load reads the newly written
                    // license with the same identifier choice as CreateLicense.
                    if (ProtectionPLUSLicense.IsVM() == true)
                    {
                        pp = new ProtectionPLUSLicense(sProgramName, new List<SystemIdentifierAlgorithm> { new ComputerNameIdentifierAlgorithm(), new UserNameIdentifierAlgorithm() });
                    }
                    else
                    {
                        pp = new ProtectionPLUSLicense(sProgramName);
                    }

                    bLoadSuccess = pp.Load(out sLoadError);
                }

                if (bSuccess == true && bLoadSuccess == true)
                {
                    SaveLicenseIdentityPP();

                    string s = "\n\n" + pp.Customer.CompanyName;
                    s += "\n" + Convert.ToString(pp.QuantityOrdered) + DMUtil.MakePlural(pp.QuantityOrdered, " License", " Licenses");

                    // With no cl part, or a cl code that will not save, the cl fallback is
                    // written. A saved cl code is reported as a permanent license whose end date
                    // is the end of support and upgrades.
                    if (splitLicenseCode.Length < 2)
                    {
                        // set cl to invalid license
                        SetFallbackLicense(sProgramName);

                        if (pp.EffectiveEndDate != DateTime.MinValue)
                        {
                            s += "\nExpires on " + pp.EffectiveEndDate.ToShortDateString();
                        }
                    }
                    else
                    {
                        cl.LicenseCode = splitLicenseCode[1];
                        if (cl.Save() == false)
                        {
                            // set cl to invalid license
                            SetFallbackLicense(sProgramName);


                            if (pp.EffectiveEndDate != DateTime.MinValue)
                            {
                                s += "\nExpires on " + pp.EffectiveEndDate.ToShortDateString();
                            }
                        }
                        else
                        {
                            if (pp.EffectiveEndDate != DateTime.MinValue)
                            {
                                s += "\nPermanent license\nSupport and upgrades expire on " + pp.EffectiveEndDate.ToShortDateString();
                            }
                        }
                    }

                    MessageBox.Show(dialog, "License installed." + s, "DorleRa " + sProgramName);

                    dialog.Close();

                    // Forces the next Check to run the full path with the new license.
                    bLicensed = false;

                    return;
                }
                else
                {
                    string sActivateSuccess = "\n\nActivated: ";
                    string sLoadSuccess = "\nLoaded: ";

                    if (bSuccess == true)
                    {
                        sActivateSuccess += "Success";
                    }
                    else
                    {
                        sActivateSuccess += "Failed";
                    }

                    if (bLoadSuccess == true)
                    {
                        sLoadSuccess += "Success";
                    }
                    else
                    {
                        sLoadSuccess += "Failed";

                        if (sLoadError != "")
                        {
                            sLoadSuccess += "\n" + sLoadError;
                        }
                    }

                    // When activation fails but a cl part was given, only that part is kept and
                    // control continues to the cl path below instead of returning.
                    if (splitLicenseCode.Length > 1)
                    {
                        sLicenseCode = splitLicenseCode[1];
                    }
                    else
                    {
                        if (pp.LastError == null)
                        {
                            DMUtil.EmailTaskDialog(sProgramName, "Activation Failed", "Error activating license.", "License Activation Failed", "My license activation failed.\n\nLicense ID: " + sLicenseCode + "\nPassword: " + sPassword + "\n\npp.LastError is null." + sActivateSuccess + sLoadSuccess, "Try activating again");

                            return;
                        }
                        else
                        {
                            // The activation-limit and expired errors get their own dialogs. Other
                            // errors offer email with the entered ID and password, and an invalid
                            // ID moves focus back to the code box.
                            if (pp.LastError.ExtendedErrorNumber == iExtendedTooManyMachinesForLicense)
                            {
                                if (DMUtil.DoTaskDialog(sProgramName, "You have reached the maximum number of activations for your license.", "Contact us and we will increase your activation limit.\n\nPhone number: 866-555-0100 x2", "Send an email to support@vendor.example", "Cancel", 2) == 1)
                                {
                                    DMUtil.EmailTaskDialog("Error activating license.", "", "Activation Limit Reached", "I have reached the maximum number of activations on my license. Can you please increase my activation limit for me?\n\nLicense ID: " + sLicenseCode);
                                }

                                bLicensed = false;
                                return;
                            }
                            else if (pp.LastError.ExtendedErrorNumber == iExtendedLicenseExpired)
                            {
                                if (DMUtil.DoTaskDialog(sProgramName, "Your license has expired.", "Contact us to renew your subscription.\n\nPhone number: 866-555-0100 x2", "Send an email to support@vendor.example", "Cancel", 2) == 1)
                                {
                                    DMUtil.EmailTaskDialog(
                                        "License has expired.",
                                        "",
                                        "License Expired",
                                        "My license has expired. Can you please help me renew it?\n\nLicense ID: " +
                                        pp.LicenseID +
                                        "\n\nExpiration Error Code 3\nExpiration Date: " +
                                        pp.EffectiveEndDate.ToString("d") +
                                        pp.GetError());
                                }

                                bLicensed = false;
                                return;
                            }
                            else
                            {
                                DMUtil.EmailTaskDialog(sProgramName, "Activation Failed", "Error activating license." + pp.GetError(), "License Activation Failed", "My license activation failed.\n\nLicense ID: " + sLicenseCode + "\nPassword: " + sPassword + pp.GetError() + sActivateSuccess + sLoadSuccess, "Try activating again");
                                
                                if (pp.LastError.ExtendedErrorNumber == iExtendedLicenseIDInvalid)
                                {
                                    textLicenseCode.Focus();
                                    textLicenseCode.SelectAll();
                                }

                                return;
                            }
                        }
                    }
                }
            }

            // try to activate a CL license
            string sOldLicenseCode = cl.LicenseCode;

            // The previous code is kept so it can be restored and saved again if the new one is
            // not usable.
            cl.LicenseCode = sLicenseCode;
            if (cl.Save() == false)
            {
                DMUtil.EmailTaskDialog(sProgramName, "Error Saving License", "Error saving license.\n\nError Code: " + cl.Status, "Error Saving CL License", "There was an error saving my CL license file.\n\nCL Error Code: " + cl.Status + "\n\nLicense ID: " + sLicenseCode);
            }

            if (cl.Status == LicenseStatus.Valid)
            {
                SaveLicenseIdentityCrypto();

                // We back up HSContactID with the CL license since it was retrieved from using that license ID specifically.
                String HSContactID = cl.GetUserDataFieldValue("HSContactID", "#");
                if (HSContactID != null && HSContactID != "")
                {
                    DMUtil.RegPut("HSContactID", HSContactID);
                }

                // A valid cl license clears pp, so later checks find no pp license and take the
                // cl-only path.
                pp.Clear();

                string sMessageText = "";
                // Expiry text is chosen in this order: a fixed date, then remaining unique usage
                // days, then remaining usage days turned into a date by adding them to today.
                if (cl.HasDateExpires == true)
                {
                    sMessageText = "\n\nLicense expires on " + cl.DateExpires.ToShortDateString() + ".";
                }
                else
                {
                    if (cl.HasMaxUniqueUsageDays == true)
                    {
                        if (cl.RemainingUniqueUsageDays == 0)
                        {
                            sMessageText = "\n\nLicense has expired.";
                        }
                        else
                        {
                            sMessageText = "\n\nLicense expires after " + cl.RemainingUniqueUsageDays + " more " + DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") + " of use.";
                        }
                    }
                    else
                    {
                        if (cl.HasMaxUsageDays == true)
                        {
                            if (cl.RemainingUsageDays == 0)
                            {
                                sMessageText = "\n\nLicense has expired.";
                            }
                            else
                            {
                                sMessageText = "\n\nLicense expires on " + DateTime.UtcNow.AddDays(cl.RemainingUsageDays).ToShortDateString() + ".";
                            }
                        }
                    }
                }

                MessageBox.Show(dialog, "License installed." + sMessageText, "DorleRa " + sProgramName);
                dialog.Close();

                bLicensed = false;
            }
            else if (cl.Status == LicenseStatus.ExpirationExpired && cl.IsFeaturePresentEx(iSubscriptionFeature))
            {
                // A permanent license whose support ended is accepted as well, because Check
                // compares its end date with the release date.
                pp.Clear();
                SaveLicenseIdentityCrypto();

                MessageBox.Show(dialog, "Permanent license installed.\n\nSupport and upgrades expired on " + cl.DateExpires.ToShortDateString() + ".", "DorleRa " + sProgramName);

                dialog.Close();

                bLicensed = false;
            }
            else
            {
                if (cl.Status == LicenseStatus.NotFound)
                {
                    DMUtil.EmailTaskDialog(sProgramName, "Invalid License ID", "The license ID that was entered is not valid.", "My license ID is invalid.\n\nLicense ID: " + sLicenseCode);
                    textLicenseCode.Focus();
                    textLicenseCode.SelectAll();
                }
                else
                {
                    DMUtil.EmailTaskDialog(sProgramName, "License Error", "There was an error with the license ID that was entered.\n\nError Code: " + cl.Status.ToString(), "My license ID is invalid.\n\nError Code: " + cl.Status.ToString() + "\n\nLicense ID: " + sLicenseCode);
                }

                // Restores and saves the previous code so a mistyped entry does not replace a
                // working license.
                cl.LicenseCode = sOldLicenseCode;
                cl.Save();
            }

            // Reloads whatever code is now stored and offers a report if loading fails.
            if (cl.Load() == false)
            {
                DMUtil.EmailTaskDialog(sProgramName, "License Loading Error", "There was an error loading the license.\n\nError Code: " + cl.Status.ToString(), "There was an error loading my license.\n\nError Code: " + cl.Status.ToString() + "\n\nLicense ID: " + sLicenseCode);
            }
        }

        /// <summary>
        /// Clears the pp license, rebuilds its object with the same identifier choice as
        /// CreateLicense, and saves cl deactivated.
        /// </summary>
        public static void CreateExpiredLicense(string sProgramName)
        {
            pp.Clear();
            if (ProtectionPLUSLicense.IsVM() == true)
            {
                pp = new ProtectionPLUSLicense(sProgramName, new List<SystemIdentifierAlgorithm> { new ComputerNameIdentifierAlgorithm(), new UserNameIdentifierAlgorithm() });
            }
            else
            {
                pp = new ProtectionPLUSLicense(sProgramName);
            }

            cl.Deactivate();
            cl.Save();
        }

        /// <summary>
        /// Text for the current expiry. A loaded pp license reports its effective end date; a pp
        /// license without one falls through to "not currently installed" and cl is not read.
        /// Without pp, cl's fixed date, then unique usage days, then usage days are used.
        /// </summary>
        public static string GetExpirationText()
        {

            if (pp.Load() == true)
            {
                if (pp.EffectiveEndDate != DateTime.MinValue)
                {
                    return "License expires on " + pp.EffectiveEndDate.ToShortDateString() + ".";
                }
            }
            else
            {
                if (cl.HasDateExpires == true)
                {
                    return "License expires on " + cl.DateExpires.ToShortDateString() + ".";
                }
                else if (cl.HasMaxUniqueUsageDays == true)
                {
                    if (cl.RemainingUniqueUsageDays == 0)
                    {
                        return "License has expired.";
                    }
                    else
                    {
                        return "License expires after " + cl.RemainingUniqueUsageDays + " more " + DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") + " of use.";
                    }
                }
                else
                {
                    if (cl.HasMaxUsageDays == true)
                    {
                        if (cl.RemainingUsageDays == 0)
                        {
                            return "License has expired.";
                        }
                        else
                        {
                            return "License expires on " + DateTime.UtcNow.AddDays(cl.RemainingUsageDays).ToShortDateString() + ".";
                        }
                    }
                }
            }

            return "License is not currently installed.";
        }

        /// <summary>
        /// Builds the about-box lines: licensee, license count and expiry. With a pp license, the
        /// subscription feature in cl turns the end date into a support end date, and the
        /// safety-license state is appended. Without one, cl's Company and Licenses user data
        /// fields are used, and empty or "0" values are left out.
        /// </summary>
        public static string AboutString(string sProgramName)
        {
            Load(sProgramName);

            string sLicensedTo = "";
            string sLicenses = "";
            string sLicenseExpiration = "";
            if (pp.Load() == true)
            {
                sLicensedTo = "\nLicensed to " + pp.Customer.CompanyName + "\nLicense ID " + Convert.ToString(pp.LicenseID);

                if (pp.IsFloating())
                {
                    sLicenses = "\n" + Convert.ToString(pp.QuantityOrdered) + " Floating" + DMUtil.MakePlural(pp.QuantityOrdered, " License", " Licenses");
                }
                else
                {
                    sLicenses = "\n" + Convert.ToString(pp.QuantityOrdered) + DMUtil.MakePlural(pp.QuantityOrdered, " License", " Licenses");
                }

                if (pp.EffectiveEndDate != DateTime.MinValue)
                {
                    if (cl.IsFeaturePresentEx(iSubscriptionFeature) == true)
                    {
                        // Compared with the current local time, so an end date at midnight already
                        // reads as expired on that day itself.
                        if (pp.EffectiveEndDate < DateTime.Now)
                        {
                            sLicenseExpiration = "\nPermanent license\nSupport and upgrades expired on " + pp.EffectiveEndDate.ToShortDateString();
                        }
                        else
                        {
                            sLicenseExpiration = "\nPermanent license\nSupport and upgrades expire on " + pp.EffectiveEndDate.ToShortDateString();
                        }
                    }
                    else
                    {
                        sLicenseExpiration = "\nLicense expires on " + pp.EffectiveEndDate.ToShortDateString();
                    }
                }

                if (bUsingSafety)
                {
                    sLicenseExpiration += "\n\n";

                    if (sSafetyLicenseReason != "")
                    {
                        sLicenseExpiration += sSafetyLicenseReason + "\n";
                    }
                    else
                    {
                        sLicenseExpiration += "License is properly configured.\n";
                    }

                    if (cl.HasDateExpires)
                    {
                        sLicenseExpiration += "Safety license expires on " + cl.DateExpires.ToShortDateString();
                    }
                    else if (cl.HasMaxUniqueUsageDays)
                    {
                        sLicenseExpiration += "Safety license expires in " + cl.RemainingUniqueUsageDays + " more " + DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") + " of use";
                    }
                }
            }
            else
            {
                sLicensedTo = cl.GetUserDataFieldValue("Company", "#");
                if (sLicensedTo == null || sLicensedTo == "")
                {
                    sLicensedTo = "";
                }
                else
                {
                    sLicensedTo = "\nLicensed to " + sLicensedTo;
                }

                sLicenses = cl.GetUserDataFieldValue("Licenses", "#");
                if (sLicenses == null || sLicenses == "0" || sLicenses == "")
                {
                    sLicenses = "";
                }
                else
                {
                    sLicenses = "\n" + sLicenses + DMUtil.MakePlural(DMUtil.atoi(sLicenses), " License", " Licenses");
                }

                sLicenseExpiration = "";
                if (cl.HasDateExpires == true)
                {
                    if (cl.IsFeaturePresentEx(iSubscriptionFeature) == true)
                    {
                        if (cl.DateExpires < DateTime.Now)
                        {
                            sLicenseExpiration = "\nPermanent license\nSupport and upgrades expired on " + cl.DateExpires.ToShortDateString();
                        }
                        else
                        {
                            sLicenseExpiration = "\nPermanent license\nSupport and upgrades expire on " + cl.DateExpires.ToShortDateString();
                        }
                    }
                    else
                    {
                        sLicenseExpiration = "\nLicense expires on " + cl.DateExpires.ToShortDateString();
                    }
                }
                else if (cl.HasMaxUniqueUsageDays == true)
                {
                    if (cl.RemainingUniqueUsageDays == 0)
                    {
                        sLicenseExpiration = "\nLicense has expired";
                    }
                    else
                    {
                        sLicenseExpiration = "\nLicense expires after " + cl.RemainingUniqueUsageDays + " more " + DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") + " of use";
                    }
                }
                else
                {
                    if (cl.HasMaxUsageDays == true)
                    {
                        if (cl.RemainingUsageDays == 0)
                        {
                            sLicenseExpiration = "\nLicense has expired";
                        }
                        else
                        {
                            sLicenseExpiration = "\nLicense expires on " + DateTime.UtcNow.AddDays(cl.RemainingUsageDays).ToShortDateString();
                        }
                    }
                }
            }

            return sLicensedTo + sLicenses + sLicenseExpiration;
        }



        /// <summary>
        /// Company name from a pp license that loads, otherwise an empty string.
        /// </summary>
        public static string NameString(string sProgramName)
        {
            Load(sProgramName);

            if (pp.Load() == true)
            {
                return pp.Customer.CompanyName;
            }

            return "";
        }

        /// <summary>
        /// True only for a permanent cl license whose support has ended, whatever the release date.
        /// </summary>
        public static bool Expired(string sProgramName)
        {
            CreateLicense(sProgramName);

            if ((cl.Load() == true) && (cl.IsFeaturePresentEx(iSubscriptionFeature) == true) && (cl.Status == LicenseStatus.ExpirationExpired))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Calls pp.Validate(true) when a pp license loads; otherwise writes a note to the active
        /// document's command line.
        /// </summary>
        public static void PrintValidation(string sProgramName)
        {
            CreateLicense(sProgramName);

            if (pp != null && pp.Load() == true)
            {
                pp.Validate(true);
                return;
            }

            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ed.WriteMessage("\nProtection Plus license not in use.");
        }

        /// <summary>
        /// Writes the exception's message, file name, HResult in hex, stack trace, inner message
        /// and fusion log, plus environment details, to the active document's editor. It always
        /// returns "DEMO", the same code Check uses for demo mode.
        /// </summary>
        public static string PrintFileLoadException(FileLoadException ex)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ed.WriteMessage("\n=== FileLoadException Details ===");
            ed.WriteMessage("\nMessage: " + ex.Message);
            ed.WriteMessage("\nFile Name: " + ex.FileName);
            ed.WriteMessage($"\nHResult: {ex.HResult:X}");

            ed.WriteMessage("\nStack Trace: " + ex.StackTrace);
            if (ex.InnerException != null)
            {
                ed.WriteMessage("\nInner Exception: " + ex.InnerException.Message);
            }

            if (!string.IsNullOrEmpty(ex.FusionLog))
            {
                ed.WriteMessage("\nFusion Log:\n");
                ed.WriteMessage(ex.FusionLog);
            }
            else
            {
                ed.WriteMessage("\nFusion Log is empty.");
            }

            ed.WriteMessage("\n=== Environment Details ===");
            ed.WriteMessage("\nCurrent Directory: " + Environment.CurrentDirectory);
            ed.WriteMessage("\nUser: " + Environment.UserName);
            ed.WriteMessage("\nOS Version: " + Environment.OSVersion);

            return "DEMO";
        }
    }
}
