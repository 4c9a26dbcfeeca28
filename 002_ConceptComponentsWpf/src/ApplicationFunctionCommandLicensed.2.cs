/*
 * Wraps a command so it runs only for a licensed feature: the base gets no command, and Command
 * becomes a WpfCommand that forwards execution and cancels CanExecute when LicenseRepository
 * disallows Feature or the wrapped command refuses.
 */
using System;
using Concept.Utils.Wpf;
using Concept.Utils;
using System.Windows.Input;
using System.Windows.Media;

namespace Concept.Components.Wpf
{
    public class ApplicationFunctionCommandLicensed : ApplicationFunctionCommand
    {
        public ApplicationFunctionCommandLicensed(IntlText text, ImageSource image, ICommand command, Enum feature, IntlText toolTip = null)
            : base(text, image, null, toolTip)
        {
            ICommand commandReference = command;
            this.Feature = feature;
            WpfCommand cmd = new WpfCommand();
            cmd.Executed += (sender, e) => commandReference.Execute(e.Value);
            cmd.CanExecuteChecking += (sender, e) => e.Cancel = !LicenseRepository.Instance.IsAllowed(Feature) || !commandReference.CanExecute(e);
            Command = cmd;
        }

        public Enum Feature { get; set; }
    }
}
