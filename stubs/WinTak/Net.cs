// Stand-in for the host's networking (WinTak.Net.*): its HTTP client, the chat service and the
// server picker dialog (no window here: nothing is picked).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.Http;

namespace WinTak.Net
{
    public class TakHttpClient : HttpClient
    {
    }
}

namespace WinTak.Net.Chat
{
    public interface IChatRoom
    {
        string Id { get; }
        string Name { get; }
    }

    public class ChatContact : IChatRoom
    {
        public ChatContact(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
    }

    public class Message
    {
        public Message(string id, string content, ChatContact from, ChatContact to)
        {
            Id = id;
            Content = content;
            From = from;
            To = to;
        }

        public string Id { get; }
        public string Content { get; }
        public ChatContact From { get; }
        public ChatContact To { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; }
    }

    public class ChatMessageEventArgs : EventArgs
    {
        public ChatMessageEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; }
    }

    public interface IChatService
    {
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        event EventHandler<ChatMessageEventArgs> MessageSent;
        IEnumerable<IChatRoom> ChatRooms { get; }
    }

    /// <summary>Chat that arrives (Receive) or is sent (Send); every contact seen is a room.</summary>
    [Export(typeof(IChatService))]
    public class ChatService : IChatService
    {
        private readonly List<IChatRoom> _rooms = new List<IChatRoom>();

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<ChatMessageEventArgs> MessageSent;

        public IEnumerable<IChatRoom> ChatRooms => _rooms.ToList();

        public void Receive(Message message)
        {
            AddRooms(message);
            MessageReceived?.Invoke(this, new MessageReceivedEventArgs(message));
        }

        public void Send(Message message)
        {
            AddRooms(message);
            MessageSent?.Invoke(this, new ChatMessageEventArgs(message));
        }

        private void AddRooms(Message message)
        {
            foreach (var contact in new[] { message.From, message.To })
                if (contact != null && !_rooms.Any(r => r.Id == contact.Id))
                    _rooms.Add(contact);
        }
    }
}

namespace WinTak.Net.Views
{
    public class ServerSelector
    {
        public object DataContext { get; set; }

        public int SelectedIndex { get; private set; } = -1;

        /// <summary>
        /// This stub shows no dialog, so SelectedIndex stays -1 and no server is ever picked. The
        /// host opens a picker window here.
        /// </summary>
        public void Show()
        {
        }
    }
}
