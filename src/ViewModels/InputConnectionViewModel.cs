/*
 * Presents an input connection's name, URI and endpoint as display strings.
 */
using WinTak.Common.Commo;

namespace TakReplay.ViewModels
{
    internal class InputConnectionViewModel : ConnectionViewModel
    {
        private readonly InputConnection _inputConnection;

        public InputConnectionViewModel(InputConnection inputConnection)
        {
            _inputConnection = inputConnection;
        }

        public override string Name => _inputConnection.Name;

        public override string Uri => $"{_inputConnection.Scheme}://{(_inputConnection.HasUnicast ? "0" : _inputConnection.McastList[0])}:{_inputConnection.Port}";

        public override string Endpoint => $"*:{_inputConnection.Port}:{_inputConnection.Scheme}";
    }
}
