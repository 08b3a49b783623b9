/*
 * Opens the main TAK Replay dock pane from the Recordings button. On each click it hides the
 * timeline pane and then activates the main pane, looking both up by id from the injected docking
 * manager.
 */
using System.ComponentModel.Composition;
using WinTak.Framework.Docking;
using WinTak.Framework.Tools;
using WinTak.Framework.Tools.Attributes;
using TakReplay.Properties;

namespace TakReplay.Buttons
{
    [Button(
        "TakReplay_Buttons_TakReplayButton",
        "Recordings",
        Priority = 0,
        TabGroup = "TAK Replay",
        ResourceFileType = typeof(Resources),
        LargeImage = "pack://application:,,,/TakReplay;component/Assets/Replay_96x96.png",
        SmallImage = "pack://application:,,,/TakReplay;component/Assets/Replay_32x32.png")]
    class TakReplayButton : WinTak.Framework.Tools.Button
    {
        private IDockingManager _dockingManager;

        [ImportingConstructor]
        public TakReplayButton(IDockingManager dockingManager)
        {
            _dockingManager = dockingManager;
        }

        protected override void OnClick()
        {
            base.OnClick();

            // hide the timeline
            IDockPane timelineDockPane = _dockingManager.GetDockPane("TakReplay_DockPanes_TakReplayTimelineDockPane");
            // If GetDockPane returns null, the null-conditional call skips that pane without
            // throwing, here and for the main pane below.
            timelineDockPane?.Hide();

            // show the main TAK Replay dock pane
            IDockPane dockPane = _dockingManager.GetDockPane("TakReplay_DockPanes_TakReplayDockPane");
            dockPane?.Activate();
        }
    }
}
