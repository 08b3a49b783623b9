namespace TakReplay.Properties {
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TakReplay.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AdjustCotReplayPreferences {
            get {
                return ResourceManager.GetString("AdjustCotReplayPreferences", resourceCulture);
            }
        }
        
        public static string AlreadyExists {
            get {
                return ResourceManager.GetString("AlreadyExists", resourceCulture);
            }
        }
        
        public static string AutoRecord {
            get {
                return ResourceManager.GetString("AutoRecord", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CannotRecordWhileReplaying {
            get {
                return ResourceManager.GetString("CannotRecordWhileReplaying", resourceCulture);
            }
        }
        
        public static string ChatMessageHistory {
            get {
                return ResourceManager.GetString("ChatMessageHistory", resourceCulture);
            }
        }
        
        public static string CotReplayChatHistory {
            get {
                return ResourceManager.GetString("CotReplayChatHistory", resourceCulture);
            }
        }
        
        public static string CotReplayPreferences {
            get {
                return ResourceManager.GetString("CotReplayPreferences", resourceCulture);
            }
        }
        
        public static string CotReplayRecording {
            get {
                return ResourceManager.GetString("CotReplayRecording", resourceCulture);
            }
        }
        
        public static string CotReplayRecordings {
            get {
                return ResourceManager.GetString("CotReplayRecordings", resourceCulture);
            }
        }
        
        public static string CotReplayTimeline {
            get {
                return ResourceManager.GetString("CotReplayTimeline", resourceCulture);
            }
        }
        
        public static string CreateLocalRecording {
            get {
                return ResourceManager.GetString("CreateLocalRecording", resourceCulture);
            }
        }
        
        public static string CreateServerRecording {
            get {
                return ResourceManager.GetString("CreateServerRecording", resourceCulture);
            }
        }
        
        public static string DatabaseName {
            get {
                return ResourceManager.GetString("DatabaseName", resourceCulture);
            }
        }
        
        public static string DefaultName {
            get {
                return ResourceManager.GetString("DefaultName", resourceCulture);
            }
        }
        
        public static string DeleteDatabase {
            get {
                return ResourceManager.GetString("DeleteDatabase", resourceCulture);
            }
        }
        
        public static string DirectoryOfRecordingFiles {
            get {
                return ResourceManager.GetString("DirectoryOfRecordingFiles", resourceCulture);
            }
        }
        
        public static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }
        
        public static string DownloadingHistory {
            get {
                return ResourceManager.GetString("DownloadingHistory", resourceCulture);
            }
        }
        
        public static string DownloadRange24HoursOrLess {
            get {
                return ResourceManager.GetString("DownloadRange24HoursOrLess", resourceCulture);
            }
        }
        
        public static string DownloadRangeLast30Days {
            get {
                return ResourceManager.GetString("DownloadRangeLast30Days", resourceCulture);
            }
        }
        
        public static string DownloadRangeMustBePositive {
            get {
                return ResourceManager.GetString("DownloadRangeMustBePositive", resourceCulture);
            }
        }
        
        public static string ElapsedTime {
            get {
                return ResourceManager.GetString("ElapsedTime", resourceCulture);
            }
        }
        
        public static string ElapsedTimeRecording {
            get {
                return ResourceManager.GetString("ElapsedTimeRecording", resourceCulture);
            }
        }
        
        public static string EmptyRecording {
            get {
                return ResourceManager.GetString("EmptyRecording", resourceCulture);
            }
        }
        
        public static string EndTime {
            get {
                return ResourceManager.GetString("EndTime", resourceCulture);
            }
        }
        
        public static string Events {
            get {
                return ResourceManager.GetString("Events", resourceCulture);
            }
        }
        
        public static string Export {
            get {
                return ResourceManager.GetString("Export", resourceCulture);
            }
        }
        
        public static string ExportingRecording {
            get {
                return ResourceManager.GetString("ExportingRecording", resourceCulture);
            }
        }
        
        public static string ExportToGpx {
            get {
                return ResourceManager.GetString("ExportToGpx", resourceCulture);
            }
        }
        
        public static string ExportToKml {
            get {
                return ResourceManager.GetString("ExportToKml", resourceCulture);
            }
        }
        
        public static string ExportToKmz {
            get {
                return ResourceManager.GetString("ExportToKmz", resourceCulture);
            }
        }
        
        public static string ImportedSuccessfullyAs {
            get {
                return ResourceManager.GetString("ImportedSuccessfullyAs", resourceCulture);
            }
        }
        
        public static string InputSources {
            get {
                return ResourceManager.GetString("InputSources", resourceCulture);
            }
        }
        
        public static string InternalMessages {
            get {
                return ResourceManager.GetString("InternalMessages", resourceCulture);
            }
        }
        
        public static string LoadingEvents {
            get {
                return ResourceManager.GetString("LoadingEvents", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NewLocalReplay {
            get {
                return ResourceManager.GetString("NewLocalReplay", resourceCulture);
            }
        }
        
        public static string NewServerReplay {
            get {
                return ResourceManager.GetString("NewServerReplay", resourceCulture);
            }
        }
        
        public static string NumberChatMessages {
            get {
                return ResourceManager.GetString("NumberChatMessages", resourceCulture);
            }
        }
        
        public static string NumberEvents {
            get {
                return ResourceManager.GetString("NumberEvents", resourceCulture);
            }
        }
        
        public static string NumberMapItems {
            get {
                return ResourceManager.GetString("NumberMapItems", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpenChatHistoryInNewWindow {
            get {
                return ResourceManager.GetString("OpenChatHistoryInNewWindow", resourceCulture);
            }
        }
        
        public static string OpenRecordingsFolder {
            get {
                return ResourceManager.GetString("OpenRecordingsFolder", resourceCulture);
            }
        }
        
        public static string PanMapViewReplayedEvents {
            get {
                return ResourceManager.GetString("PanMapViewReplayedEvents", resourceCulture);
            }
        }
        
        public static string PanToMapEvents {
            get {
                return ResourceManager.GetString("PanToMapEvents", resourceCulture);
            }
        }
        
        public static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        public static string PausedRecording {
            get {
                return ResourceManager.GetString("PausedRecording", resourceCulture);
            }
        }
        
        public static string PlayerSpeed {
            get {
                return ResourceManager.GetString("PlayerSpeed", resourceCulture);
            }
        }
        
        public static string PlayerTime {
            get {
                return ResourceManager.GetString("PlayerTime", resourceCulture);
            }
        }
        
        public static string PlaySpeed {
            get {
                return ResourceManager.GetString("PlaySpeed", resourceCulture);
            }
        }
        
        public static string Record {
            get {
                return ResourceManager.GetString("Record", resourceCulture);
            }
        }
        
        public static string RecordAllInputs {
            get {
                return ResourceManager.GetString("RecordAllInputs", resourceCulture);
            }
        }
        
        public static string Recording {
            get {
                return ResourceManager.GetString("Recording", resourceCulture);
            }
        }
        
        public static string RecordingExported {
            get {
                return ResourceManager.GetString("RecordingExported", resourceCulture);
            }
        }
        
        public static string RecordingExportedSuccessfullyTo {
            get {
                return ResourceManager.GetString("RecordingExportedSuccessfullyTo", resourceCulture);
            }
        }
        
        public static string RecordingFailedToExport {
            get {
                return ResourceManager.GetString("RecordingFailedToExport", resourceCulture);
            }
        }
        
        public static string Recordings {
            get {
                return ResourceManager.GetString("Recordings", resourceCulture);
            }
        }
        
        public static string RecordingsDirectory {
            get {
                return ResourceManager.GetString("RecordingsDirectory", resourceCulture);
            }
        }
        
        public static string RecordOnStartup {
            get {
                return ResourceManager.GetString("RecordOnStartup", resourceCulture);
            }
        }
        
        public static string Replay {
            get {
                return ResourceManager.GetString("Replay", resourceCulture);
            }
        }
        
        public static string ResetRegionSelection {
            get {
                return ResourceManager.GetString("ResetRegionSelection", resourceCulture);
            }
        }
        
        public static string ResumedRecording {
            get {
                return ResourceManager.GetString("ResumedRecording", resourceCulture);
            }
        }
        
        public static string SaveRecording {
            get {
                return ResourceManager.GetString("SaveRecording", resourceCulture);
            }
        }
        
        public static string SaveReplayDatabase {
            get {
                return ResourceManager.GetString("SaveReplayDatabase", resourceCulture);
            }
        }
        
        public static string SelectExistingShape {
            get {
                return ResourceManager.GetString("SelectExistingShape", resourceCulture);
            }
        }
        
        public static string SelectMapView {
            get {
                return ResourceManager.GetString("SelectMapView", resourceCulture);
            }
        }
        
        public static string SelectPolygonRegion {
            get {
                return ResourceManager.GetString("SelectPolygonRegion", resourceCulture);
            }
        }
        
        public static string SelectRectangularRegion {
            get {
                return ResourceManager.GetString("SelectRectangularRegion", resourceCulture);
            }
        }
        
        public static string SelectRegion {
            get {
                return ResourceManager.GetString("SelectRegion", resourceCulture);
            }
        }
        
        public static string SetDatabaseName {
            get {
                return ResourceManager.GetString("SetDatabaseName", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string ShutdownNow {
            get {
                return ResourceManager.GetString("ShutdownNow", resourceCulture);
            }
        }
        
        public static string ShutdownPrompt {
            get {
                return ResourceManager.GetString("ShutdownPrompt", resourceCulture);
            }
        }
        
        public static string StartedRecording {
            get {
                return ResourceManager.GetString("StartedRecording", resourceCulture);
            }
        }
        
        public static string StartRecording {
            get {
                return ResourceManager.GetString("StartRecording", resourceCulture);
            }
        }
        
        public static string StartTime {
            get {
                return ResourceManager.GetString("StartTime", resourceCulture);
            }
        }
        
        public static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        public static string StoppedRecording {
            get {
                return ResourceManager.GetString("StoppedRecording", resourceCulture);
            }
        }
        
        public static string StopRecording {
            get {
                return ResourceManager.GetString("StopRecording", resourceCulture);
            }
        }
        
        public static string TakReplay {
            get {
                return ResourceManager.GetString("TakReplay", resourceCulture);
            }
        }
        
        public static string TakReplaySettings {
            get {
                return ResourceManager.GetString("TakReplaySettings", resourceCulture);
            }
        }
        
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        public static string TimeSpan {
            get {
                return ResourceManager.GetString("TimeSpan", resourceCulture);
            }
        }
    }
}
