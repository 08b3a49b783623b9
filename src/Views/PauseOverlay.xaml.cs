/*
 * Only loads the PauseOverlay control's XAML content through InitializeComponent, with no logic of
 * its own.
 */
using System.Windows.Controls;

namespace TakReplay.Views
{
    public partial class PauseOverlay : UserControl
    {
        public PauseOverlay()
        {
            InitializeComponent();
        }
    }
}
