/*
 * Wraps one SignedLicenseFile for display, exposing its thread-shared name, validity and failure
 * text. It re-raises each of the license's ThreadSharedPropertyChanged notifications under the
 * same property name, so a binding to LicenseNameThreadShared refreshes when the license reports
 * that name. When the current thread has access to the application dispatcher, notifications are
 * raised at once; otherwise they are queued through ConceptUtilsWpfUtils.BeginInvoke. Dispose
 * unhooks the license and clears License, and a second call does nothing.
 */
using Concept.Utils.Wpf;
using System;
using System.ComponentModel;
using System.Windows;

namespace Concept.Components.Wpf
{
    public class SignedLicenseFileViewModel : INotifyPropertyChanged, IDisposable
    {
        public SignedLicenseFileViewModel(SignedLicenseFile license)
        {
            License = license;
            License.ThreadSharedPropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(License_ThreadSharedPropertyChanged);
        }

        public SignedLicenseFile License { get; private set; }

        public string LicenseNameThreadShared
        {
            // These getters dereference License, so they can be used only before Dispose.
            get { return License.LicenseNameThreadShared; }
        }

        public bool IsValidThreadShared
        {
            get { return License.IsValidThreadShared; }
        }

        public string FailureDescriptionThreadShared
        {
            get { return License.FailureDescriptionThreadShared; }
        }

        private void License_ThreadSharedPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            DoPropertyChanged(e.PropertyName);
        }

        public void Dispose()
        {
            if (License != null)
            {
                License.ThreadSharedPropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(License_ThreadSharedPropertyChanged);
                License = null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void DoPropertyChanged(string propertyName)
        {
            // Without a running Application or dispatcher the notification is dropped rather than
            // raised on the calling thread.
            if (Application.Current != null && Application.Current.Dispatcher != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                }
                else
                {
                    ConceptUtilsWpfUtils.BeginInvoke(new Action(() =>
                    {
                        if (PropertyChanged != null)
                        {
                            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                        }
                    }));
                }
            }
        }
    }
}
