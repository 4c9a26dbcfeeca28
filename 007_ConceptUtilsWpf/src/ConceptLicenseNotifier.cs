/*
 * Shows a license alert when the startup check has already run and found the license invalid, and
 * again on each later LicenseCheckFailed event. Every alert is a WaitWindow queued through
 * BeginInvoke, closes after ten seconds, and is skipped at design time.
 */
using System;
using System.Windows;

namespace Concept.Utils.Wpf
{
    internal static class ConceptLicenseNotifier
    {
        #region Methods

        internal static void CheckApplicationStartUp()
        {
            if (ConceptLicenseUtils.ApplicationStartUpCheckDone && !ConceptLicenseUtils.IsLicenseValid)
            {
                AlertUser(ConceptLicenseUtils.LicenseError);
            }
            // The handler is added on every call, so calling this method twice would show each
            // later failure twice.
            ConceptLicenseUtils.LicenseCheckFailed += ConceptSdkLicenseUtils_LicenseCheckFailed;
        }

        private static void ConceptSdkLicenseUtils_LicenseCheckFailed(Object sender, EventArgs e)
        {
            AlertUser(ConceptLicenseUtils.LicenseError);
        }

        private static void AlertUser(String message)
        {
            if (!ConceptUtilsWpfUtils.IsDesignTime)
            {
                ConceptUtilsWpfUtils.BeginInvoke(() => WaitWindow.Show(Intl.Text("Concept.Utils.Wpf.ConceptLicenseNotifier.Information", "Concept Hmi License"), message, TimeSpan.FromSeconds(10)));
            }
        }

        #endregion
    }
}
