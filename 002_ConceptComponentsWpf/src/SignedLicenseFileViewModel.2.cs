using System;
using System.ComponentModel;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>Provides a view model based on a <see cref="SignedLicenseFile"/>.</summary>
    public class SignedLicenseFileViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>Creates a new instance of licence view model.</summary>
        /// <param name="license">License corresponding to the view model.</param>
        public SignedLicenseFileViewModel(SignedLicenseFile license)
        {
            License = license;
            // This subscription keeps the view model reachable from the licence until Dispose
            // removes it.
            License.ThreadSharedPropertyChanged+=License_ThreadSharedPropertyChanged;
        }
        /// <summary>Information about the licensed customer, <see langword="null"/> when loading from configuration.</summary>
        public SignedLicenseFile License { get; private set; }
        /// <summary>Long name of the product.</summary>
        public string LicenseNameThreadShared 
        {
            get
            {
                return License.LicenseNameThreadShared;
            }
        }
        /// <summary>Indicates whether the license is valid for the assembly.</summary>
        public bool IsValidThreadShared
        {
            get { return License.IsValidThreadShared; }
        }
        /// <summary>Returns the reason of the license error.</summary>
        public string FailureDescriptionThreadShared 
        { 
            get { return License.FailureDescriptionThreadShared; }
        }

        private void License_ThreadSharedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The licence's property name is passed on unchanged. Bindings to this class refresh
            // because its forwarding properties have the same names as the licence's.
            DoPropertyChanged( e.PropertyName);
        }
        /// <summary>Cleanup everything</summary>
        public void Dispose()
        {
            // A second Dispose does nothing because License is already null. The forwarding
            // properties must not be read after Dispose.
            if (License!=null)
            {
            License.ThreadSharedPropertyChanged-=License_ThreadSharedPropertyChanged;
            License = null;
            }
        }
        /// <summary>Triggered when a property changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>Events to all listeners, on the good thread.</summary>
        /// <param name="propertyName">Name of the changed property.</param>
        protected void DoPropertyChanged(string propertyName)
        {
            // Check if the thread is OK
            if (global::System.Windows.Application.Current != null && global::System.Windows.Application.Current.Dispatcher != null)
            {
                // On the UI thread the event is raised at once; from any other thread it is
                // queued. When there is no application or dispatcher, no event is raised at all.
                if (global::System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                else
                {
                    // The null check is repeated inside the queued call because subscribers can
                    // change before it runs.
                    ConceptUtilsWpfUtils.BeginInvoke(()=> { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); } );
                }
            }
        }

    }
}
