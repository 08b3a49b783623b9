/*
 * Event arguments that carry the replay database a recording event concerns.
 */
using System;

namespace TakReplay.Services
{
    public class RecordingEventArgs : EventArgs
    {
        internal TakReplayDatabase TakReplayDatabase { get; set; }
    }
}
