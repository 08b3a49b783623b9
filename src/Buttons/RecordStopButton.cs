/*
 * A Stop button in the TAK Replay tab that ends the current recording through the injected
 * listener. It is enabled only after the listener reports a recording started, and disabled again
 * when it reports one stopped.
 */
using System;
using System.ComponentModel.Composition;
using WinTak.Framework.Tools;
using WinTak.Framework.Tools.Attributes;
using TakReplay.Properties;
using TakReplay.Services;

namespace TakReplay.Buttons
{
    [Button(
        "TakReplay_Buttons_RecordStopButton",
        "Stop",
        Priority = 1,
        TabGroup = "TAK Replay",
        CreateOnStartup = true,
        ResourceFileType = typeof(Resources),
        LargeImage = "pack://application:,,,/TakReplay;component/Assets/stop-circle-outline.svg",
        SmallImage = "pack://application:,,,/TakReplay;component/Assets/stop-circle-outline_16x16.png")]
    class RecordStopButton : WinTak.Framework.Tools.Button
    {
        private readonly ITakReplayListener _replayListener;

        [ImportingConstructor]
        public RecordStopButton(ITakReplayListener replayListener)
        {
            _replayListener = replayListener;
            // Starts disabled; only the RecordingStarted handler turns it on, and the
            // RecordingStopped handler turns it off again.
            IsEnabled = false;

            replayListener.RecordingStarted +=
                OnRecordingStarted;
            replayListener.RecordingStopped +=
                OnRecordingStopped;
        }

        protected override void OnClick()
        {
            base.OnClick();
            // Stop is called only after the base click handling has run.
            _replayListener.Stop();
        }

        private void OnRecordingStarted(object sender, EventArgs e)
        {
            // Both event handlers change the enabled state inside DispatchAsync rather than
            // setting it directly in the handler.
            DispatchAsync(() =>
            {
                IsEnabled = true;
            });
        }

        private void OnRecordingStopped(object sender, RecordingEventArgs e)
        {
            DispatchAsync(() =>
            {
                IsEnabled = false;
            });
        }
    }
}
