/*
 * Dock pane that shows a replay's chat messages. It holds a timeline pane, borrows that pane's
 * message collection for display, and takes its caption from the timeline's selected recording.
 * Closing this pane hands chat display back to the timeline.
 */
using System.Collections.ObjectModel;
using WinTak.Framework.Docking;
using WinTak.Framework.Docking.Attributes;
using TakReplay.Models;
using TakReplay.Views;

namespace TakReplay.DockPanes
{
    [DockPane("TakReplay_DockPanes_TakReplayChatHistoryDockPane", "TAK Replay Chat History", Content = typeof(TakReplayChatHistoryView))]
    internal class TakReplayChatHistoryDockPane : DockPane
    {
        internal const string Id = "TakReplay_DockPanes_TakReplayChatHistoryDockPane";

        private TakReplayTimelineDockPane _timelineDockPane;

        public TakReplayTimelineDockPane Timeline
        {
            get
            {
                return _timelineDockPane;
            }
            set
            {
                // SetProperty returns true only when the value really changes. MessageHistory is
                // computed from the timeline, so its change notice has to be raised here by hand.
                if (SetProperty(ref _timelineDockPane, value, "Timeline") && _timelineDockPane != null)
                {
                    base.Caption = string.Format(Properties.Resources.CotReplayChatHistory, _timelineDockPane.SelectedViewModel.Name);
                    NotifyPropertyChanged("MessageHistory");
                }
            }
        }

        public ObservableCollection<ChatMessage> MessageHistory => _timelineDockPane?.MessageHistory;

        protected override void OnClosed()
        {
            base.OnClosed();
            // The flag is set only while the timeline is still open, so closing both panes leaves
            // it untouched.
            if (Timeline != null && Timeline.IsOpen)
            {
                Timeline.ShowChatMessageHistory = true;
            }
        }
    }
}
