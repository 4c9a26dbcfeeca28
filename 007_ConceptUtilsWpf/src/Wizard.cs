using System;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Runs a chain of <see cref="IWizardComponent"/> pages: each page names the next one through
    /// <see cref="IWizardComponentNext"/>, and pages with <see cref="IWizardComponentWithNotifications"/>
    /// are told when they are shown and validated. Ended tells whether the wizard finished or was
    /// cancelled.
    /// </summary>
    public class Wizard
    {
        public Wizard(IWizardComponent first)
        {
            First = first;
        }

        /// <summary>The page the wizard starts with.</summary>
        public IWizardComponent First { get; private set; }

        /// <summary>The page shown, null before Start and after the end.</summary>
        public IWizardComponent Current { get; private set; }

        /// <summary>Raised once the last page is validated (Finished) or on Cancel.</summary>
        public event EventHandler<WizardEventArgs> Ended;

        /// <summary>Shows the first page.</summary>
        public void Start()
        {
            Show(First);
        }

        /// <summary>
        /// Validates the current page and shows the one it names; a page that names none ends the
        /// wizard as finished.
        /// </summary>
        public void Next()
        {
            var notified = Current as IWizardComponentWithNotifications;
            if (notified != null)
            {
                notified.BeforeValidation();
                notified.AfterValidation();
            }
            var withNext = Current as IWizardComponentNext;
            IWizardComponent next = withNext != null ? withNext.Next : null;
            if (next != null)
            {
                Show(next);
            }
            else
            {
                End(true);
            }
        }

        /// <summary>Ends the wizard without finishing it.</summary>
        public void Cancel()
        {
            End(false);
        }

        private void Show(IWizardComponent component)
        {
            Current = component;
            var notified = component as IWizardComponentWithNotifications;
            if (notified != null)
            {
                notified.BeforeDisplay();
            }
        }

        private void End(bool finished)
        {
            Current = null;
            Ended?.Invoke(this, new WizardEventArgs(finished));
        }
    }
}
