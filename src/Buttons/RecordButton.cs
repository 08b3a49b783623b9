/*
 * Turns toolbar clicks into recording start and pause requests on the shared listener, and keeps
 * its own caption and overlay in step with the listener's RecordingStarted and RecordingStopped
 * events. Starting is only requested; the button shows the recording look once the listener
 * reports that it started. Pausing updates the button at once. Clicks are refused while the replay
 * timeline pane is open.
 */
using System.ComponentModel.Composition;
using WinTak.Framework.Docking;
using WinTak.Framework.Tools;
using WinTak.Framework.Tools.Attributes;
using WinTak.UI;
using TakReplay.Services;
using TakReplay.Views;
using TakReplay.DockPanes;

namespace TakReplay.Buttons
{
    [Button("TakReplay_Buttons_RecordButton",
        "Record",
        Priority = 4,
        TabGroup = "TAK Replay",
        CreateOnStartup = true,
        ResourceFileType = typeof(Properties.Resources),
        LargeImage = @"pack://application:,,,/TakReplay;component/Assets/Record.svg",
        SmallImage = @"pack://application:,,,/TakReplay;component/Assets/record-rec_16x16.png"
    )]
    internal class RecordButton : Button
    {
        /// <summary>
        /// Used only to find the timeline pane when the button is clicked.
        /// </summary>
        private IDockingManager _dockingManager;
        private readonly ITakReplayListener _takReplayListener;

        /// <summary>
        /// Backing field for IsRecording, so it is the state shown on the button, which can differ
        /// from the listener's own state.
        /// </summary>
        private bool _recording;
        private PauseOverlay _overlay;

        [ImportingConstructor]
        public RecordButton(IDockingManager dockingManager, ITakReplayListener takReplayListener)
        {
            _dockingManager = dockingManager;
            _takReplayListener = takReplayListener;
            takReplayListener.RecordingStarted += OnRecordingStarted;
            takReplayListener.RecordingStopped += OnRecordingStopped;
        }

        protected override void OnClick()
        {
            base.OnClick();

            // While the timeline pane is open, a toast is shown and the click does nothing else,
            // so recording and replay never run together from this button.
            if (_dockingManager.GetDockPane("TakReplay_DockPanes_TakReplayTimelineDockPane") is TakReplayTimelineDockPane pane && pane.IsOpen)
            {
                Toast.Show(Properties.Resources.CannotRecordWhileReplaying);
                return;
            }

            if (_recording)
                PauseRecording();
            else
                StartRecording();
        }

        private void StartRecording()
        {
            // IsRecording is not set here; it turns true only when the listener raises
            // RecordingStarted.
            _takReplayListener.StartAsync();
        }

        private void PauseRecording()
        {
            _takReplayListener.Pause();
            // Cleared right away rather than waiting for an event, so the next click starts
            // recording again.
            IsRecording = false;
        }

        public bool IsRecording
        {
            get { return _recording; }
            set
            {
                // Repeated assignments of the same value do nothing, so the caption and overlay
                // change only on a real transition.
                if (_recording != value)
                {
                    _recording = value;

                    if (_recording)
                    {
                        // The overlay is created on first use and then reused for each later
                        // recording.
                        if (_overlay == null)
                            _overlay = new PauseOverlay();

                        Caption = Properties.Resources.Pause;
                        Overlay = _overlay;
                    }
                    else
                    {
                        Caption = Properties.Resources.Record;
                        Overlay = null;
                    }
                }
            }
        }

        private void OnRecordingStarted(object sender, System.EventArgs e)
        {
            // The change is queued through DispatchAsync rather than applied inside the listener's
            // callback.
            DispatchAsync(() => IsRecording = true);
        }

        private void OnRecordingStopped(object sender, RecordingEventArgs e)
        {
            DispatchAsync(() => IsRecording = false);
        }
    }
}
