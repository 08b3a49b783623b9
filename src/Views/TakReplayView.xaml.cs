/*
 * Only loads the TakReplayView control's XAML content through InitializeComponent, with no logic
 * of its own.
 */
using System.Windows.Controls;

namespace TakReplay.Views
{
    public partial class TakReplayView : UserControl
    {
        public TakReplayView()
        {
            InitializeComponent();
        }
    }
}
