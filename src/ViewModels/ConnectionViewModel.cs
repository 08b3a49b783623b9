using WinTak.Framework;

namespace TakReplay.ViewModels
{
    /// <summary>
    /// One input source offered for a new local recording. Endpoint is what the listener filters
    /// on when the connection is selected.
    /// </summary>
    internal abstract class ConnectionViewModel : PropertyChangedBase
    {
        private bool _selected;

        public abstract string Name { get; }

        public abstract string Uri { get; }

        public abstract string Endpoint { get; }

        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }
    }
}
