namespace TakReplay.Preferences
{
    /// <summary>
    /// Only PanToMapEvents can be set through this interface; AutoRecord and DatabaseDirectory are
    /// read-only here.
    /// </summary>
    interface ITakReplayPreferences {

        /// <summary>
        /// True to automatically record every event
        /// </summary>
        bool AutoRecord { get;  }

        /// <summary>
        /// True to pan the map to events while recording
        /// </summary>
        bool PanToMapEvents { get; set; }

        /// <summary>
        /// Directory where new replay databases are stored
        /// </summary>
        string DatabaseDirectory { get;  }
    }
}
