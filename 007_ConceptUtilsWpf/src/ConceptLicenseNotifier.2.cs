/*
 * Shows the stored license error to the user, both for a failure found before startup and for any
 * later failure. It does this by checking the license state once and then subscribing to
 * ConceptLicenseUtils.LicenseCheckFailed. Each alert is a WaitWindow with a localized title that
 * closes after ten seconds.
 */
#region Using Directives

using System;
using System.Windows;

using Concept.Utils;

#endregion

namespace Concept.Utils.Wpf
{
    internal static class ConceptLicenseNotifier
    {
        internal static void CheckApplicationStartUp()
        {
            // A startup check that already finished and failed raised its event before this
            // handler existed, so it is reported here directly.
            if (ConceptLicenseUtils.ApplicationStartUpCheckDone &&
                !ConceptLicenseUtils.IsLicenseValid)
                AlertUser(ConceptLicenseUtils.LicenseError);

            ConceptLicenseUtils.LicenseCheckFailed += ConceptSdkLicenseUtils_LicenseCheckFailed;
        }

        private static void ConceptSdkLicenseUtils_LicenseCheckFailed(object sender, EventArgs e)
        {
            AlertUser(ConceptLicenseUtils.LicenseError);
        }

        private static void AlertUser(string message)
        {
            // Skipped in the designer; otherwise the window is shown through
            // ConceptUtilsWpfUtils.BeginInvoke instead of being opened inline.
            if (!ConceptUtilsWpfUtils.IsDesignTime)
                ConceptUtilsWpfUtils.BeginInvoke(new Action(() =>
                                                            WaitWindow.Show(
                                                                Intl.Text(
                                                                    "Concept.Utils.Wpf.ConceptLicenseNotifier.Information", 
                                                                    "Concept Hmi License"), 
                                                                message, TimeSpan.FromSeconds(10))));
        }
    }
}
