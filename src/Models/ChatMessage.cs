/*
 * Plain data holder for one chat message: its text, id, sender and recipient ids and names, and
 * its time.
 */
using System;

namespace TakReplay.Models
{
    public class ChatMessage
    {
        public string Content { get; set; }

        public string Id { get; set; }

        public string FromId { get; set; }

        public string FromName { get; set; }

        public string ToId { get; set; }

        public string ToName { get; set; }

        public DateTime Time { get; set; }
    }
}
