/*
 * Wraps a given command so that it runs only while the license repository allows a feature. The
 * base receives no command; the constructor then installs its own WpfCommand as Command, and that
 * command forwards execution to the wrapped one.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Application function command that can only be executed when its feature is allowed
    /// </summary>
    public class ApplicationFunctionCommandLicensed : ApplicationFunctionCommand
    {
        public ApplicationFunctionCommandLicensed(IntlText text, ImageSource image, ICommand command, Enum feature, IntlText toolTip = null)
            : base(text, image, null, toolTip)
        {
            ICommand commandReference = command;
            Feature = feature;
            WpfCommand licensedCommand = new WpfCommand();
            licensedCommand.Executed += (sender, e) =>
            {
                // Forwards the execution parameter unchanged to the wrapped command.
                commandReference.Execute(e.Value);
            };
            licensedCommand.CanExecuteChecking += (sender, e) =>
            {
                // Feature is read on each check, so changing the property later changes the
                // result. Because of the short-circuit, the wrapped command is not asked at all
                // while the feature is denied.
                e.Cancel = !LicenseRepository.Instance.IsAllowed(Feature) || !commandReference.CanExecute(e);
            };
            Command = licensedCommand;
        }

        public Enum Feature { get; set; }
    }
}
