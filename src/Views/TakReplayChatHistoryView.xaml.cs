/*
 * Only loads the TakReplayChatHistoryView control's XAML content through InitializeComponent, with
 * no logic of its own.
 */
using System.Windows.Controls;

namespace TakReplay.Views
{
    public partial class TakReplayChatHistoryView : UserControl
    {
        public TakReplayChatHistoryView()
        {
            InitializeComponent();
        }
    }
}
