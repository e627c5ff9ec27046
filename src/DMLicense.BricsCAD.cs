/*
 * Decides whether a BricsCAD add-in may run by combining two licensing libraries: a SoftwareKey
 * Protection PLUS license (pp), which can be standalone or floating through a network session, and
 * a LogicNP CryptoLicensing license (cl). The cl license plays three roles: permanent license,
 * trial, or "safety" fallback. Check is the entry point. It returns early from cached static state
 * when it can; otherwise it loads cl and then pp, refreshes pp online when it is stale, and
 * validates it. For floating seats it opens or polls a session. Failures go to UseFallbackLicense,
 * grace-period dialogs, demo mode or the license dialog, which then calls Check again.
 * CreateLicense must run before cl or pp is touched, and btnActivate_Click installs a newly
 * entered license and clears bLicensed so the next Check does a full run.
 */
namespace DorleRa
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Bricscad.ApplicationServices;
    using Bricscad.EditorInput;
    using com.softwarekey.Client.Licensing;
    using com.softwarekey.Client.Licensing.Network;
    using com.softwarekey.Client.WebService.XmlNetworkFloatingService;
    using LogicNP.CryptoLicensing;

    [System.Reflection.Obfuscation(Exclude = false, Feature = "all", ApplyToMembers = true)]
    class DMLicense
    {
        /// <summary>
        /// Floating session shared by Check, CloseNetworkSession and ValidateNetworkSession; null
        /// means no session is held in memory, and failed polls or a close reset it to null.
        /// </summary>
        internal static NetworkSession session = null;
        /// <summary>
        /// Set by a successful ValidateNetworkSession; while true, later validation failures are
        /// tolerated up to a count kept in NetworkSessionFails.
        /// </summary>
        internal static bool NetworkSessionValidated = false;
        /// <summary>
        /// Consecutive validation failures since the last success; reset to zero on success or once
        /// the tolerance is used up.
        /// </summary>
        internal static int NetworkSessionFails = 0;
        /// <summary>
        /// Set when UseFallbackLicense lets the program run on a valid Crypto safety license;
        /// AboutString reads it to add safety details.
        /// </summary>
        internal static bool bUsingSafety = false;
        /// <summary>
        /// Message describing the failure that caused the safety license to be used, shown by
        /// AboutString under the license details.
        /// </summary>
        internal static string sSafetyLicenseReason = "";

        /// <summary>
        /// Created lazily by CreateLicense with a per-program validation key; most methods here
        /// assume it is non-null.
        /// </summary>
        internal static LogicNP.CryptoLicensing.CryptoLicense cl;
        /// <summary>
        /// Created lazily by CreateLicense and replaced after online activation. Remove sets it to
        /// null so the next CreateLicense builds a fresh instance.
        /// </summary>
        internal static ProtectionPLUSLicense pp;
        /// <summary>
        /// Cached outcome of a full check. While true and no dialog is asked for, Check returns
        /// through the fast path instead of loading files again.
        /// </summary>
        static bool bLicensed = false;
        /// <summary>
        /// True once a floating session has validated or the user chose to run past the seat limit;
        /// it makes the fast path re-poll the session.
        /// </summary>
        static bool bFloating = false;
        /// <summary>
        /// When true, Check returns false at once, before any cached state or license file is read.
        /// </summary>
        static bool bCheckReturnFalse = false;

        /// <summary>
        /// Start of the 300-second window in which the fast path accepts a floating license without
        /// polling. It starts at type load and is reset when a seat-limit override is accepted.
        /// </summary>
        static DateTime dtRecheckFloating = DateTime.UtcNow;
        /// <summary>
        /// Reset at the start of each full check and set when Check ends in demo mode; callers can
        /// read it after Check returns false.
        /// </summary>
        public static bool IsDemo = false;

        /// <summary>
        /// Days after the pp signature date before Check refreshes the license from the license
        /// service; a signature 9 days old gives 9 &gt; 7 and triggers a refresh.
        /// </summary>
        static int iRefreshFrequency = 7;
        static int iRefreshRequired = 14;
        /// <summary>
        /// Expired licenses within this many days of their end date are cached as licensed; later
        /// ones still run but show the grace dialog on every check.
        /// </summary>
        static int iExpirationShortGracePeriod = 5;
        /// <summary>
        /// Days after the end date at which an expired license becomes demo. For example, 7 days
        /// past gives "8 Days Remaining" and a run without caching, while 15 or more gives "DEMO".
        /// </summary>
        static int iExpirationLongGracePeriod = 15;

        /// <summary>
        /// Convenience overload for callers that do not need the error marker; it forwards to the
        /// full Check and discards sError.
        /// </summary>
        public static bool Check(bool bDoDialog, string sProgramName, DateTime dtReleaseDate)
        {
            string sError;
            return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
        }

        /// <summary>
        /// Returns whether the program may run, and sets sError to "DEMO", "QUIT" or "30DAYEXPIRED"
        /// for the distinct failure outcomes, or leaves it empty. bDoDialog forces the license
        /// dialog, and several paths call Check again after activation or the dialog, so the method
        /// is re-entrant through static state.
        /// </summary>
        public static bool Check(bool bDoDialog, string sProgramName, DateTime dtReleaseDate, out string sError)
        {
            sError = "";

            if (bCheckReturnFalse) return false;

            // Fast path: a previously successful check is reused unless the caller asked for the
            // dialog.
            if (bLicensed)
            {
                if (bDoDialog == false)
                {
                    // A standalone license needs no further work once cached, so no file or
                    // network access happens here.
                    if (bFloating == false)
                    {
                        return true;
                    }
                    else if (session != null)
                    {
                        // The session certificate records its last server poll; a poll under 300
                        // seconds ago is taken as proof the seat is still held.
                        if (session.Certificate != null)
                        {
                            if (DateTime.UtcNow.Subtract(session.Certificate.LastPollDate).TotalSeconds < 300)
                            {
                                return true;
                            }
                        }

                        // Inside the 300-second window after a seat-limit override, the floating
                        // license is accepted without polling.
                        if (DateTime.UtcNow.Subtract(dtRecheckFloating).TotalSeconds < 300)
                        {
                            return true;
                        }
                        else
                        {
                            // Once both windows have passed, the session is polled and validated;
                            // success keeps the cached license without a full check.
                            XmlNetworkFloatingService ts = new XmlNetworkFloatingService();
                            ts.Url = WebServiceHelper.m_XmlNetworkFloatingServiceUrl;

                            if (session.PollSession(ts))
                            {
                                string sError3;
                                if (ValidateNetworkSession(sProgramName, out sError3))
                                {
                                    return true;
                                }
                            }

                            // A failed poll or validation releases the session, and control falls
                            // through to the full check below so the seat is negotiated from
                            // scratch.
                            CloseNetworkSession(sProgramName, false);
                        }
                    }
                }
            }

            // Creates cl and pp if needed; repeated calls keep the existing objects.
            CreateLicense(sProgramName);
            // Carries the result of whichever fallback or floating branch runs; it becomes the
            // return value when bTrySoftwareKeyAgain is true.
            bool bUseAsFallbackLicense = false;

            // Selects how the method ends: true means a pp license file was found and the result
            // is bUseAsFallbackLicense, false means the Crypto license status decides.
            bool bTrySoftwareKeyAgain = false;
            IsDemo = false;

            // Marks the analytics state as not demo until a demo or trial path sets it otherwise.
            DMAnalytics.SetLicenseState(false);

            bool bCryptoExpired = false;
            // A permanent Crypto license has feature 1 and reports ValidButDateExpired once its
            // support date passes. It still covers builds released before that date, so a support
            // date after dtReleaseDate licenses this build outright.
            if (cl.Load() && cl.IsFeaturePresentEx(1) && cl.Status == LogicNP.CryptoLicensing.LicenseStatus.ValidButDateExpired)
            {
                // Records the Crypto license identity before deciding, so it is stored even when
                // the permanent license is too old for this build.
                SaveLicenseIdentityCrypto();

                if (cl.DateExpires > dtReleaseDate)
                {
                    bLicensed = true;
                    return true;
                }
                else
                {
                    // The permanent license does not cover this build. Checking continues, so a
                    // current pp license can still win, and later branches use this flag to show
                    // the expired-permanent message.
                    bCryptoExpired = true;
                }
            }

            // Load succeeding means a SoftwareKey license file exists for this program; the whole
            // pp path below decides the result through bUseAsFallbackLicense.
            if (pp.Load())
            {
                SaveLicenseIdentityPP();
                bTrySoftwareKeyAgain = true;
                // Age of the license data since its last signature from the server; together with
                // the end date it decides whether an online refresh is needed.
                TimeSpan tsTimeSinceUpdate = DateTime.UtcNow.Subtract(pp.SignatureDate);
                bool bDoFirstValidation = true;
                // Refresh when the data is older than iRefreshFrequency days or the license end
                // date has passed, since a renewal may have moved the date on the server.
                if (tsTimeSinceUpdate.TotalDays > iRefreshFrequency || DateTime.Today > pp.EffectiveEndDate)
                {
                    // Validation runs only if the refresh succeeds; a failed refresh goes to the
                    // fallback branch instead.
                    bDoFirstValidation = false;

                    string sError2 = "";
                    if (pp.RefreshLicense(WebServiceHelper.m_XmlLicenseFileServiceUrl, ref sError2))
                    {
                        bDoFirstValidation = true;

                        // A failed save is reported but does not stop the check, because the
                        // refreshed data is still in memory for this session.
                        if (pp.Save(sError2) == false)
                        {
                            DMUtil.EmailDiagnosticTaskDialog(sProgramName, "Error Saving License File", "Error saving license file.\n\nThe software will continue to work, but this error could cause problems in the future." + pp.GetError(), "Error Saving PP License File", "There was an error saving my PP license file." + pp.GetError());
                        }

                        // Still past the end date after a refresh, so the license is reloaded to
                        // see whether it remains loadable.
                        if (DateTime.Today > pp.EffectiveEndDate)
                        {
                            if (pp.Load() == false)
                            {
                                bDoFirstValidation = false;

                                // A load error is routed to the safety fallback like any other
                                // load failure.
                                if (pp.LastError != null)
                                {
                                    bTrySoftwareKeyAgain = true;
                                    bUseAsFallbackLicense = UseFallbackLicense(sProgramName, dtReleaseDate,
                                        "Error loading license." + pp.GetError(),
                                        "Loading Error" + pp.GetError(),
                                        "load_failed", pp.LastError);
                                }
                                else
                                {
                                    // No error and no license: the Crypto license decides, as in
                                    // the branch where no pp file exists.
                                    bTrySoftwareKeyAgain = false;

                                    // With no Crypto code at all the program runs as a demo; with
                                    // a code present the license dialog is shown so the user can
                                    // fix it.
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
                        // A failed refresh skips validation, and the outcome is whatever the
                        // Crypto safety license allows.
                        bUseAsFallbackLicense = UseFallbackLicense(sProgramName, dtReleaseDate,
                            "Error refreshing your license." + pp.GetError(),
                            "Refresh Error" + pp.GetError(),
                            "refresh_failed", pp.LastError);

                        // Suppresses the license dialog so the fallback result is returned
                        // directly.
                        bDoDialog = false;
                    }
                }

                if (bDoFirstValidation)
                {
                    // Validate(false) checks the loaded license; PrintValidation calls the same
                    // method with true.
                    if (pp.Validate(false))
                    {
                        // A floating license needs a server-held seat: the code reuses a saved
                        // session certificate if possible, otherwise opens a new session, then
                        // polls and validates it.
                        if (pp.IsFloating())
                        {
                            XmlNetworkFloatingService ts = new XmlNetworkFloatingService();
                            ts.Url = WebServiceHelper.m_XmlNetworkFloatingServiceUrl;

                            string sFloatingError = "";

                            // A certificate file from an earlier run lets the existing server
                            // session be resumed instead of taking a new seat.
                            if (System.IO.File.Exists(pp.sAppDataFloatingLicense))
                            {
                                NetworkSessionCertificate cert = new NetworkSessionCertificate(ProtectionPLUSLicense.key, pp.sAppDataFloatingLicense, true, true);
                                session = new NetworkSession(ProtectionPLUSLicense.key, true, true, new List<SystemIdentifierAlgorithm>(new SystemIdentifierAlgorithm[] { new NicIdentifierAlgorithm(), new ComputerNameIdentifierAlgorithm(), new HardDiskVolumeSerialIdentifierAlgorithm() }), pp.sAppDataFloatingLicense, true);
                                // This error-number pair is retried once after a five-second
                                // pause; any other poll failure drops the session so a new one is
                                // opened below.
                                if (session.PollSession(ts) == false)
                                {
                                    if (session.LastError.ErrorNumber == 9102 &&
                                        session.LastError.ExtendedErrorNumber == 5000)
                                    {
                                        System.Threading.Thread.Sleep(5000);

                                        if (session.PollSession(ts) == false)
                                        {
                                            // The error text is kept so the seat-limit branch can
                                            // tell a failed resume apart from a clean open.
                                            sFloatingError = pp.GetError(session.LastError);
                                            session = null;
                                        }
                                    }
                                    else
                                    {
                                        sFloatingError = pp.GetError(session.LastError);
                                        session = null;
                                    }
                                }
                            }
                            else
                            {
                                // Without a certificate file, any session still held in memory is
                                // closed before a new one is opened.
                                CloseNetworkSession(sProgramName, false);
                            }

                            bool bOpen = true;
                            // Opens a new session when nothing was resumed, naming the
                            // installation "user, machine" for the server's session list.
                            if (session == null)
                            {
                                session = new NetworkSession(ProtectionPLUSLicense.key, true, true, new List<SystemIdentifierAlgorithm>(new SystemIdentifierAlgorithm[] { new NicIdentifierAlgorithm(), new ComputerNameIdentifierAlgorithm(), new HardDiskVolumeSerialIdentifierAlgorithm() }), pp.sAppDataFloatingLicense, false);
                                if (session.OpenSession(pp.LicenseID, pp.ActivationPassword, System.Environment.UserName + ", " + System.Environment.MachineName, ts) == false)
                                {
                                    bOpen = false;

                                    // The same error pair is retried once after five seconds;
                                    // bOpen records the final outcome.
                                    if (session.LastError.ErrorNumber == 9102 &&
                                        session.LastError.ExtendedErrorNumber == 5000)
                                    {
                                        System.Threading.Thread.Sleep(5000);

                                        bOpen = session.OpenSession(pp.LicenseID, pp.ActivationPassword, System.Environment.UserName + ", " + System.Environment.MachineName, ts);
                                    }
                                }
                            }

                            bool bPoll = false;
                            bool bValidate = false;
                            string sError3 = "";

                            // Poll and validate only after a session was opened or resumed; the
                            // same error pair gets one delayed retry.
                            if (session != null && bOpen == true)
                            {
                                bPoll = session.PollSession(ts);

                                if (bPoll == true)
                                {
                                    bValidate = ValidateNetworkSession(sProgramName, out sError3);
                                }
                                else if (session.LastError.ErrorNumber == 9102 &&
                                    session.LastError.ExtendedErrorNumber == 5000)
                                {
                                    System.Threading.Thread.Sleep(5000);

                                    bPoll = session.PollSession(ts);

                                    if (bPoll == true)
                                    {
                                        bValidate = ValidateNetworkSession(sProgramName, out sError3);
                                    }
                                }
                            }

                            // All four steps succeeded. The certificate is saved so the next run
                            // can resume this seat, and the Crypto safety license is refreshed as
                            // a local backup.
                            if (session != null &&
                                bOpen == true &&
                                bPoll == true &&
                                bValidate == true)
                            {                                   

                                pp.SaveCertificate(session);                             
                                SetFallbackLicense(sProgramName);
                                    
                                bFloating = true;
                                bUseAsFallbackLicense = true;
                                // Makes the method end with bLicensed set to the true result.
                                bTrySoftwareKeyAgain = true;
                            }
                            else
                            {
                                if (session == null)
                                {
                                    bFloating = false;
                                    bUseAsFallbackLicense = UseFallbackLicense(sProgramName, dtReleaseDate,
                                        "Error getting floating license session.",
                                        "Floating License Session Error",
                                        "floating_session_failed", null);
                                    bDoDialog = false;
                                }
                                else
                                {
                                    // The server reports the floating license as expired. The
                                    // grace-period rules for an expired license apply unless the
                                    // permanent Crypto license was already found too old for this
                                    // build.
                                    if (session.LastError.ErrorNumber == 9102 && session.LastError.ExtendedErrorNumber == 5019) //floating license expired
                                    {
                                        if (bCryptoExpired == false)
                                        {
                                            // Days since the pp end date decide the outcome: 15 or
                                            // more is demo, 5 to 14 runs for this call only, and
                                            // under 5 is cached.
                                            TimeSpan ts2 = DateTime.Today - pp.EffectiveEndDate;
                                            if (ts2.Days >= iExpirationLongGracePeriod)
                                            {
                                                sError = "DEMO";
                                                IsDemo = true;
                                                LogDemo();
                                                return false;
                                            }
                                            else
                                            {
                                                if (DMUtil.DoTaskDialog(sProgramName, "Temporary License State, " + (iExpirationLongGracePeriod - ts2.Days).ToString() + " Days Remaining",
                                                    "Our license server is reporting that your license expired on " +
                                                    pp.EffectiveEndDate.ToShortDateString() +
                                                    ".\n\nIt is possible you are seeing this message in error.\n\nContact us and we can help you resolve the problem.\n\nYou can continue to work while your license is in this temporary state.\n\nLicense ID: " + pp.LicenseID.ToString() + " (Error 1)\n\nPhone number: 555-0100 x2",
                                                    "Send email to ask for help",
                                                    "Ignore and continue working", 
                                                    2) == 1)
                                                {
                                                    DMUtil.EmailTaskDialog(
                                                        "License is expired.",
                                                        "",
                                                        "Expired " + sProgramName + " License",
                                                        "My " + sProgramName + " license is marked expired. Can you update the license if I have paid or provide me billing details so I can pay?\n\nLicense ID: " + pp.LicenseID.ToString() +
                                                        "\n\nExpiration Error Code 1\nExpiration Date: " + pp.EffectiveEndDate.ToString("d")
                                                        + pp.GetError());
                                                }

                                                // Inside the short grace period the result is cached
                                                // in bLicensed; otherwise it returns true without
                                                // caching, so the dialog appears on every check.
                                                if (ts2.Days < iExpirationShortGracePeriod)
                                                {
                                                    bLicensed = true;
                                                    return true;
                                                }
                                                else
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            return ExpiredPermanentLicenseMessage(bDoDialog, sProgramName, dtReleaseDate, "Check 1", out sError);
                                        }
                                    }
                                    else if(session.LastError.ErrorNumber == 9102 && session.LastError.ExtendedErrorNumber == 5028) //all floating licenses are in use
                                    {
                                        // The server reports every seat in use. A non-empty
                                        // sFloatingError means resuming the saved certificate had
                                        // already failed, so the user chooses; otherwise the count
                                        // looks wrong and diagnostics are sent before continuing.
                                        if (sFloatingError != "")
                                        {
                                            // Option 1 runs anyway and records the override in
                                            // analytics; option 2 quits with "QUIT".
                                            int iUserResponse = DMUtil.DoTaskDialog(sProgramName, "No Floating Licenses Remaining", "All your floating licenses are in use.", "Use the software anyway. A note will be made that you need more licenses.", "Do not use the software.", 2);
                                            if (iUserResponse == 1)
                                            {
                                                DMAnalytics.Track("License Limit Overridden");

                                                // Tries again for a seat, but the outcome of the
                                                // open and the validation does not change the
                                                // decision to run.
                                                if (session.OpenSession(pp.LicenseID, pp.ActivationPassword, System.Environment.UserName + ", " + System.Environment.MachineName, ts))
                                                {
                                                    string sError4;
                                                    ValidateNetworkSession(sProgramName, out sError4);
                                                }

                                                bFloating = true;
                                                bUseAsFallbackLicense = true;
                                                bDoDialog = false;
                                                // Starts the 300-second window during which the fast
                                                // path accepts this override without polling.
                                                dtRecheckFloating = DateTime.UtcNow;
                                            }

                                            if (iUserResponse == 2)
                                            {
                                                bUseAsFallbackLicense = false;
                                                bDoDialog = false;
                                                sError = "QUIT";
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            string sOpen;
                                            string sPoll;
                                            string sValidate;
                                            sOpen = "\n\nOpened: ";
                                            sPoll = "\nPolled: ";
                                            sValidate = "\nValidated: ";
                                            if (bOpen) sOpen += "Success"; else sOpen += "Failed";
                                            if (bPoll) sPoll += "Success"; else sPoll += "Failed";
                                            if (bValidate) sValidate += "Success"; else sValidate += "Failed";

                                            // The server's seat count is suspected to be wrong
                                            // here, so a diagnostic email is offered with the
                                            // open, poll and validate results, and the program
                                            // continues as floating.
                                            DMUtil.EmailDiagnosticTaskDialog(sProgramName, "No Floating Licenses Remaining",
                                                "The server is reporting that all your floating licenses are in use, though it appears it might be confused about that.",
                                                "No Floating Licenses Remaining",
                                                "The server reported that all floating licenses are in use." +
                                                "\n\nPollSession failed when reading in existing certificate file." +
                                                "\n\nIt is possible the PollSession error is causing the license count to be reported incorrectly." +
                                                pp.GetError(session.LastError) + sOpen + sPoll + sValidate);

                                            if (session.OpenSession(pp.LicenseID, pp.ActivationPassword, System.Environment.UserName + ", " + System.Environment.MachineName, ts))
                                            {
                                                string sError4;
                                                ValidateNetworkSession(sProgramName, out sError4);
                                            }

                                            bFloating = true;
                                            bUseAsFallbackLicense = true;
                                            bDoDialog = false;
                                            dtRecheckFloating = DateTime.UtcNow;
                                        }
                                    }
                                    else if (session.LastError.ErrorNumber == 9101 &&
                                        session.LastError.ToString().Contains("dorlera.softwarekey.com"))
                                    {
                                        // The error is captured before CloseNetworkSession,
                                        // because closing clears the session and its LastError.
                                        string sError4 = pp.GetError(session.LastError);
                                        com.softwarekey.Client.Licensing.LicenseError error2 = session.LastError;
                                        CloseNetworkSession(sProgramName, false);
                                        bFloating = false;
                                        bUseAsFallbackLicense = UseFallbackLicense(sProgramName, dtReleaseDate,
                                            "Error connecting to floating license server.",
                                            "Remote Connection Error" + sError4,                                                
                                            "floating_server_unreachable", error2);
                                        session = null;
                                        bDoDialog = false;
                                    }
                                    else
                                    {                                            
                                        // Any other floating failure: the session error and step
                                        // results are gathered into the text of the fallback
                                        // email.
                                        string sOpen;
                                        string sPoll;
                                        string sValidate;
                                        sOpen = "\n\nOpened: ";
                                        sPoll = "\nPolled: ";
                                        sValidate = "\nValidated: ";
                                        if (bOpen) sOpen += "Success"; else sOpen += "Failed";
                                        if (bPoll) sPoll += "Success"; else sPoll += "Failed";
                                        if (bValidate) sValidate += "Success"; else sValidate += "Failed";

                                        sError = "";
                                        string sPyrotechData = "";
                                        com.softwarekey.Client.Licensing.LicenseError error = null;
                                        if (session != null && session.LastError != null)
                                        {
                                            error = session.LastError;
                                            sError = pp.GetError(session.LastError);

                                            // For this extended error the encryption key ID is
                                            // added to help diagnose the failure.
                                            if (session.LastError.ExtendedErrorNumber == 5000 &&
                                                pp != null)
                                            {
                                                sPyrotechData += "\n\nEncryption Key ID: " + pp.EncryptionKeyID;
                                            }
                                        }


                                        CloseNetworkSession(sProgramName, false);
                                        bFloating = false;

                                        // The validation message from ValidateNetworkSession is
                                        // put before the session error when validation failed.
                                        if (bValidate == false)
                                        {
                                            if (sError != "")
                                            {
                                                sError = "\n\nValidation Error:\n" + sError3 + sError;
                                            }
                                            else
                                            {
                                                sError = "\n\nValidation Error:\n" + sError3;
                                            }
                                        }

                                        bUseAsFallbackLicense = UseFallbackLicense(
                                            sProgramName, dtReleaseDate, 
                                            "Error opening floating license session.", 
                                            "Opening Floating License Session Error" + sError + sPyrotechData + sOpen + sPoll + sValidate,
                                            "floating_open_failed", error);

                                        bDoDialog = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A valid standalone pp license refreshes the Crypto safety license
                            // and ends the method with a true result.
                            SetFallbackLicense(sProgramName);
                            bFloating = false;

                            bUseAsFallbackLicense = true;
                            bTrySoftwareKeyAgain = true;
                        }
                    }
                    else
                    {
                        // Validation failed: a too-old permanent Crypto license takes priority,
                        // and otherwise the pp error number selects the handling.
                        if (bCryptoExpired == true)
                        {
                            return ExpiredPermanentLicenseMessage(bDoDialog,sProgramName, dtReleaseDate, "Check 2", out sError);
                        }
                        else if (pp.LastError.ErrorNumber == 9203) //license expired, show demo message
                        {
                            // Same grace-period rules as the floating-expired case, using the pp
                            // end date.
                            TimeSpan ts2 = DateTime.Today - pp.EffectiveEndDate;
                            if (ts2.Days >= iExpirationLongGracePeriod)
                            {
                                sError = "DEMO";
                                IsDemo = true;
                                LogDemo();
                                return false;
                            }
                            else
                            {
                                if (DMUtil.DoTaskDialog(sProgramName, "Temporary License State, " + (iExpirationLongGracePeriod - ts2.Days).ToString() + " Days Remaining",
                                    "Our license server is reporting that your license expired on " +
                                    pp.EffectiveEndDate.ToShortDateString() +
                                    ".\n\nIt is possible you are seeing this message in error.\n\nContact us and we can help you resolve the problem.\n\nYou can continue to work while your license is in this temporary state.\n\nLicense ID: " + pp.LicenseID.ToString() + " (Error 2)\n\nPhone number: 555-0100 x2",
                                    "Send email to ask for help",
                                    "Ignore and continue working", 
                                    2) == 1)
                                {
                                    DMUtil.EmailTaskDialog(
                                        "License is expired.",
                                        "",
                                        "Expired " + sProgramName + " License",
                                        "My " + sProgramName + " license is marked expired. Can you update the license if I have paid or provide me billing details so I can pay?\n\nLicense ID: " + pp.LicenseID.ToString() +
                                        "\n\nExpiration Error Code 2\nExpiration Date: " + pp.EffectiveEndDate.ToString("d")
                                        + pp.GetError());
                                }

                                if (ts2.Days < iExpirationShortGracePeriod)
                                {
                                    bLicensed = true;
                                    return true;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                        else if (pp.LastError.ErrorNumber == 9400) //license does not match machine
                        {
                            // Option 1 activates and calls Check again. Option 2 opens the request
                            // page, then offers activation or a switch to option 3. Option 3
                            // offers an email, and the method then returns false because no
                            // fallback was set. Any other answer uses the safety fallback.
                            int iUserResponse = DMUtil.DoTaskDialog(sProgramName, "License Error", "Your system configuration has changed. You need to license this computer again.", "Enter license ID", "Fast license request", "Slow license request", "Ignore and continue working", 3);
                            if (iUserResponse == 1)
                            {
                                Activate(sProgramName);
                                return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
                            }
                            else if (iUserResponse == 2)
                            {
                                BrowseToLicenseCheckPage(sProgramName);

                                int iUserResponse2 = DMUtil.DoTaskDialog(sProgramName, "Fast License Request", "A web page has been opened in your browser.\n\nFollow the instructions on that page to request your license.\n\nYour license information will be emailed to you.", "Enter license ID", "License key request did not work", 1);
                                if (iUserResponse2 == 1)
                                {
                                    Activate(sProgramName);
                                    return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
                                }
                                else if (iUserResponse2 == 2)
                                {
                                    // Treats a failed fast request as the slow email request
                                    // handled just below.
                                    iUserResponse = 3;
                                }
                            }

                            if (iUserResponse == 3)
                            {
                                DMUtil.EmailTaskDialog(
                                    sProgramName,
                                    "System Configuration has Changed",
                                    "",
                                    "System Configuration has Changed",
                                    "My system configuration has changed. I need my license ID and password sent to me.\n\nLicense ID: " + pp.LicenseID.ToString() +
                                    pp.GetError());
                                bDoDialog = false;
                            }
                            else
                            {
                                bUseAsFallbackLicense = UseFallbackLicense(sProgramName, dtReleaseDate, "Error validating license." + pp.GetError(), "Validation Error" + pp.GetError(), "system_changed", pp.LastError);
                                bDoDialog = false;
                            }
                                                    
                        }
                        else if (pp.LastError.ErrorNumber == 9021 || pp.LastError.ErrorNumber == 9022)
                        {
                            // bWarnNow forces the safety dialog even when many days remain,
                            // because this error needs action on the license server.
                            bUseAsFallbackLicense = UseFallbackLicense(sProgramName, dtReleaseDate,
                                "Your license ID is for a different DorleRa product. It is not a DorleRa " + sProgramName + " license.\n\nThis needs to be corrected on our end. Press \"Ask for help\" and we will fix it." + pp.GetError(),
                                "My license ID is not working for DorleRa " + sProgramName + ". It appears to be set up for a different DorleRa product.\n\nValidation Error" + pp.GetError(),
                                "wrong_product", pp.LastError, true);
                            bDoDialog = false;                                
                        }
                        else
                        {                      
                            bUseAsFallbackLicense = UseFallbackLicense(sProgramName, dtReleaseDate, "Error validating license." + pp.GetError(), "Validation Error" + pp.GetError(), "validation_failed", pp.LastError);
                            bDoDialog = false;
                        }
                    }
                }
            }
            else if (pp.LastError != null)
            {
                bTrySoftwareKeyAgain = true;
                bUseAsFallbackLicense = UseFallbackLicense(sProgramName, dtReleaseDate,
                    "Error loading license." + pp.GetError(),
                    "Loading Error" + pp.GetError(),
                    "load_failed", pp.LastError);
            }
            else
            {
                // No pp file and no error: this is a Crypto-only install, so the Crypto status
                // decides at the end.
                bTrySoftwareKeyAgain = false;

                if (cl.Load() == false)
                {
                    // A missing Crypto code means nothing is installed and the program runs as a
                    // demo; a code that fails to load brings up the license dialog.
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

            // Shows the license dialog modally in BricsCAD. Cancel quits; otherwise the check is
            // repeated without the dialog so the newly installed license is evaluated.
            if (bDoDialog)
            {
                LicenseForm dlg = new LicenseForm(sProgramName, dtReleaseDate);
                DialogResult result = Bricscad.ApplicationServices.Application.ShowModalDialog(dlg);
                dlg.Dispose();
                if (result == DialogResult.Cancel)
                {
                    sError = "QUIT";
                    return false;
                }

                return Check(false, sProgramName, dtReleaseDate, out sError);
            }
            else
            {
                if (bTrySoftwareKeyAgain)
                {
                    // The pp path decided; its fallback result is cached so later calls take the
                    // fast path.
                    bLicensed = bUseAsFallbackLicense;
                    return bUseAsFallbackLicense;
                }
                else
                {
                    // Crypto-only outcome: the cl status left by the last Load selects the branch.
                    if (cl.Status == LogicNP.CryptoLicensing.LicenseStatus.Valid)
                    {
                        SaveLicenseIdentityCrypto();

                        // A license with a usage-day limit counts as a trial for analytics.
                        if (cl.HasMaxUsageDays)
                        {
                            DMAnalytics.SetLicenseState(true);
                        }

                        bLicensed = true;
                        return true;
                    }
                    else if (cl.Status == LogicNP.CryptoLicensing.LicenseStatus.Expired)
                    {
                        // Expired trials get the extend-trial dialog, except for one program name,
                        // which gets its own renewal dialog and returns "30DAYEXPIRED".
                        if (sProgramName != "Photometrics")
                        {
                            return TaskDialog_ExpiredDemo(sProgramName, dtReleaseDate);
                        }
                        else
                        {
                            int iUserResponse = DMUtil.DoTaskDialog(sProgramName, "Your 30 day license has expired.",
                                "You can renew your license on our website or by calling us.\n\nIf you are seeing this message in error, contact us and we will help you get the correct license installed.\n\nPhone number: 555-0100 x1",
                                "Enter new license ID",
                                "Visit the purchasing page on our website",
                                "Ask for help",
                                "Ignore and work in evaluation mode", 4);
                            if (iUserResponse == 1)
                            {
                                Activate(sProgramName);
                                return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
                            }
                            else if (iUserResponse == 2)
                            {
                                DMUtil.Browse("https://www.vendor.example/photometrics");
                            }
                            else if (iUserResponse == 3)
                            {
                                DMUtil.EmailTaskDialog(
                                     sProgramName,
                                     "License has expired.",
                                     "",
                                     "Expired 30-day " + sProgramName + " License",
                                     "My " + sProgramName + " license has expired. Can you please help me renew it?"
                                );
                            }

                            sError = "30DAYEXPIRED";
                            return false;
                        }
                    }
                    else if (cl.Status == LogicNP.CryptoLicensing.LicenseStatus.ValidButDateExpired)
                    {
                        // An expired-date license without the permanent feature gets the usual
                        // grace handling; one already found too old for this build gets the
                        // expired-permanent message.
                        if (bCryptoExpired == false)
                        {
                            // Uses the Crypto expiry date; for example, 3 days past gives a dialog
                            // with 12 days remaining and a cached true.
                            TimeSpan ts2 = DateTime.Today - cl.DateExpires;
                            if (ts2.Days >= iExpirationLongGracePeriod)
                            {
                                sError = "DEMO";
                                IsDemo = true;
                                LogDemo();
                                return false;
                            }
                            else
                            {
                                string sPPidExpdate = "";
                                // Adds the pp license ID and end date when they hold real values;
                                // a year of 2000 or earlier filters out default dates such as
                                // DateTime.MinValue.
                                if (pp.LicenseID != 0)
                                {
                                    sPPidExpdate = "\n\nPP License ID: " + pp.LicenseID.ToString();
                                }

                                if (pp.EffectiveEndDate.Year > 2000)
                                {
                                    sPPidExpdate += " (" + pp.EffectiveEndDate.ToString("d") + ")";
                                }

                                string sCLidExpdate = "";
                                if (cl.DateExpires.Year > 2000)
                                {
                                    sCLidExpdate = " (" + cl.DateExpires.ToString("d") + ")";
                                }
                                
                                if (DMUtil.DoTaskDialog(sProgramName, "Temporary License State, " + (iExpirationLongGracePeriod - ts2.Days).ToString() + " Days Remaining",
                                    "Our license server is reporting that your license expired on " +
                                    pp.EffectiveEndDate.ToShortDateString() +
                                    ".\n\nIt is possible you are seeing this message in error.\n\nContact us and we can help you resolve the problem.\n\nYou can continue to work while your license is in this temporary state." + sPPidExpdate
                                    + "\n\nCL License ID: " + cl.LicenseCode + sCLidExpdate 
                                    + "\n\nPhone number: 555-0100 x2",
                                    "Send email to ask for help",
                                    "Ignore and continue working", 2) == 1)
                                {
                                    DMUtil.EmailTaskDialog(
                                        "License is expired.",
                                        "",
                                        "Expired " + sProgramName + " License",
                                        "My " + sProgramName + " license is marked expired. Can you update the license if I have paid or provide me billing details so I can pay?" +
                                        "\n\nPP License ID: " + pp.LicenseID.ToString() +
                                        "\nPP Expiration Date: " + pp.EffectiveEndDate.ToString("d") +
                                        "\n\nCL License ID: " + cl.LicenseCode +
                                        "\nCL Expiration Date: " + cl.DateExpires.ToString("d"));
                                }

                                if (ts2.Days < iExpirationShortGracePeriod)
                                {
                                    bLicensed = true;
                                    return true;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            return ExpiredPermanentLicenseMessage(bDoDialog,sProgramName, dtReleaseDate, "Check 3", out sError);
                        }
                    }
                    else if (cl.Status != LogicNP.CryptoLicensing.LicenseStatus.Valid)
                    {
                        // Any other invalid status lets the user enter a new ID and check again,
                        // or continue, in which case it returns false.
                        string sErrorMessage1 = "Your license ID needs to be updated";
                        string sErrorMessage2 = "License Error: " + cl.Status.ToString();
                        if (cl.Status == LogicNP.CryptoLicensing.LicenseStatus.InvalidSignature)
                        {
                            sErrorMessage1 = "Your license ID is not valid.";
                            sErrorMessage2 = "";
                        }
                        if (DMUtil.DoTaskDialog(sProgramName, sErrorMessage1, sErrorMessage2, "Enter new license ID", "Ignore and continue working", 2) == 1)
                        {
                            Activate(sProgramName);
                            return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
                        }
                        else
                        {
                            bLicensed = false;
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }       
            }
        }

        /// <summary>
        /// Stores the license type, ID, customer, company and seat type through DMUtil.RegPut. The
        /// empty prefix means the key names are used as written, and later values overwrite earlier
        /// ones.
        /// </summary>
        private static void SaveLicenseIdentity(string sKeyType, string sLicenseId, string sCustomerId, string sCompanyName, string sSeatType)
        {
            String sPrefix = "";

            DMUtil.RegPut(sPrefix + "LicenseKeyType", sKeyType);
            DMUtil.RegPut(sPrefix + "LicenseId", sLicenseId);
            DMUtil.RegPut(sPrefix + "CustomerId", sCustomerId);
            DMUtil.RegPut(sPrefix + "CompanyName", sCompanyName);
            DMUtil.RegPut(sPrefix + "SeatType", sSeatType);
        }

        private static void SaveLicenseIdentityCrypto()
        {
            // Crypto licenses carry only the code, so the customer, company and seat values are
            // stored empty.
            SaveLicenseIdentity("crypto", cl.LicenseCode, "", "", "");
        }

        private static void SaveLicenseIdentityPP()
        {
            String sCustomerId = "";
            String sCompanyName = "";
            // Customer fields are optional: a zero ID or null company is stored as an empty
            // string.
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

            string sSeatType = pp.IsFloating() ? "floating" : "standalone";
            SaveLicenseIdentity("softwarekey", pp.LicenseID.ToString(), sCustomerId, sCompanyName, sSeatType);
        }

        /// <summary>
        /// Switches analytics to demo state and tracks "Trial Activated" once. The flag is stored
        /// only after Track succeeds, so a failed send is retried on the next demo check.
        /// </summary>
        static void LogDemo()
        {
            DMAnalytics.SetLicenseState(true);

            if (DMUtil.RegGetBool("demo") == false)
            {
                if (DMAnalytics.Track("Trial Activated"))
                {
                    DMUtil.RegPut("demo", true);
                }
            }
        }

        /// <summary>
        /// Shown when a permanent license's support date is before this build's release date.
        /// Option 1 activates and re-runs Check, option 2 opens the buy page, option 3 prepares an
        /// email naming the call site from sBodyText; all but option 1 return false.
        /// </summary>
        static bool ExpiredPermanentLicenseMessage(bool bDoDialog, string sProgramName, DateTime dtReleaseDate, string sBodyText, out string sError)
        {
            sError = "";

            int iUserResponse = DMUtil.DoTaskDialog(sProgramName, "Expired Permanent License", "You are not licensed to use this version of DorleRa " + sProgramName + ".\n\nReinstall an older version of DorleRa " + sProgramName + ", or contact DorleRa Software to obtain a new license.\n\n1-555-0100 x2\nsupport@vendor.example", "Enter new license ID", "Visit the purchasing page on our website", "Ask for help", 3);
            if (iUserResponse == 1)
            {
                Activate(sProgramName);
                return Check(bDoDialog, sProgramName, dtReleaseDate, out sError);
            }
            else if (iUserResponse == 2)
            {
                BrowseToBuyNowPage(sProgramName);
            }
            else if (iUserResponse == 3)
            {
                DMUtil.EmailTaskDialog(
                    sProgramName,
                    "Expired Permanent License",
                    "Contact us and we can help you get this error resolved.",
                    sProgramName + ": Expired Permanent License",
                    "Expired permanent license.\nLicense ID: " + cl.LicenseCode + "\nLicense Expiration Date: " + cl.DateExpires.ToShortDateString() + "\nSoftware Release Date: " + dtReleaseDate.ToShortDateString() + "\n" + sBodyText);
            }

            return false;
        }

        /// <summary>
        /// Opens the purchase page for the given program name; names not listed do nothing.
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
        /// Opens the license-request page for the given program name; names not listed do nothing.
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

        public static void Remove()
        {
            // The Crypto license is reset and removed twice in a row.
            cl.ResetEvaluationInfo();
            cl.Remove();
            cl.ResetEvaluationInfo();
            cl.Remove();

            pp.Clear();
            // Setting pp to null makes the next CreateLicense build a new instance, so any call
            // using pp must go through CreateLicense first.
            pp = null;
            bLicensed = false;
        }

        /// <summary>
        /// Releases the floating seat on the server. If no session is in memory, one is rebuilt
        /// from the saved certificate file so a seat left over from an earlier run can still be
        /// closed.
        /// </summary>
        public static void CloseNetworkSession(string sProgramName, bool bDisplayError)
        {
            if (session == null)
            {
                // Load runs CreateLicense, which guarantees pp exists before its certificate path
                // is read.
                Load(sProgramName);

                if (System.IO.File.Exists(pp.sAppDataFloatingLicense))
                {
                    NetworkSessionCertificate cert = new NetworkSessionCertificate(ProtectionPLUSLicense.key, pp.sAppDataFloatingLicense, true, true);
                    session = new NetworkSession(ProtectionPLUSLicense.key, true, true, new List<SystemIdentifierAlgorithm>(new SystemIdentifierAlgorithm[] { new NicIdentifierAlgorithm(), new ComputerNameIdentifierAlgorithm(), new HardDiskVolumeSerialIdentifierAlgorithm() }), pp.sAppDataFloatingLicense, true);
                }
            }

            if (session != null)
            {
                XmlNetworkFloatingService ts = new XmlNetworkFloatingService();
                ts.Url = WebServiceHelper.m_XmlNetworkFloatingServiceUrl;

                if (session.CloseSession(ts) == false)
                {
                    // A failed close is shown only when the caller asked and a floating license
                    // was in use; the session is cleared either way.
                    if (bDisplayError && bFloating)
                    {
                        System.Windows.Forms.MessageBox.Show ("Error closing session.\n\n" + session.LastError.ToString(), "DorleRa " + sProgramName);
                    }
                }

                // The session is cleared and dropped even when the server call failed, so the next
                // check opens a new one.
                session.ClearSession();
                session = null;
            }
        }

        /// <summary>
        /// Overload for callers that ignore the error text.
        /// </summary>
        static bool ValidateNetworkSession(string sProgramName)
        {
            string sError;
            return ValidateNetworkSession(sProgramName, out sError);
        }

        /// <summary>
        /// Validates the current session locally. After one success it tolerates up to four
        /// consecutive failures by returning true: with Fails at 0, failures move it to 1, 2, 3 and
        /// 4, and the fifth resets the state and returns false with error text.
        /// </summary>
        static bool ValidateNetworkSession(string sProgramName, out string sError)
        {
            sError = "";

            // Relies on session being non-null; every caller in this class first polls or opens
            // it.
            NetworkSessionValidation v = new NetworkSessionValidation(session, null, null);

            if (v.Validate())
            {
                NetworkSessionValidated = true;
                NetworkSessionFails = 0;
                return true;
            }
            else
            {
                if (NetworkSessionValidated)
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


                // Builds a diagnostic message from the validator's error. An error number of zero
                // leaves sError empty.
                if (v.LastError == null)
                {
                    sError = "Unknown error.";
                }
                else if (v.LastError.ErrorNumber != 0)
                {
                    sError = "Error Code " + v.LastError.ErrorNumber.ToString();
                    sError += "\n" + v.LastError.ToString();
                    sError += "\nSession ID: " + session.Certificate.SessionID;

                    // These two error numbers add the session's dates or the license end date to
                    // help explain the failure.
                    if (v.LastError.ErrorNumber == 9301)
                    {
                        sError += "\nCurrent System Date: " + DateTime.UtcNow.ToString();
                        sError += "\nAllocated Date: " + session.Certificate.AllocatedDate.ToString();
                        sError += "\nAllocated Until Date: " + session.Certificate.AllocatedUntilDate.ToString();
                        sError += "\nLast Poll Date: " + session.Certificate.LastPollDate.ToString();
                    }
                    else if (v.LastError.ErrorNumber == 9203)
                    {
                        sError += "\nYour license expired on " + pp.EffectiveEndDate.ToShortDateString() + ".";
                    }

                    sError += "\n\nExtended Error Code " + v.LastError.ExtendedErrorNumber.ToString();

                    // Walks up to two levels of inner exceptions and writes "NULL" where a level
                    // is missing.
                    if (v.LastError.ErrorException != null)
                    {
                        sError += "\n\nException: " + v.LastError.ErrorException.Message;

                        if (v.LastError.ErrorException.InnerException != null)
                        {
                            sError += "\n\nInner Exception: " + v.LastError.ErrorException.InnerException.Message;

                            if (v.LastError.ErrorException.InnerException.InnerException != null)
                            {
                                sError += "\n\nInner Inner Exception: " + v.LastError.ErrorException.InnerException.InnerException.Message;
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
        /// Dialog for an expired trial. Option 1 activates and re-runs Check without the dialog,
        /// option 2 prepares an extension email, and every path but option 1 returns false.
        /// </summary>
        public static bool TaskDialog_ExpiredDemo(string sProgramName, DateTime dtReleaseDate)
        {
            int iUserResponse = DMUtil.DoTaskDialog(sProgramName, "Your 30 day trial license has expired.", "If you would like to extend it, contact us directly.\n\nWe know 30 days is often not enough time and are happy to extend your trial.\n\nPhone number: 555-0100 x1", "Enter new license ID", "Send an email to support@vendor.example", "Ignore and continue working", 3);
            if (iUserResponse == 1)
            {
                Activate(sProgramName);
                return Check(false, sProgramName, dtReleaseDate);
            }
            else if (iUserResponse == 2)
            {
                DMUtil.EmailTaskDialog(
                    "Trial license has expired.",
                    "",
                    "Expired DorleRa " + sProgramName + " Trial",
                    "My trial of DorleRa " + sProgramName + " has expired. I need a little more time to evaluate the software. Can you send me an extension?\n\n<Please provide a little more information about your use here. Have you used it on any projects? Are you having any trouble with the add-in?>");
            }

            return false;
        }

        /// <summary>
        /// Installs the per-program Crypto safety license that UseFallbackLicense relies on, unless
        /// a permanent license (feature 1) is present, which is kept as is.
        /// </summary>
        public static void SetFallbackLicense(string sProgramName)
        {
            cl.Load();
            if (cl.IsFeaturePresentEx(1))
            {
                return;
            }

            // Clears stored license and evaluation data twice before writing the new code, so the
            // safety license starts with fresh day counts.
            cl.ResetEvaluationInfo();
            cl.Remove();
            cl.ResetEvaluationInfo();
            cl.Remove();

            // Each program name gets its own fallback code; for other names no code is assigned
            // before the save.
            if (sProgramName == "Electrical")
            {
                cl.LicenseCode = "<ELECTRICAL_FALLBACK_LICENSE_CODE>";
            }
            else if (sProgramName == "Electrical RT")
            {
                cl.LicenseCode = "<ELECTRICAL_RT_FALLBACK_LICENSE_CODE>";
            }
            else if (sProgramName == "HVAC")
            {
                cl.LicenseCode = "<HVAC_FALLBACK_LICENSE_CODE>";
            }
            else if (sProgramName == "Plumbing")
            {
                cl.LicenseCode = "<PLUMBING_FALLBACK_LICENSE_CODE>";
            }
            else if (sProgramName == "Photometrics")
            {
                cl.LicenseCode = "<PHOTOMETRICS_FALLBACK_LICENSE_CODE>";
            }

            // Resets evaluation counters again after setting the code, so unique usage days
            // restart from the full allowance.
            cl.ResetEvaluationInfo();
            cl.Save();

            VerifyFallbackReset();
        }

        /// <summary>
        /// Checks that a day-limited safety license really restarted. Below 9 remaining days it
        /// resets once more, and if the count is still below 9 it reports the failure to analytics.
        /// </summary>
        private static void VerifyFallbackReset()
        {
            cl.Load();

            if (!cl.HasMaxUniqueUsageDays)
            {
                return;
            }

            if (cl.RemainingUniqueUsageDays >= 9)
            {
                return;
            }

            cl.ResetEvaluationInfo();
            cl.Save();

            cl.Load();
            if (cl.RemainingUniqueUsageDays < 9)
            {
                ReportLicenseCheckFailed("safety_reset_failed", null, "", cl.RemainingUniqueUsageDays, "Safety license day count did not reset after a good license check.");
            }
        }

        /// <summary>
        /// Sends a failed-check event to analytics; a null error is reported as zero for both error
        /// numbers.
        /// </summary>
        private static void ReportLicenseCheckFailed(string sReason, com.softwarekey.Client.Licensing.LicenseError error, string sFallbackState, int iDaysRemaining, string sMessage)
        {
            DMAnalytics.TrackLicenseCheckFailed(
                sReason,
                error == null ? 0 : error.ErrorNumber,
                error == null ? 0 : error.ExtendedErrorNumber,
                sFallbackState,
                iDaysRemaining,
                sMessage);
        }

        /// <summary>
        /// Returns whether the program may still run after the pp check failed, based on the Crypto
        /// license. An expired permanent license covers builds released before its date. A valid
        /// safety license runs with a warning when days are low or bWarnNow is set, and anything
        /// else ends the run.
        /// </summary>
        public static bool UseFallbackLicense(string sProgramName, DateTime dtReleaseDate, string sDisplayError, string sEmailError, string sReason, com.softwarekey.Client.Licensing.LicenseError error, bool bWarnNow = false)
        {
            cl.Load();
            if (cl.Status == LogicNP.CryptoLicensing.LicenseStatus.ValidButDateExpired && cl.IsFeaturePresentEx(1))
            {
                ReportLicenseCheckFailed(sReason, error, "permanent", -1, sDisplayError);

                // Same release-date comparison as at the start of Check; an older support date
                // leads to the expired-permanent dialog, which can re-enter Check.
                if (cl.DateExpires > dtReleaseDate)
                {
                    bLicensed = true;
                    return true;
                }
                else
                {
                    string sError;
                    return ExpiredPermanentLicenseMessage(true, sProgramName, dtReleaseDate, "UseFallbackLicense", out sError);
                }
            }
            else if (cl.Status == LogicNP.CryptoLicensing.LicenseStatus.Valid)
            {
                bUsingSafety = true;
                sSafetyLicenseReason = sDisplayError;
                if (cl.HasMaxUniqueUsageDays)
                {
                    // Stays silent while 8 or more unique usage days remain. With 10 days and no
                    // bWarnNow it returns true without a dialog; with 5 days it warns and then
                    // returns true.
                    if (cl.RemainingUniqueUsageDays >= 8 && !bWarnNow)
                    {
                        ReportLicenseCheckFailed(sReason, error, "silent", cl.RemainingUniqueUsageDays, sDisplayError);
                        return true;
                    }

                    ReportLicenseCheckFailed(sReason, error, "warned", cl.RemainingUniqueUsageDays, sDisplayError);

                    if (DMUtil.DoTaskDialog(
                            sProgramName,
                            "License Error", 
                            sDisplayError + "\n\nSafety license in use.\n\nIt will work for " + cl.RemainingUniqueUsageDays.ToString() + " more " + DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") + ".\n\nPress the \"Ask for help\" button before the number of days reaches 0.",
                            "Ask for help", 
                            "Ignore and continue working", 2) == 1)
                    {
                        DMUtil.EmailTaskDialog(
                            "Safety license is in use.",
                            "",
                            sProgramName + " License Error",
                            "License Error",
                            "Safety license in use.\n\nLicense ID: " + pp.LicenseID.ToString() + "\n\n" + sEmailError);
                    }
                }
                else if (cl.HasDateExpires)
                {
                    // Days until a dated safety license expires, never below zero, sent with the
                    // warning event.
                    ReportLicenseCheckFailed(sReason, error, "warned", Math.Max(0, (cl.DateExpires.Date - DateTime.Today).Days), sDisplayError);

                    if (DMUtil.DoTaskDialog(
                            sProgramName, 
                            "License Error", 
                            sDisplayError + "\nSafety license in use.\n\nIt expires on " + cl.DateExpires.ToShortDateString(),
                            "Ask for help", 
                            "Ignore and continue working",2) == 1)
                    {
                        DMUtil.EmailTaskDialog(
                            "Safety license is in use.",
                            "",
                            sProgramName + " License Error",
                            "License Error",
                            "Safety license in use.\n\nLicense ID: " + pp.LicenseID.ToString() + "\n\n" + sEmailError);
                    }
                }
                else
                {
                    ReportLicenseCheckFailed(sReason, error, "not_configured", -1, sDisplayError);

                    if (DMUtil.DoTaskDialog(
                            sProgramName, 
                            "License Error", 
                            sDisplayError + "\nYour safety license is not properly configured.\n\nPress the \"Ask for help\" button for assistance with this error.",
                            "Ask for help", 
                            "Ignore and continue working", 
                            2) == 1)
                    {
                        DMUtil.EmailTaskDialog(
                            "Safety license is not configured properly.",
                            "",
                            sProgramName + " License Error",
                            "License Error",
                            "Safety license in use.\n\nLicense ID: " + pp.LicenseID.ToString() + "\n\n" + sEmailError);
                    }
                }

                // A valid safety license always lets the program run, whatever button the user
                // pressed.
                return true;
            }
            else
            {
                // No usable Crypto license remains, so the error is reported and the program is
                // not allowed to run.
                ReportLicenseCheckFailed(sReason, error, "expired", 0, sDisplayError);

                DMUtil.EmailDiagnosticTaskDialog(
                    sProgramName,
                    "Safety License Has Expired",
                    "Your safety license has expired.\n\nPress the \"Ask for help\" button for assistance with this error.\n\nWe are available M-F, 9am to 5pm Eastern time.\n\n1-555-0100 x2\nsupport@vendor.example",
                    "Safety License Has Expired",
                    "Expired safety license.\n\nLicense ID: " + pp.LicenseID.ToString() + "\n\n" + sEmailError);
                return false;
            }
        }

        /// <summary>
        /// Builds the two license objects on first use. Later calls keep the existing ones even if
        /// sProgramName differs, so the first program name used decides the validation key.
        /// </summary>
        static void CreateLicense(string sProgramName)
        {
            if (cl == null)
            {
                cl = new CryptoLicense();

                // Each program name selects its own validation key; other names leave the key
                // unset.
                if (sProgramName == "Electrical")
                {
                    cl.ValidationKey = "ACAACACQvubDoW+cyQMAAQAB";
                }
                else if (sProgramName == "Electrical RT")
                {
                    cl.ValidationKey = "ACAACACFyNs6aa2MKQMAAQAB";
                }
                else if (sProgramName == "HVAC")
                {
                    cl.ValidationKey = "ACAACADPXWRkm+WVkQMAAQAB";
                }
                else if (sProgramName == "Plumbing")
                {
                    cl.ValidationKey = "ACAACACHmmZh9otoyQMAAQAB";
                }
                else if (sProgramName == "Photometrics")
                {
                    cl.ValidationKey = "ACAACAC4CMUlM4Hf3wMAAQAB";
                }

                cl.StorageMode = LicenseStorageMode.AllowReadOnlyAndBackup;
            }

            if (pp == null)
            {
                // On a virtual machine the license is tied to the computer and user names instead
                // of the library's default system identifiers.
                if (ProtectionPLUSLicense.IsVM())
                {
                    pp = new ProtectionPLUSLicense(sProgramName, new List<SystemIdentifierAlgorithm>(new SystemIdentifierAlgorithm[] { new ComputerNameIdentifierAlgorithm(), new UserNameIdentifierAlgorithm() }));
                }
                else
                {
                    pp = new ProtectionPLUSLicense(sProgramName);
                }
            }
        }

        /// <summary>
        /// Makes sure both objects exist and reads both stored licenses, so their properties
        /// reflect the files on disk.
        /// </summary>
        public static void Load(string sProgramName)
        {
            CreateLicense(sProgramName);

            cl.Load();
            pp.Load();
        }

        /// <summary>
        /// Loads the current licenses before showing the activation dialog modally in BricsCAD; the
        /// dialog is disposed once closed.
        /// </summary>
        public static void Activate(string sProgramName)
        {
            CreateLicense(sProgramName);

            cl.Load();
            pp.Load();

            LicenseActivateForm dlg = new LicenseActivateForm(sProgramName);
            Bricscad.ApplicationServices.Application.ShowModalDialog(dlg);
            dlg.Dispose();
        }

        /// <summary>
        /// Handles the activation button. An ID starting with a digit is activated online with
        /// SoftwareKey, optionally carrying a Crypto code after a colon; any other ID is saved as a
        /// Crypto license code. Success closes the dialog and clears bLicensed.
        /// </summary>
        public static void btnActivate_Click(Form dialog, TextBox textLicenseCode, TextBox textPassword, string sProgramName, TextBox textEmail)
        {
            // A non-empty email is stored and sent to analytics before validation, so it is kept
            // even if activation fails.
            if (textEmail.Text != "")
            {
                DMUtil.RegPut("email", textEmail.Text);
                DMAnalytics.ReIdentify();
            }

            if (textLicenseCode.Text == "")
            {
                System.Windows.Forms.MessageBox.Show(dialog, "Copy your license ID from the email we sent to this dialog box.", "DorleRa " + sProgramName);
                textLicenseCode.Focus();
                textLicenseCode.SelectAll();
                return;
            }

            string sNewLicenseCode = textLicenseCode.Text;
            // Spaces and tabs are removed so a pasted ID with stray whitespace still parses.
            sNewLicenseCode = sNewLicenseCode.Replace(" ", "");
            sNewLicenseCode = sNewLicenseCode.Replace("\t", "");

            //it's a SoftwareKey license
            if (sNewLicenseCode.Length > 0 && char.IsDigit(sNewLicenseCode[0]))
            {
                // SoftwareKey IDs need a password. Option 1 opens the request page for the listed
                // program names; both options leave focus in the password box and wait.
                if (textPassword.Text == "")
                {
                    if (DMUtil.DoTaskDialog(sProgramName, "Activation Password Needed", "This license ID requires an activation password.", "Request activation password","Enter activation password", 2) == 1)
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

                // Installation name recorded on the server, for example "email, user, machine", or
                // "user, machine" without an email.
                string sInstallationName = "";
                if (textEmail.Text != "")
                {
                    sInstallationName += textEmail.Text + ", ";
                }
                sInstallationName += System.Environment.UserName + ", " + System.Environment.MachineName;
                pp.InstallationName = sInstallationName;

                //Fix for chicago license.
                string[] chicago = sNewLicenseCode.Split(':');
                    
                string sPassword = textPassword.Text;
                sPassword = sPassword.Replace(" ", "");
                sPassword = sPassword.Replace("\t", "");

                bool bActivated = pp.ActivateOnline(DMUtil.atoi(chicago[0]), sPassword);
                bool bLoaded = false;
                string sLoadingMessage = "";

                // After activation a fresh pp instance is built with the same identifier choice as
                // CreateLicense, so the newly written license file is read.
                if (bActivated)
                {
                    if (ProtectionPLUSLicense.IsVM())
                    {
                        pp = new ProtectionPLUSLicense(sProgramName, new List<SystemIdentifierAlgorithm>(new SystemIdentifierAlgorithm[] { new ComputerNameIdentifierAlgorithm(), new UserNameIdentifierAlgorithm() }));
                    }
                    else
                    {
                        pp = new ProtectionPLUSLicense(sProgramName);
                    }

                    bLoaded = pp.Load(out sLoadingMessage);
                }

                if (bActivated && bLoaded)
                {
                    SaveLicenseIdentityPP();

                    DMAnalytics.SetLicenseState(false);
                    DMAnalytics.ReIdentify();
                    DMAnalytics.Track("Paid License Activated");

                    // Assumes a loaded license has a Customer; company and seat count are shown in
                    // the confirmation.
                    string sExtraMessage = "\n\n" + pp.Customer.CompanyName;
                    sExtraMessage += "\n" + pp.QuantityOrdered.ToString() + DMUtil.MakePlural(pp.QuantityOrdered, " License", " Licenses");

                    // Without a Crypto part, a safety license is installed and the pp end date is
                    // shown as an expiry. With one, it is saved as a permanent license, and the
                    // safety license is used only if that save fails.
                    if (chicago.Length < 2)
                    {
                        SetFallbackLicense(sProgramName);

                        if (pp.EffectiveEndDate != DateTime.MinValue)
                        {
                            sExtraMessage += "\nExpires on " + pp.EffectiveEndDate.ToShortDateString();
                        }
                    }
                    else
                    {
                        cl.LicenseCode = chicago[1];
                        if (cl.Save())
                        {
                            if (pp.EffectiveEndDate != DateTime.MinValue)
                            {
                                sExtraMessage += "\nPermanent license\nSupport and upgrades expire on " + pp.EffectiveEndDate.ToShortDateString();
                            }
                        }
                        else
                        {
                            SetFallbackLicense(sProgramName);

                            if (pp.EffectiveEndDate != DateTime.MinValue)
                            {
                                sExtraMessage += "\nExpires on " + pp.EffectiveEndDate.ToShortDateString();
                            }
                        }
                    }

                    System.Windows.Forms.MessageBox.Show(dialog, "License installed." + sExtraMessage, "DorleRa " + sProgramName);
                    dialog.Close();

                    //this forces a license check on the next call to Check.
                    //If we are activating online, we want it to check again and then the user is informed of the license expiration.
                    bLicensed = false;
                    return;
                }
                else
                {
                    string sActivated;
                    string sLoaded;
                    sActivated = "\n\nActivated: ";
                    sLoaded = "\nLoaded: ";

                    if (bActivated) sActivated += "Success"; else sActivated += "Failed";
                    if (bLoaded) sLoaded += "Success"; else
                    {
                        sLoaded += "Failed";
                        if (sLoadingMessage != "")
                        {
                            sLoaded += "\n" + sLoadingMessage;
                        }
                    }

                    // When activation fails but a Crypto part was given, that part replaces the ID
                    // and falls through to the Crypto install below.
                    if (chicago.Length > 1)
                    {
                        sNewLicenseCode = chicago[1];
                    }
                    else if (pp.LastError == null)
                    {
                        DMUtil.EmailTaskDialog(sProgramName, "Activation Failed", "Error activating license.",
                            "License Activation Failed",
                            "My license activation failed.\n\nLicense ID: " + sNewLicenseCode +
                            "\nPassword: " + sPassword +
                            "\n\npp.LastError is null." +
                            sActivated + sLoaded, "Try activating again");
                        return;
                    }
                    else if (pp.LastError.ExtendedErrorNumber == 5013)
                    {
                        if (DMUtil.DoTaskDialog(sProgramName, "You have reached the maximum number of activations for your license.", "Contact us and we will increase your activation limit.\n\nPhone number: 555-0100 x2", "Send an email to support@vendor.example", "Cancel", 2) == 1)
                        {
                            DMUtil.EmailTaskDialog(
                                "Error activating license.",
                                "",
                                "Activation Limit Reached",
                                "I have reached the maximum number of activations on my license. Can you please increase my activation limit for me?\n\nLicense ID: " + sNewLicenseCode);
                        }

                        bLicensed = false; //force license check next time run, this will display errors about software expired
                        return;
                    }                 
                    else if (pp.LastError.ExtendedErrorNumber == 5019)
                    {
                        if (DMUtil.DoTaskDialog(sProgramName, "Your license has expired.", "Contact us to renew your subscription.\n\nPhone number: 555-0100 x2", "Send an email to support@vendor.example", "Cancel", 2) == 1)
                        {
                            DMUtil.EmailTaskDialog(
                                "License has expired.",
                                "",
                                "License Expired",
                                "My license has expired. Can you please help me renew it?\n\nLicense ID: " +
                                pp.LicenseID.ToString() +
                                "\n\nExpiration Error Code 3\nExpiration Date: " + pp.EffectiveEndDate.ToString("d") + pp.GetError());
                        }

                        bLicensed = false; //force license check next time run, this will display errors about software expired
                        return;
                    }
                    else
                    {
                        DMUtil.EmailTaskDialog(sProgramName, "Activation Failed", "Error activating license." + pp.GetError(),
                            "License Activation Failed",
                            "My license activation failed.\n\nLicense ID: " + sNewLicenseCode +
                            "\nPassword: " + sPassword +
                            pp.GetError() +
                            sActivated + sLoaded, "Try activating again");

                        // For this extended error, focus returns to the license ID box so the user
                        // can correct it.
                        if (pp.LastError.ExtendedErrorNumber == 5008)
                        {
                            textLicenseCode.Focus();
                            textLicenseCode.SelectAll();
                        }

                        return;
                    }
                }
            }

            //Crypto Licensing
            string sOldLicenseCode = cl.LicenseCode;

            // The previous code is kept in sOldLicenseCode so it can be restored if the new one is
            // rejected.
            cl.LicenseCode = sNewLicenseCode;
            if (cl.Save() == false)
            {
                DMUtil.EmailTaskDialog(
                    sProgramName, 
                    "Error Saving License", 
                    "Error saving license.\n\nError Code: " + cl.Status.ToString(),
                    "Error Saving CL License",
                    "There was an error saving my CL license file.\n\nCL Error Code: " + cl.Status.ToString() + "\n\nLicense ID: " + sNewLicenseCode);
            }

            if (cl.Status == LogicNP.CryptoLicensing.LicenseStatus.Valid)
            {
                SaveLicenseIdentityCrypto();

                // An optional contact ID stored in the license's user data is saved when present.
                string sCLContactId = cl.GetUserDataFieldValue("HSContactID", "#");
                if (sCLContactId != null && sCLContactId != "")
                {
                    DMUtil.RegPut("HSContactID", sCLContactId);
                }

                bool bDemo = cl.HasMaxUsageDays;
                DMAnalytics.SetLicenseState(bDemo);
                DMAnalytics.ReIdentify();
                DMAnalytics.Track(bDemo ? "Trial License Activated" : "Paid License Activated");

                // Clears the SoftwareKey license, which Check otherwise consults before the Crypto
                // status, so the new Crypto license decides.
                pp.Clear();

                string sExtraMessage = "";
                // Confirmation text depends on the license kind: a fixed date, unique usage days,
                // or usage days. Usage days are turned into a date; 10 remaining days shows today
                // plus 10.
                if (cl.HasDateExpires)
                {
                    sExtraMessage = "\n\nLicense expires on " + cl.DateExpires.ToShortDateString() + ".";
                }
                else if (cl.HasMaxUniqueUsageDays)
                {
                    if (cl.RemainingUniqueUsageDays == 0)
                    {
                        sExtraMessage = "\n\nLicense has expired.";
                    }
                    else
                    {
                        sExtraMessage = "\n\nLicense expires after " + cl.RemainingUniqueUsageDays.ToString() + " more " + DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") + " of use.";
                    }
                }
                else if (cl.HasMaxUsageDays)
                {
                    if (cl.RemainingUsageDays == 0)
                    {
                        sExtraMessage = "\n\nLicense has expired.";
                    }
                    else
                    {
                        sExtraMessage = "\n\nLicense expires on " + DateTime.UtcNow.AddDays(cl.RemainingUsageDays).ToShortDateString() + ".";
                    }
                }

                System.Windows.Forms.MessageBox.Show(dialog, "License installed." + sExtraMessage, "DorleRa " + sProgramName);
                dialog.Close();

                bLicensed = false; //this forces a license check on the next call to Check.
                //If we are activating online, we want it to check again and then the user is informed of the license expiration.
            }
            else if (cl.Status == LogicNP.CryptoLicensing.LicenseStatus.ValidButDateExpired && cl.IsFeaturePresentEx(1))
            {
                pp.Clear();

                SaveLicenseIdentityCrypto();
                DMAnalytics.SetLicenseState(false);
                DMAnalytics.ReIdentify();
                DMAnalytics.Track("Paid License Activated");
                System.Windows.Forms.MessageBox.Show(dialog, "Permanent license installed.\n\nSupport and upgrades expired on " + cl.DateExpires.ToShortDateString() + ".", "DorleRa " + sProgramName);
                dialog.Close();

                bLicensed = false; //this forces a license check on the next call to Check.
                //If we are activating online, we want it to check again and then the user is informed of the license expiration.
            }
            else
            {
                // A rejected code gets an email dialog matched to its status, and the previous
                // code is restored and saved.
                if (cl.Status == LogicNP.CryptoLicensing.LicenseStatus.InvalidSignature)
                {
                    DMUtil.EmailTaskDialog(sProgramName, "Invalid License ID", "The license ID that was entered is not valid.", "My license ID is invalid.\n\nLicense ID: " + sNewLicenseCode);
                    textLicenseCode.Focus();
                    textLicenseCode.SelectAll();
                }
                else
                {
                    DMUtil.EmailTaskDialog(sProgramName, "License Error", "There was an error with the license ID that was entered.\n\nError Code: " + cl.Status.ToString(), "My license ID is invalid.\n\nError Code: " + cl.Status.ToString() + "\n\nLicense ID: " + sNewLicenseCode);
                }

                cl.LicenseCode = sOldLicenseCode;
                cl.Save();
            }

            // Reloads whatever code is now stored so cl reflects the saved state; a load failure
            // is only reported.
            if (cl.Load() == false)
            {
                DMUtil.EmailTaskDialog(
                    sProgramName, 
                    "License Loading Error", 
                    "There was an error loading the license.\n\nError Code: " + cl.Status.ToString(),
                    "There was an error loading my license.\n\nError Code: " + cl.Status.ToString() + "\n\nLicense ID: " + sNewLicenseCode);
            }
        }

        /// <summary>
        /// Clears the SoftwareKey license, rebuilds the pp object and deactivates the Crypto
        /// license. It assumes CreateLicense has already run.
        /// </summary>
        public static void CreateExpiredLicense(string sProgramName)
        {
            pp.Clear();

            if (ProtectionPLUSLicense.IsVM())
            {
                pp = new ProtectionPLUSLicense(sProgramName, new List<SystemIdentifierAlgorithm>(new SystemIdentifierAlgorithm[] { new ComputerNameIdentifierAlgorithm(), new UserNameIdentifierAlgorithm() }));
            }
            else
            {
                pp = new ProtectionPLUSLicense(sProgramName);
            }

            cl.Deactivate();
            cl.Save();
        }

        /// <summary>
        /// Describes expiry for the license in use. A loadable pp license takes priority; one
        /// without an end date falls through to the "not installed" text.
        /// </summary>
        public static string GetExpirationText()
        {
            if (pp.Load())
            {
                if (pp.EffectiveEndDate != DateTime.MinValue)
                {
                    return "License expires on " + pp.EffectiveEndDate.ToShortDateString() + ".";
                }                
            }
            else
            {
                if (cl.HasDateExpires)
                {
                    return "License expires on " + cl.DateExpires.ToShortDateString() + ".";
                }
                else if (cl.HasMaxUniqueUsageDays)
                {
                    if (cl.RemainingUniqueUsageDays == 0)
                    {
                        return "License has expired.";
                    }
                    else
                    {
                        return "License expires after " + cl.RemainingUniqueUsageDays.ToString() + " more " + DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") + " of use.";
                    }
                }
                else if (cl.HasMaxUsageDays)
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

            return "License is not currently installed.";
        }

        /// <summary>
        /// Builds the "licensed to", seat count and expiry lines for an About box. It uses pp when
        /// that loads, otherwise the Crypto license's user data and limits.
        /// </summary>
        public static string AboutString(string sProgramName)
        {
            Load(sProgramName);

            string sCompany = "";
            string sLicenses = "";
            string sDate = "";

            if (pp.Load())
            {
                sCompany = "\nLicensed to " + pp.Customer.CompanyName + "\nLicense ID " + pp.LicenseID.ToString();

                if (pp.IsFloating())
                {
                    sLicenses = "\n" + pp.QuantityOrdered.ToString() + " Floating" + DMUtil.MakePlural(pp.QuantityOrdered, " License", " Licenses");
                }
                else
                {
                    sLicenses = "\n" + pp.QuantityOrdered.ToString() + DMUtil.MakePlural(pp.QuantityOrdered, " License", " Licenses");
                }

                if (pp.EffectiveEndDate != DateTime.MinValue)
                {
                    // Feature 1 marks a permanent license, whose end date is worded as the end of
                    // support and upgrades rather than of the license.
                    if (cl.IsFeaturePresentEx(1))
                    {
                        if (pp.EffectiveEndDate < DateTime.Now)
                        {
                            sDate = "\nPermanent license\nSupport and upgrades expired on " + pp.EffectiveEndDate.ToShortDateString();
                        }
                        else
                        {
                            sDate = "\nPermanent license\nSupport and upgrades expire on " + pp.EffectiveEndDate.ToShortDateString();
                        }
                    }
                    else
                    {
                        sDate = "\nLicense expires on " + pp.EffectiveEndDate.ToShortDateString();
                    }
                }


                // When the last check ran on the safety license, the reason and the safety
                // license's remaining time are added.
                if (bUsingSafety)
                {
                    sDate += "\n\n";
                    if (sSafetyLicenseReason != "")
                    {
                        sDate += sSafetyLicenseReason + "\n";
                    }
                    else
                    {
                        sDate += "License is properly configured.\n";
                    }

                    if (cl.HasDateExpires)
                    {
                        sDate += "Safety license expires on " + cl.DateExpires.ToShortDateString();
                    }
                    else if (cl.HasMaxUniqueUsageDays)
                    {
                        sDate += "Safety license expires in " + cl.RemainingUniqueUsageDays.ToString() + " more " + DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") + " of use";
                    }
                }
            }
            else
            {
                // Crypto user data fields give the company and seat count; missing, empty or "0"
                // values are left out.
                sCompany = cl.GetUserDataFieldValue("Company", "#");
                if (sCompany == null || sCompany == "")
                {
                    sCompany = "";
                }
                else
                {
                    sCompany = "\nLicensed to " + sCompany;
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

                sDate = "";
                if (cl.HasDateExpires)
                {
                    if (cl.IsFeaturePresentEx(1))
                    {
                        if (cl.DateExpires < DateTime.Now)
                        {
                            sDate = "\nPermanent license\nSupport and upgrades expired on " + cl.DateExpires.ToShortDateString();
                        }
                        else
                        {
                            sDate = "\nPermanent license\nSupport and upgrades expire on " + cl.DateExpires.ToShortDateString();
                        }
                    }
                    else
                    {
                        sDate = "\nLicense expires on " + cl.DateExpires.ToShortDateString();
                    }
                }
                else if (cl.HasMaxUniqueUsageDays)
                {
                    if (cl.RemainingUniqueUsageDays == 0)
                    {
                        sDate = "\nLicense has expired";
                    }
                    else
                    {
                        sDate = "\nLicense expires after " + cl.RemainingUniqueUsageDays.ToString() + " more " + DMUtil.MakePlural(cl.RemainingUniqueUsageDays, "day", "days") + " of use";
                    }
                }
                else if (cl.HasMaxUsageDays)
                {
                    if (cl.RemainingUsageDays == 0)
                    {
                        sDate = "\nLicense has expired";
                    }
                    else
                    {
                        sDate = "\nLicense expires on " + DateTime.UtcNow.AddDays(cl.RemainingUsageDays).ToShortDateString();
                    }
                }
            }

            return sCompany + sLicenses + sDate;
        }

        /// <summary>
        /// Returns the pp customer's company name, or an empty string when no pp license loads.
        /// </summary>
        public static string NameString(string sProgramName)
        {
            Load(sProgramName);

            if (pp.Load())
            {
                return pp.Customer.CompanyName;
            }

            return "";
        }

        /// <summary>
        /// True only for a permanent Crypto license (feature 1) whose date has passed, whatever the
        /// build's release date.
        /// </summary>
        public static bool Expired(string sProgramName)
        {
            CreateLicense(sProgramName);

            if (cl.Load() && cl.IsFeaturePresentEx(1) && cl.Status == LogicNP.CryptoLicensing.LicenseStatus.ValidButDateExpired)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs pp validation with its flag set to true, or writes a note to the BricsCAD command
        /// line when no pp license loads.
        /// </summary>
        public static void PrintValidation(string sProgramName)
        {
            CreateLicense(sProgramName);

            if (pp != null && pp.Load())
            {
                pp.Validate(true);
            }
            else
            {
                Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nProtection Plus license not in use.");
            }
        }

        /// <summary>
        /// Writes a FileLoadException's message, file, HRESULT in hex, stack, inner exception and
        /// Fusion log to the active document's command line, then returns "DEMO", the same marker
        /// Check uses for demo mode.
        /// </summary>
        public static string PrintFileLoadException(System.IO.FileLoadException ex)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

            // Print the details of the FileLoadException
            ed.WriteMessage("\n=== FileLoadException Details ===");
            ed.WriteMessage("\nMessage: " + ex.Message);
            ed.WriteMessage("\nFile Name: " + ex.FileName);
            ed.WriteMessage("\nHResult: " + String.Format("{0:X}", ex.HResult));
            ed.WriteMessage("\nStack Trace: " + ex.StackTrace);

            if (ex.InnerException != null)
            {
                ed.WriteMessage("\nInner Exception: " + ex.InnerException.Message);
            }

            // Check if the Fusion log is available
            if (!string.IsNullOrEmpty(ex.FusionLog))
            {
                ed.WriteMessage("\nFusion Log:\n");
                ed.WriteMessage(ex.FusionLog);
            }
            else
            {
                ed.WriteMessage("\nFusion Log is empty.");
            }

            // Print environment information
            ed.WriteMessage("\n=== Environment Details ===");
            ed.WriteMessage("\nCurrent Directory: " + Environment.CurrentDirectory);
            ed.WriteMessage("\nUser: " + Environment.UserName);
            ed.WriteMessage("\nOS Version: " + String.Format("{0}", Environment.OSVersion));

            return "DEMO";
        }
    }
}
