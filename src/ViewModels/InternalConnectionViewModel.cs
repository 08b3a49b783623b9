/*
 * Presents internally generated messages as a connection, using "internal" for both URI and
 * endpoint.
 */
using TakReplay.Properties;

namespace TakReplay.ViewModels
{
    internal class InternalConnectionViewModel : ConnectionViewModel
    {
        public override string Name => Resources.InternalMessages;

        public override string Uri => "internal";

        public override string Endpoint => "internal";
    }
}
