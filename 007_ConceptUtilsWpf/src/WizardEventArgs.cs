/*
 * Event arguments carrying a single settable Finished flag, given at construction.
 */
using System;

namespace Concept.Utils.Wpf
{
    public class WizardEventArgs : EventArgs
    {
        public WizardEventArgs(Boolean finished)
        {
            this.Finished = finished;
        }

        public Boolean Finished { get; set; }
    }
}
