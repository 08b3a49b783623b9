/*
 * One recorded event with uid, type, message, source and a millisecond Unix timestamp. Time is
 * derived from the timestamp on first use.
 */
using System;

namespace TakReplay.Models
{
    internal class EventRecord
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private DateTime _time = DateTime.MinValue;

        public string Uid;

        public string Type;

        public string Message;

        public string Source;

        public long Timestamp;

        internal EventRecord(string uid, string type, string message, string source, long timestamp)
        {
            Uid = uid;
            Type = type;
            Message = message;
            Source = source;
            Timestamp = timestamp;
            PreviousEventIndex = -1;
        }

        public DateTime Time
        {
            get
            {
                // DateTime.MinValue marks "not yet computed" and the result is cached, so
                // Timestamp must be set before Time is first read. A Timestamp of 1500 gives 1.5
                // seconds past the epoch.
                if (_time == DateTime.MinValue)
                {
                    _time = UnixEpoch + TimeSpan.FromMilliseconds(Timestamp);
                }
                return _time;
            }
        }

        public int PreviousEventIndex { get; set; }
    }
}
