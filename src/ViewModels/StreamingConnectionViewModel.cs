/*
 * Presents a streaming connection for display, using its name and, for both URI and endpoint, its
 * URI string exactly as originally given.
 */
using WinTak.Common.Commo;

namespace TakReplay.ViewModels
{
    internal class StreamingConnectionViewModel : ConnectionViewModel
    {
        private readonly StreamingConnection _streamingConnection;

        public StreamingConnectionViewModel(StreamingConnection streamingConnection)
        {
            _streamingConnection = streamingConnection;
        }

        public override string Name => _streamingConnection.Name;

        public override string Uri => _streamingConnection.Uri.OriginalString;

        public override string Endpoint => _streamingConnection.Uri.OriginalString;
    }
}
