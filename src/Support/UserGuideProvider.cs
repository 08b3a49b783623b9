/*
 * Exported through MEF as this plug-in's user guide, with a localized name and a PDF and icon
 * loaded as pack URIs from the assembly.
 */
using System;
using System.ComponentModel.Composition;

using TakReplay.Properties;

using WinTak.Common.Support;

namespace TakReplay.Support
{
    [Export(typeof(IUserGuideProvider))]
    class UserGuideProvider : IUserGuideProvider
    {
        public string Name => Resources.TakReplay;

        public string FileName => "WinTAK_TAK_Replay_SUM.pdf";

        public Uri Icon => new Uri("pack://application:,,,/TakReplay;component/Assets/Replay_96x96.png");

        public Uri ResourceUri => new Uri($"pack://application:,,,/TakReplay;component/Assets/{FileName}");
    }
}
