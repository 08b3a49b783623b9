using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WinTak.Graphics;

namespace TakReplay.Services
{
    /// <summary>
    /// Records map events and chat into a replay database. StartAsync is asynchronous, while Pause
    /// and Stop return without awaiting anything. The stop button enables and disables itself only
    /// from RecordingStarted and RecordingStopped, never from IsRecording. It applies each change
    /// through DispatchAsync, so handlers should not assume these events arrive on the UI thread.
    /// </summary>
    interface ITakReplayListener
    {
        /// <summary>
        /// Start time of the current recording
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        /// Count of recorded events
        /// </summary>
        int NumEvents { get; }

        /// <summary>
        /// Number of map items recorded
        /// </summary>
        int NumMapItems { get; }

        /// <summary>
        /// Number of chat messages recorded
        /// </summary>
        int NumChatMessages { get; }

        /// <summary>
        /// True if currently recording
        /// </summary>
        bool IsRecording { get; }

        /// <summary>
        /// Start a new recording asynchronously
        /// </summary>
        Task StartAsync();

        /// <summary>
        /// Start a new recording asynchronously
        /// </summary>
        /// <param name="filename">Filename to use</param>
        /// <param name="selectedRegion">Selected region to record</param>
        /// <param name="inputSources">Input sources to select. Only current output from the source will be
        /// recorded. Map items must be added separately.</param>
        Task StartAsync(string filename, VectorMapItemBase selectedRegion, IEnumerable<string> inputSources);

        /// <summary>
        /// Pause a currently running recording
        /// </summary>
        void Pause();

        /// <summary>
        /// Stop the current recording immediately
        /// </summary>
        void Stop();


        /// <summary>
        /// Clear all map items
        /// </summary>
        Task ClearMapAsync();

        /// <summary>
        /// Set the map to the initial values
        /// </summary>
        Task ResetMapAsync(ICollection<string> resetUids);

        /// <summary>
        /// Check if an event uid was already hidden when the recording was first started
        /// </summary>
        /// <param name="eventRecordUid">Event record uid to check</param>
        /// <returns>True if hidden</returns>
        bool WasItemHiddenOnStart(string eventRecordUid);

        /// <summary>
        /// A new event has been recorded
        /// </summary>
        event EventHandler EventRecorded;

        /// <summary>
        /// A new recording has been started
        /// </summary>
        event EventHandler RecordingStarted;

        /// <summary>
        /// The recording has been stopped
        /// </summary>
        event EventHandler<RecordingEventArgs> RecordingStopped;
    }
}
