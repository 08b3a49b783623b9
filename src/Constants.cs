using System;

namespace TakReplay
{
    internal static class Constants
    {
        /// <summary>
        /// Tags the CoT that a replay sends, so the recorder ignores it and playback lets it through.
        /// </summary>
        public static readonly Uri ReplayUri = new Uri("takreplay://replay");
    }
}
