/*
 * Provides the main TAK Replay pane. It lists saved recordings and walks the user through creating
 * them, either by recording local inputs or by downloading history from a server. A private
 * RecorderState drives which section is visible, and every state change refreshes the Show flags
 * and the create commands. Recording itself runs in the shared ITakReplayListener: the pane asks
 * it to start or stop, then reacts to its RecordingStarted, EventRecorded and RecordingStopped
 * events to update counters, the elapsed timer and the list. An optional map area picked through
 * an IAreaSelectionOption limits what is recorded or downloaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TAKEngine.Core;
using atakmap.cpp_cli.feature;
using TakReplay.CreationOptions;
using TakReplay.Export;
using TakReplay.Models;
using TakReplay.Preferences;
using TakReplay.SelectionOptions;
using TakReplay.Services;
using TakReplay.ViewModels;
using WinTak.Common.Commo;
using WinTak.Common.Services;
using WinTak.Common.Utils;
using WinTak.Framework.Docking;
using WinTak.Framework.Docking.Attributes;
using WinTak.Framework.Messaging;
using WinTak.Framework.Preferences;
using WinTak.Graphics;
using WinTak.Mapping.Services;
using WinTak.Net.Views;
using WinTak.UI;
using Prism.Commands;
using TakReplay.Views;

namespace TakReplay.DockPanes
{
    enum RecorderState
    {
        /// <summary>
        /// Listing all available recordings
        /// </summary>
        Listing,

        /// <summary>
        /// Creating a new recording from local data
        /// </summary>
        CreateLocal,

        /// <summary>
        /// Downloading a recording from a server
        /// </summary>
        CreateServer,

        /// <summary>
        /// A server download is running; the replay list stays visible during it.
        /// </summary>
        Downloading,

        /// <summary>
        /// Actively recording
        /// </summary>
        Recording
    }

    [DockPane(Id, "TAK Replay", Content = typeof(TakReplayView))]
    internal class TakReplayDockPane : DockPane
    {
        internal const string Id = "TakReplay_DockPanes_TakReplayDockPane";

        /// <summary>
        /// Defaults to true, so a new recording takes every source unless the user unchecks this.
        /// </summary>
        private bool _recordAllInputs = true;
        private bool _isSelectingArea;
        private bool _isAreaSelected;
        private RecorderState _state;
        private IAreaSelectionOption _areaSelectionOption;
        private VectorMapItemBase _selectedArea;
        private ImageSource _selectedAreaIcon;
        private string _selectedAreaCenter;
        private string _selectedServerUri;
        private bool _canDownload = true;
        private ServerRecordingOption _serverRecordingOption;
        private DateTime _downloadStartTime;
        private DateTime _downloadEndTime;
        private DateTime _recordingStartTime;
        /// <summary>
        /// Ticks once a second while recording to refresh the elapsed time.
        /// </summary>
        private DispatcherTimer _dispatchTimer;
        private readonly ITakReplayListener _takReplayListener;
        private readonly ITakReplayPreferences _preferences;
        private readonly ICommunicationService _communicationService;
        private readonly IDockingManager _dockingManager;
        private readonly IStatusIndicator _statusIndicator;
        private readonly IMessageHub _messageHub;
        private readonly ObservableCollection<ConnectionViewModel> _connections = new ObservableCollection<ConnectionViewModel>();
        private readonly ObservableCollection<TakReplayDatabaseViewModel> _viewModels = new ObservableCollection<TakReplayDatabaseViewModel>();

        [ImportingConstructor]
        public TakReplayDockPane(
            [ImportMany] IEnumerable<IAreaSelectionOption> areaSelectionOptions,
            [ImportMany] IEnumerable<IRecordingExporter> exporters,
            ITakReplayListener takReplayListener,
            ITakReplayPreferences preferences,
            ICommunicationService communicationService,
            IDockingManager dockingManager,
            IStatusIndicator statusIndicator,
            IMessageHub messageHub)
        {
            _takReplayListener = takReplayListener;
            _takReplayListener.RecordingStarted += OnRecordingStarted;
            _takReplayListener.RecordingStopped += OnRecordingStopped;
            _preferences = preferences;
            _communicationService = communicationService;
            _dockingManager = dockingManager;
            _statusIndicator = statusIndicator;
            _messageHub = messageHub;
            // Exporters are listed in alphabetical order of title.
            Exporters = exporters.OrderBy(e => e.Title).ToList();

            _dispatchTimer = new DispatcherTimer();
            _dispatchTimer.Interval = TimeSpan.FromSeconds(1);
            _dispatchTimer.Tick += OnTick;

            AreaSelectionOptions = new List<IAreaSelectionOption>(areaSelectionOptions);
            // The map extent option is always placed first, ahead of the imported options.
            AreaSelectionOptions.Insert(0, MapExtentSelectionOption.Instance);

            _serverRecordingOption = new ServerRecordingOption();

            // Loads the saved recordings before any command exists.
            ResetDatabases();

            CreateLocalRecordingCommand = new DelegateCommand(CreateLocalRecording, CanCreateRecording);
            CreateServerRecordingCommand = new DelegateCommand(CreateServerRecording, CanCreateRecording);
            SelectServerUriCommand = new DelegateCommand(SelectServerUri);
            DownloadServerRecordingCommand = new DelegateCommand(DownloadServerRecording);
            StartRecordingCommand = new DelegateCommand(StartRecording);
            StopRecordingCommand = new DelegateCommand(StopRecording);
            CancelRecordingCommand = new DelegateCommand(CancelRecording);
            SelectAreaCommand = new DelegateCommand<IAreaSelectionOption>(SelectArea);
            ResetAreaCommand = new DelegateCommand(ResetArea);
            ReplayCommand = new DelegateCommand<TakReplayDatabaseViewModel>(Replay, CanReplayRecording);
            DeleteCommand = new DelegateCommand<TakReplayDatabaseViewModel>(Delete);
            OpenFolderCommand = new DelegateCommand(OpenFolder);
            OpenSettingsCommand = new DelegateCommand(OpenSettings);
        }

        public IEnumerable<IRecordingExporter> Exporters { get; }

        /// <summary>
        /// The list is shown while listing and also while downloading.
        /// </summary>
        public bool ShowReplayList => State == RecorderState.Listing || State == RecorderState.Downloading;

        public bool ShowCreationOptions => State == RecorderState.CreateLocal || State == RecorderState.CreateServer;

        public bool ShowLocalCreationOptions => State == RecorderState.CreateLocal;

        public bool ShowServerCreationOptions => State == RecorderState.CreateServer;

        public bool ShowActiveRecording => State == RecorderState.Recording;

        public bool IsDownloading => State == RecorderState.Downloading;

        public bool IsSelectingArea
        {
            get => _isSelectingArea;
            set => SetProperty(ref _isSelectingArea, value);
        }

        public bool IsAreaSelected
        {
            get => _isAreaSelected;
            set => SetProperty(ref _isAreaSelected, value);
        }

        private RecorderState State
        {
            get { return _state; }
            set
            {
                // SetProperty returns false for an unchanged value, so these notifications are
                // raised only on a real transition. The create commands are re-evaluated because
                // CanCreateRecording depends on State.
                if (SetProperty(ref _state, value))
                {
                    NotifyPropertyChanged(nameof(ShowReplayList));
                    NotifyPropertyChanged(nameof(ShowCreationOptions));
                    NotifyPropertyChanged(nameof(ShowLocalCreationOptions));
                    NotifyPropertyChanged(nameof(ShowServerCreationOptions));
                    NotifyPropertyChanged(nameof(ShowActiveRecording));
                    NotifyPropertyChanged(nameof(IsDownloading));

                    ((DelegateCommandBase)CreateLocalRecordingCommand).RaiseCanExecuteChanged();
                    ((DelegateCommandBase)CreateServerRecordingCommand).RaiseCanExecuteChanged();
                }
            }
        }

        public bool RecordAllInputs
        {
            get { return _recordAllInputs; }
            set { SetProperty(ref _recordAllInputs, value); }
        }

        public int NumberRecordedEvents => _takReplayListener.NumEvents;

        public int NumberRecordedMapItemEvents => _takReplayListener.NumMapItems;

        public int NumberRecordedChatMessages => _takReplayListener.NumChatMessages;

        /// <summary>
        /// Measured against _recordingStartTime, which is set from the listener in
        /// OnRecordingStarted; it is refreshed by OnTick.
        /// </summary>
        public TimeSpan ElapsedTimeRecording => DateTime.UtcNow - _recordingStartTime;

        public string SelectedServerUri
        {
            get { return _selectedServerUri; }
            set { SetProperty(ref _selectedServerUri, value); }
        }

        public bool CanDownload
        {
            get { return _canDownload; }
            set { SetProperty(ref _canDownload, value); }
        }

        public ImageSource SelectedAreaIcon
        {
            get { return _selectedAreaIcon; }
            set { SetProperty(ref _selectedAreaIcon, value); }
        }

        public string SelectedAreaCenter
        {
            get { return _selectedAreaCenter; }
            set { SetProperty(ref _selectedAreaCenter, value); }
        }

        public DateTime DownloadStartTime
        {
            get { return _downloadStartTime; }
            set
            {
                // Both derived properties depend on the two times, so they are re-notified
                // whenever either time changes.
                if (SetProperty(ref _downloadStartTime, value))
                {
                    NotifyPropertyChanged(nameof(DownloadTimeSpan));
                    NotifyPropertyChanged(nameof(DownloadTimeSpanErrorMessage));
                }
            }
        }

        public DateTime DownloadEndTime
        {
            get { return _downloadEndTime; }
            set
            {
                if (SetProperty(ref _downloadEndTime, value))
                {
                    NotifyPropertyChanged(nameof(DownloadTimeSpan));
                    NotifyPropertyChanged(nameof(DownloadTimeSpanErrorMessage));
                }
            }
        }

        public string DownloadTimeSpan
        {
            get
            {
                var timeSpan = DownloadEndTime - DownloadStartTime;
                // Whole hours plus minutes, with hours allowed past 24. For example, 2 h 5 min
                // gives "2:05" and 26 h 30 min gives "26:30".
                return (int)timeSpan.TotalHours + timeSpan.ToString("\\:mm");
            }
        }

        public string DownloadTimeSpanErrorMessage
        {
            get
            {
                // Reading this getter also sets CanDownload, so the download button updates
                // whenever the binding reads the message. A span of exactly 24 hours is allowed,
                // while 24 h 1 min is not. The 24-hour check comes first, and an equal or reversed
                // range fails the second check.
                if (DownloadEndTime - DownloadStartTime > TimeSpan.FromHours(24))
                {
                    CanDownload = false;
                    return Properties.Resources.DownloadRange24HoursOrLess;
                }
                if (DownloadStartTime >= DownloadEndTime)
                {
                    CanDownload = false;
                    return Properties.Resources.DownloadRangeMustBePositive;
                }
                else
                {
                    // A valid range still needs a server URI before downloading is allowed.
                    CanDownload = !String.IsNullOrEmpty(SelectedServerUri);
                    return String.Empty;
                }
            }
        }

        public IList<IAreaSelectionOption> AreaSelectionOptions { get; }

        public IEnumerable<ITakReplayCreationOption> CreateReplayOptions { get; }

        public ObservableCollection<ConnectionViewModel> Connections => _connections;

        public ObservableCollection<TakReplayDatabaseViewModel> ReplayDatabases => _viewModels;

        public ICommand CreateLocalRecordingCommand { get; private set; }

        public ICommand CreateServerRecordingCommand { get; private set; }

        public ICommand SelectServerUriCommand { get; private set; }

        public ICommand DownloadServerRecordingCommand { get; private set; }

        public ICommand StartRecordingCommand { get; private set; }

        public ICommand StopRecordingCommand { get; private set; }

        public ICommand CancelRecordingCommand { get; private set; }

        public ICommand SelectAreaCommand { get; private set; }

        public ICommand ResetAreaCommand { get; private set; }

        public ICommand ReplayCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public ICommand OpenFolderCommand { get; private set; }

        public ICommand OpenSettingsCommand { get; private set; }

        protected override void OnActivated()
        {
            base.OnActivated();

            // A recording may already be running when the pane is activated, for example after one
            // was started from the toolbar button. The pane then restores the recording view,
            // counters and timer. The handler is removed before it is added so that it is never
            // attached twice.
            if (_takReplayListener.IsRecording)
            {
                NotifyPropertyChanged(nameof(NumberRecordedEvents));
                NotifyPropertyChanged(nameof(NumberRecordedMapItemEvents));
                NotifyPropertyChanged(nameof(NumberRecordedChatMessages));
                _dispatchTimer.Start();
                State = RecorderState.Recording;
                _takReplayListener.EventRecorded -= OnEventRecorded;
                _takReplayListener.EventRecorded += OnEventRecorded;
            }
        }

        internal void CloseAll()
        {
            // Every database is closed before the list is emptied and the pane hidden.
            foreach (var viewModel in _viewModels)
                viewModel.Database.Close();

            _viewModels.Clear();

            Hide();
        }

        private bool CanCreateRecording()
        {
            // Creation can start only from the list view while nothing is recording.
            return State == RecorderState.Listing
                && !_takReplayListener.IsRecording;
        }

        private bool CanReplayRecording(TakReplayDatabaseViewModel arg)
        {
            return !_takReplayListener.IsRecording;
        }

        private void CreateLocalRecording()
        {
            State = RecorderState.CreateLocal;

            ResetArea();

            // The internal connection always comes first. It is followed by each streaming
            // connection and each input connection not used for generic data.
            Connections.Clear();
            Connections.Add(new InternalConnectionViewModel());

            foreach (var streamingConnection in _communicationService.GetStreamingConnections())
                Connections.Add(new StreamingConnectionViewModel(streamingConnection));

            foreach (var inputConnection in _communicationService.GetInputConnections())
            {
                if (!inputConnection.ForGenericData)
                    Connections.Add(new InputConnectionViewModel(inputConnection));
            }
        }

        private void CreateServerRecording()
        {
            State = RecorderState.CreateServer;

            ResetArea();

            // Defaults to the first streaming connection. With none, any earlier SelectedServerUri
            // stays.
            var firstConnection = _communicationService.GetStreamingConnections().FirstOrDefault();
            if (firstConnection != null)
                SelectedServerUri = firstConnection.Uri.OriginalString;

            CanDownload = !String.IsNullOrEmpty(SelectedServerUri);
            DownloadEndTime = DateTime.UtcNow;
            // The default window is the last two hours, in UTC. Setting the start last triggers
            // the range check against the new end.
            DownloadStartTime = DownloadEndTime - TimeSpan.FromHours(2);
        }

        private void SelectServerUri()
        {
            var connections = _communicationService.GetStreamingConnections().ToList();

            var selector = new ServerSelector { DataContext = connections };
            selector.Show();

            // SelectedIndex is read when Show returns; a negative index keeps the current URI.
            if (selector.SelectedIndex >= 0)
                SelectedServerUri = connections[selector.SelectedIndex].Uri.OriginalString;
        }

        private async void DownloadServerRecording()
        {
            var prompt = new DatabaseNamePrompt();

            var fileName = prompt.Show();
            // A cancelled name prompt returns to the list without downloading.
            if (fileName == null)
            {
                State = RecorderState.Listing;
                return;
            }

            var progress = new ProgressNotifier(true) { Message = Properties.Resources.DownloadingHistory };
            _statusIndicator.AddProgressNotifier(progress);

            State = RecorderState.Downloading;

            Envelope envelope = null;
            if (_selectedArea != null)
            {
                // The chosen shape's points are added as longitude for X and latitude for Y. The
                // envelope of that line becomes the download's bounding box.
                var lineString = new LineString(atakmap.cpp_cli.feature.Geometry.Dimension._2D);
                if (_selectedArea is Polyline polyline)
                {
                    foreach (var p in polyline.Points)
                        lineString.addPoint(p.Longitude, p.Latitude);
                }
                else if (_selectedArea is Rectangle rectangle)
                {
                    foreach (var p in MapItemUtils.GetBoundaryPoints(rectangle))
                        lineString.addPoint(p.Longitude, p.Latitude);
                }

                envelope = lineString.getEnvelope();

                // The on-map selection is cancelled once its bounds have been taken.
                _areaSelectionOption?.CancelSelection();
            }

            var database = await _serverRecordingOption.CreateDatabaseAsync(new Uri(SelectedServerUri), DownloadStartTime, DownloadEndTime, fileName, envelope);
            // Same rule as at load time: a recording with one event or fewer is not listed, and
            // its file is closed.
            if (database != null && database.GetCount() > 1)
            {
                _viewModels.Add(new TakReplayDatabaseViewModel(database));  
            }
            else
                database?.Close();

            // The state returns to the list and the progress notifier is removed whether or not a
            // database was produced.
            State = RecorderState.Listing;
            _statusIndicator.RemoveProgressNotifier(progress);
        }
            
        /// <summary>
        /// Only the endpoints of checked connections are passed to the listener; with RecordAllInputs
        /// none are, so every source is recorded. State changes to Recording only when the listener
        /// raises RecordingStarted.
        /// </summary>
        private void StartRecording()
        {
            var connectionStrings = new List<string>();
            foreach (var connection in Connections)
            {
                // With RecordAllInputs set, the list stays empty even if connections are checked.
                if (connection.Selected && !RecordAllInputs)
                    connectionStrings.Add(connection.Endpoint);
            }

            var prompt = new DatabaseNamePrompt();

            var fileName = prompt.Show();
            if (fileName == null)
            {
                // Cancelling the name prompt leaves nothing started and returns to the list.
                State = RecorderState.Listing;
                return;
            }

            _takReplayListener.StartAsync(fileName, _selectedArea, connectionStrings);

            // The area is finalized only after the listener has been given it.
            if (_selectedArea != null && _areaSelectionOption != null)
                _areaSelectionOption.FinalizeSelection();

            NotifyPropertyChanged(nameof(NumberRecordedEvents));
            NotifyPropertyChanged(nameof(NumberRecordedMapItemEvents));
            NotifyPropertyChanged(nameof(NumberRecordedChatMessages));
        }

        private void StopRecording()
        {
            // The state does not change here; it returns to Listing when the listener raises
            // RecordingStopped.
            _dispatchTimer.Stop();
            _takReplayListener.Stop();
            ResetArea();
        }

        private void OnStopButtonClicked(object sender, HandledEventArgs e)
        {
            e.Handled = true;

            StopRecording();
        }

        private void CancelRecording()
        {
            // Leaves the creation form without starting anything and clears any picked area.
            State = RecorderState.Listing;
            ResetArea();
        }

        /// <summary>
        /// IsSelectingArea stays true after the await; only ResetArea clears it. AreaChanged is
        /// only subscribed when an area was returned, and only on the option last chosen.
        /// </summary>
        private async void SelectArea(IAreaSelectionOption areaSelectionOption)
        {
            IsSelectingArea = true;
            // The previous option is detached first, so only the option chosen last can update the
            // area through OnAreaChanged.
            if (_areaSelectionOption != null)
                _areaSelectionOption.AreaChanged -= OnAreaChanged;
            _areaSelectionOption = areaSelectionOption;
            _selectedArea = await _areaSelectionOption.SelectAreaAsync();
            if (_selectedArea != null)
            {
                IsAreaSelected = true;
                _areaSelectionOption.AreaChanged += OnAreaChanged;
                UpdateSelectedArea();
            }
        }

        private void OnAreaChanged(object sender, VectorMapItemBase e)
        {
            // A null area clears the stored area but leaves the shown center unchanged.
            _selectedArea = e;

            if (_selectedArea != null)
                UpdateSelectedArea();
        }

        private void UpdateSelectedArea()
        {
            // The fill is made transparent on each update.
            _selectedArea.FillColor = System.Drawing.Color.Transparent;

            if (_selectedArea is Rectangle rectangle)
                _selectedArea = rectangle;

            // Only a Polyline gets a formatted center position; any other shape clears it.
            if (_selectedArea is Polyline polyline)
            {
                SelectedAreaCenter = UnitFormatter.FormatPosition(polyline.Center);
            }
            else
            {
                SelectedAreaCenter = string.Empty;
            }
        }

        private void ResetArea()
        {
            IsSelectingArea = false;
            IsAreaSelected = false;

            // The option is unsubscribed before its selection is cancelled, then every area field
            // and flag is cleared. Callers use this on create, stop and cancel so that no stale
            // area carries into the next recording or download.
            if (_areaSelectionOption != null)
                _areaSelectionOption.AreaChanged -= OnAreaChanged;
            _areaSelectionOption?.CancelSelection();

            _selectedArea = null;
            SelectedAreaIcon = null;
            SelectedAreaCenter = string.Empty;
        }

        private void Replay(TakReplayDatabaseViewModel viewModel)
        {
            // The chosen recording is handed to the timeline pane, if one is found, and that pane
            // is activated. This pane is hidden either way.
            if (_dockingManager.GetDockPane("TakReplay_DockPanes_TakReplayTimelineDockPane") is TakReplayTimelineDockPane pane)
            {
                pane.SelectedViewModel = viewModel;
                pane.Activate();
            }

            Hide();
        }

        private void Delete(TakReplayDatabaseViewModel viewModel)
        {
            // The database is closed before its file is deleted. An IOException from the delete is
            // ignored, and the entry is removed from the list either way.
            viewModel.Database.Close();

            try
            {
                File.Delete(viewModel.Database.FilePath);
            }
            catch (IOException) { }

            _viewModels.Remove(viewModel);
        }

        private void OpenFolder()
        {
            // Opens the recordings directory from the preferences in Windows Explorer.
            System.Diagnostics.Process.Start("explorer.exe", _preferences.DatabaseDirectory);
        }

        private void OpenSettings()
        {
            _messageHub.Publish(new ShowPreferenceMessage(_preferences));
        }

        private void OnEventRecorded(object sender, EventArgs e)
        {
            // Re-reads the listener's three counters so that bound counts update after each
            // recorded event.
            NotifyPropertyChanged(nameof(NumberRecordedEvents));
            NotifyPropertyChanged(nameof(NumberRecordedMapItemEvents));
            NotifyPropertyChanged(nameof(NumberRecordedChatMessages));
        }

        private void OnTick(object sender, EventArgs e)
        {
            NotifyPropertyChanged(nameof(ElapsedTimeRecording));
        }

        /// <summary>
        /// Subscribing here, not in StartRecording, also covers recordings started outside this
        /// pane. A resume raises this again, so any earlier subscription is dropped first.
        /// </summary>
        private void OnRecordingStarted(object sender, EventArgs e)
        {
            _takReplayListener.EventRecorded -= OnEventRecorded;
            _takReplayListener.EventRecorded += OnEventRecorded;

            State = RecorderState.Recording;

            // The elapsed time counts from the listener's start time, not from the moment this
            // handler runs.
            _recordingStartTime = _takReplayListener.StartTime;

            NotifyPropertyChanged(nameof(ElapsedTimeRecording));

            _dispatchTimer.Start();

            OnRecordingStateChanged();
        }

        private void OnRecordingStopped(object sender, RecordingEventArgs e)
        {
            // Returning to Listing also re-enables the create commands through the State setter.
            State = RecorderState.Listing;

            _takReplayListener.EventRecorded -= OnEventRecorded;

            // Raised on the listener's worker thread; null when fewer than two events were stored.
            if (e.TakReplayDatabase != null)
                Dispatch(() => _viewModels.Add(new TakReplayDatabaseViewModel(e.TakReplayDatabase)));

            OnRecordingStateChanged();
        }

        private void OnRecordingStateChanged()
        {
            ((DelegateCommandBase)ReplayCommand).RaiseCanExecuteChanged();
            ((DelegateCommandBase)CreateLocalRecordingCommand).RaiseCanExecuteChanged();
            ((DelegateCommandBase)CreateServerRecordingCommand).RaiseCanExecuteChanged();
        }

        private void ResetDatabases()
        {
            _viewModels.Clear();

            // The directory is created if needed, so a first run shows an empty list rather than
            // failing.
            if (!Directory.Exists(_preferences.DatabaseDirectory))
                Directory.CreateDirectory(_preferences.DatabaseDirectory);

            foreach (var file in Directory.EnumerateFiles(_preferences.DatabaseDirectory, "*.cpr"))
            {
                var extension = Path.GetExtension(file);
                // The extension is checked again because a three-letter "*.cpr" pattern can also
                // match longer extensions such as ".cprx".
                if (extension != ".cpr")
                    continue;

                var fileName = Path.GetFileName(file);

                // current.cpr is skipped and never listed or deleted.
                if (fileName == "current.cpr")
                    continue;

                var database = new TakReplayDatabase(fileName);
                // A recording with one event or fewer is closed and its file deleted. A file that
                // cannot be deleted is left in place, and in both cases the recording is not
                // listed.
                if (database.GetCount() <= 1)
                {
                    database.Close();
                    try
                    {
                        File.Delete(file);
                    }
                    catch (IOException) { }
                    continue;
                }
                _viewModels.Add(new TakReplayDatabaseViewModel(database));
            }
        }
    }
}
