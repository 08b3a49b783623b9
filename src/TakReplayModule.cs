using System.ComponentModel.Composition;
using Prism.Mef.Modularity;
using Prism.Modularity;
using TakReplay.Preferences;
using TakReplay.Services;

namespace TakReplay
{
    /// <summary>
    /// Initialised by the host at start-up. With AutoRecord set it starts a quick recording, the
    /// same call as the record button.
    /// </summary>
    [ModuleExport(typeof(TakReplayModule))]
    internal class TakReplayModule : IModule
    {
        private readonly ITakReplayListener _takReplayListener;
        private readonly ITakReplayPreferences _preferences;

        [ImportingConstructor]
        public TakReplayModule(ITakReplayListener takReplayListener, ITakReplayPreferences preferences)
        {
            _takReplayListener = takReplayListener;
            _preferences = preferences;
        }

        public void Initialize()
        {
            if (_preferences.AutoRecord)
                _takReplayListener.StartAsync();
        }
    }
}
