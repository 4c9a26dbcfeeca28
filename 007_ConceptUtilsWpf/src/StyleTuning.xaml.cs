/*
 * Code-behind for a XAML-defined user control; its constructor only loads that markup.
 */
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public partial class StyleTuning : UserControl
    {
        #region Constructor (initialization)

        public StyleTuning()
        {
            InitializeComponent();
        }

        #endregion
    }
}
