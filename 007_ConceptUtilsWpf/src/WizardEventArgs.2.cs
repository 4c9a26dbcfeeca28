using System;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// <para>Argumentos de eventos del asistente.</para>
    /// </summary>
    public class WizardEventArgs: EventArgs {
        #region Constructores

        #region Públicos

        /// <summary>
        /// <para>Initializes a new instance of <see cref="WizardEventArgs" />.</para>
        /// </summary>
        /// <param name="finished"><see cref="Finished" /></param>
        public WizardEventArgs(bool finished) {
            // The flag is set by whoever raises the event and tells the wizard whether to show the
            // 'Finished' button.
            Finished = finished;
        }

        #endregion Públicos

        #endregion Constructores

        #region Propiedades

        #region Públicas

        /// <summary>
        /// <para>Indica si aparece o no el botón de 'Finalizado'.</para>
        /// </summary>
        public bool Finished {
            // The setter is public, so a handler can change the flag after the event args are
            // created.
            get;
            set;
        }

        #endregion Públicas

        #endregion Propiedades
    }
}
