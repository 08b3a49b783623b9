/*
 * Settings for the replay tool, shown in the tool preferences editor. MEF exports them both as
 * IToolPreference and as ITakReplayPreferences, which the import strategy reads for its recordings
 * directory. Each property raises change notification through SetProperty. Its SettingsKey gives
 * its key under the class key takreplay.
 */
using TakReplay.Properties;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using WinTak.Common.Preferences;
using WinTak.Framework.Preferences;
using WinTak.Framework.Preferences.Attributes;
using WinTak.Framework.Preferences.Editors;

namespace TakReplay.Preferences
{
    [Export(typeof(ITakReplayPreferences))]
    [Export(typeof(IToolPreference))]
    [SettingsKey("takreplay")]
    [Icon("pack://application:,,,/TakReplay;component/Assets/Replay_96x96.png")]
    [LocalizedDisplayName("CotReplayPreferences", typeof(Resources))]
    [LocalizedDescription("AdjustCotReplayPreferences", typeof(Resources))]
    internal class TakReplayPreferences : Preference, ITakReplayPreferences
    {
        private const string AutoRecordId = "tools/takreplay/autoRecord";

        private const string PanToMapEventsId = "tools/takreplay/panToMapEvents";

        internal const string DatabaseDirectoryId = "tools/takreplay/databaseDirectory";

        /// <summary>
        /// Default recordings directory is Databases\TakReplay under
        /// Environment.UserApplicationDataPath. The import strategy copies .cpr files here and
        /// creates the folder if it is missing.
        /// </summary>
        private string _databaseDirectory = Path.Combine(Environment.UserApplicationDataPath, "Databases", "TakReplay");

        private bool _autoRecord;

        private bool _panToMapEvents;

        /// <summary>
        /// PropertyOrder values 0, 1 and 2 fix the order in which the three settings appear.
        /// </summary>
        [PropertyOrder(0)]
        [SettingsKey("autoRecord")]
        [LocalizedCategory("TakReplaySettings", typeof(Resources))]
        [LocalizedDisplayName("AutoRecord", typeof(Resources))]
        [LocalizedDescription("RecordOnStartup", typeof(Resources))]
        public bool AutoRecord
        {
            get
            {
                return _autoRecord;
            }
            set
            {
                SetProperty(ref _autoRecord, value, "AutoRecord");
            }
        }

        [PropertyOrder(1)]
        [SettingsKey("panToMapEvents")]
        [LocalizedCategory("TakReplaySettings", typeof(Resources))]
        [LocalizedDisplayName("PanToMapEvents", typeof(Resources))]
        [LocalizedDescription("PanMapViewReplayedEvents", typeof(Resources))]
        public bool PanToMapEvents
        {
            get
            {
                return _panToMapEvents;
            }
            set
            {
                SetProperty(ref _panToMapEvents, value, "PanToMapEvents");
            }
        }

        [PropertyOrder(2)]
        [SettingsKey("databaseDirectory")]
        [Editor(typeof(DirectoryEditor), typeof(DirectoryEditor))]
        [LocalizedCategory("TakReplaySettings", typeof(Resources))]
        [LocalizedDisplayName("RecordingsDirectory", typeof(Resources))]
        [LocalizedDescription("DirectoryOfRecordingFiles", typeof(Resources))]
        public string DatabaseDirectory
        {
            get
            {
                return _databaseDirectory;
            }
            // Changing this moves no files already copied. HasImportedPath, ImportAsync and
            // RemoveAsync read the current value on each call.
            set
            {
                SetProperty(ref _databaseDirectory, value, "DatabaseDirectory");
            }
        }

    }
}
