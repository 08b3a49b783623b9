/*
 * Plays back a recorded stream of map and chat events against the live map from a bottom dock
 * pane. UpdateTimeline loads the selected database's events, pads the start and end times, and
 * builds an OxyPlot column chart of event density. A 100 ms DispatcherTimer moves PlayerTime by
 * 100 ms × speed, and seeks go through UpdatePlayerTime. Both call ReplayEvents, which moves the
 * _eventIdx cursor across the crossed interval and pushes one batch (uid to event index and
 * direction) onto _replayQueue. A background worker started on activation pops those batches and
 * calls ReplayEvent, which re-sends CoT XML tagged with the replay service URI, toggles item
 * visibility, and adds or removes chat messages. While playing, messages from any other service
 * are marked handled; closing the pane resets replayed uids on the map and restarts dead
 * reckoning.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using RangeBearing.Services;
using TAKEngine.Core;
using TakReplay.Models;
using TakReplay.Preferences;
using TakReplay.Services;
using TakReplay.ViewModels;
using TakReplay.Views;
using WinTak.Common.CoT;
using WinTak.Common.Coords;
using WinTak.Common.Messaging;
using WinTak.Common.Services;
using WinTak.Common.Utils;
using WinTak.CursorOnTarget.Services;
using WinTak.Framework;
using WinTak.Framework.Docking;
using WinTak.Framework.Docking.Attributes;
using WinTak.Framework.Messaging;
using WinTak.Graphics;
using WinTak.Overlays.Services;
using WinTak.Overlays.ViewModels;
using Resources = TakReplay.Properties.Resources;

namespace TakReplay.DockPanes
{
    /// <summary>
    /// Registers the pane for the bottom dock area with a preferred height of 200 and
    /// TakReplayTimelineView as its content.
    /// </summary>
    [DockPane(
        Id,
        "TAK Replay Timeline",
        DockLocation = DockLocation.Bottom,
        PreferredHeight = 200,
        Content = typeof(TakReplayTimelineView))]
    internal class TakReplayTimelineDockPane : DockPane
    {
        /// <summary>
        /// Raised from the SelectedViewModel setter once a new, non-null database has been applied.
        /// </summary>
        internal event EventHandler Reseted;

        /// <summary>
        /// Docking id under which the attribute registers this pane; the other replay panes are
        /// likewise looked up by their string ids.
        /// </summary>
        internal const string Id = "TakReplay_DockPanes_TakReplayTimelineDockPane";

        /// <summary>
        /// Positions equal to this point are treated as having no location and are never added to
        /// the pan set.
        /// </summary>
        private readonly TAKEngine.Core.GeoPoint _zeroPoint = new TAKEngine.Core.GeoPoint(0.0, 0.0);

        /// <summary>
        /// Signed playback multiplier: 1, 2, 4 … 64 plays forward and -1, -2 … -64 plays backward.
        /// FastForward and Rewind step between 1 and -1 directly, so the value is never 0.
        /// </summary>
        private int _speed = 1;

        /// <summary>
        /// Last known position of each visible replayed CoT item, keyed by uid; the whole set is
        /// published when the map is framed.
        /// </summary>
        private Dictionary<string, TAKEngine.Core.GeoPoint> _mapEventPositions =
            new Dictionary<string, TAKEngine.Core.GeoPoint>();

        private TakReplayDatabaseViewModel _selectedViewModel;

        /// <summary>
        /// Work passed from the UI thread (ReplayEvents) to the worker thread (ReplayThread). Each
        /// batch maps a uid to the index of the event to apply and whether it is applied as a
        /// rewind.
        /// </summary>
        private ConcurrentStack<Dictionary<string, Tuple<int, bool>>> _replayQueue =
            new ConcurrentStack<Dictionary<string, Tuple<int, bool>>>();

        /// <summary>
        /// The scans in ReplayEvents and UpdateTimeline treat this list as ordered by Time; null
        /// when the recording has fewer than two events.
        /// </summary>
        private IList<EventRecord> _events;

        /// <summary>
        /// Replay cursor into _events. After a forward scan it rests on the first event at or after
        /// the player time; after a backward scan, on the last event at or before it.
        /// </summary>
        private int _eventIdx;

        private DateTime _startTime;

        private DateTime _endTime;

        private DateTime _playerTime;

        private TimeSpan _timeSpan;

        private bool _isPlaying;

        /// <summary>
        /// Set by the first OnActivated call and cleared in OnClosed; the worker loop runs only
        /// while it is true.
        /// </summary>
        private bool _opened;

        private bool _showChatMessageHistory;

        private bool _isLoading;

        private ObservableCollection<ChatMessage> _messageHistory = new ObservableCollection<ChatMessage>();

        private PlotModel _plot;

        private LinearAxis _leftAxis;

        private CategoryAxis _bottomAxis;

        private ColumnSeries _barSeries;

        private DispatcherTimer _playTimer;

        private Thread _worker;

        private ObservableCollection<ColumnItem> _barItems;

        private IDictionary<string, MapItem> _mapObjects = new Dictionary<string, MapItem>();

        private TakReplayChatHistoryDockPane _chatHistoryDockPane;

        private readonly ITakReplayListener _takReplayListener;

        private readonly ICotMessageSender _messageSender;

        private readonly IDeadReckoningService _deadReckoningService;

        private readonly IMapItemFinderService _mapObjectFinderService;

        private readonly IMapObjectItemManager _mapObjectItemManager;

        private readonly ITakReplayPreferences _takReplayPreferences;

        private readonly IMessageHub _messageHub;

        private readonly IDockingManager _dockingManager;

        private readonly ILogger _logger;

        [ImportingConstructor]
        public TakReplayTimelineDockPane(
            ITakReplayListener takReplayListener,
            ICotMessageSender messageSender,
            ICotMessageReceiver messageReceiver,
            IDeadReckoningService deadReckoningService,
            IMapItemFinderService mapObjectFinderService,
            IMapObjectItemManager mapObjectItemManager,
            ITakReplayPreferences takReplayPreferences,
            IMessageHub messageHub,
            IDockingManager dockingManager,
            ILogger logger)
        {
            _takReplayListener = takReplayListener;
            _messageSender = messageSender;
            _deadReckoningService = deadReckoningService;
            _mapObjectFinderService = mapObjectFinderService;
            _mapObjectItemManager = mapObjectItemManager;
            _takReplayPreferences = takReplayPreferences;
            _messageHub = messageHub;
            _dockingManager = dockingManager;
            _logger = logger;

            // The preview handler runs for every incoming CoT message, but it filters only while
            // IsPlaying is true.
            messageReceiver.PreviewMessageReceived += OnPreviewMessageReceived;
            _playTimer = new DispatcherTimer();
            // Matches the 100 ms × _speed step in OnTick, so at speed 1 recorded time advances at
            // the timer's rate.
            _playTimer.Interval = TimeSpan.FromMilliseconds(100.0);
            _playTimer.Tick += OnTick;
            PlayCommand = new DelegateCommand(Play);
            PauseCommand = new DelegateCommand(Pause);
            FastForwardCommand = new DelegateCommand(FastForward);
            RewindCommand = new DelegateCommand(Rewind);
            OpenChatWindowCommand = new DelegateCommand(OpenChatWindow);
        }

        public TakReplayTimelineView View { get; internal set; }

        public TakReplayDatabaseViewModel SelectedViewModel
        {
            get => _selectedViewModel;
            set
            {
                // Nothing happens when the value is unchanged or null. OnClosed sets it to null,
                // so reselecting the same database afterwards counts as a change and reloads.
                if (!SetProperty(ref _selectedViewModel, value) || _selectedViewModel == null)
                    return;
                Caption = string.Format(Resources.CotReplayTimeline, _selectedViewModel.Name);
                // UpdateTimeline is async void, so Reseted can be raised before the events have
                // finished loading.
                UpdateTimeline();
                Reseted?.Invoke(this, EventArgs.Empty);
            }
        }

        public PlotModel Model
        {
            get => _plot;
            private set => SetProperty(ref _plot, value);
        }

        public LinearAxis LeftAxis
        {
            get => _leftAxis;
            set => SetProperty(ref _leftAxis, value);
        }

        public CategoryAxis BottomAxis
        {
            get => _bottomAxis;
            set => SetProperty(ref _bottomAxis, value);
        }

        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                if (!SetProperty(ref _startTime, value))
                    return;
                // ElapsedTime is derived from StartTime, so its binding is refreshed here as well.
                NotifyPropertyChanged(nameof(ElapsedTime));
            }
        }

        public DateTime EndTime
        {
            get => _endTime;
            set => SetProperty(ref _endTime, value);
        }

        public DateTime PlayerTime
        {
            get => _playerTime;
            set
            {
                // Example: StartTime 10:00:00, TimeSpan 10 s, PlayerTime 10:00:02.5 gives 2500 /
                // 10000 = 0.25 as the cursor fraction passed to the view.
                if (!SetProperty(ref _playerTime, value) || View == null)
                    return;
                var timeSpan = PlayerTime - StartTime;
                double percentProgress = timeSpan.TotalMilliseconds / TimeSpan.TotalMilliseconds;
                View.UpdateCursorPosition(percentProgress);
                NotifyPropertyChanged(nameof(ElapsedTime));
            }
        }

        public TimeSpan ElapsedTime => PlayerTime - StartTime;

        public TimeSpan TimeSpan
        {
            get => _timeSpan;
            set => SetProperty(ref _timeSpan, value);
        }

        public bool IsPlaying
        {
            get => _isPlaying;
            set => SetProperty(ref _isPlaying, value);
        }

        public bool ShowChatMessageHistory
        {
            get => _showChatMessageHistory;
            set
            {
                if (!SetProperty(ref _showChatMessageHistory, value) || View == null)
                    return;
                // Turning the inline history off also hides the separate chat history pane if it
                // is open.
                if (!_showChatMessageHistory && _chatHistoryDockPane != null && _chatHistoryDockPane.IsOpen)
                    _chatHistoryDockPane.Hide();
                // After a 500 ms wait, the cursor is placed again from the current progress so
                // that its position reflects the view after the change.
                DispatchAsync(async () =>
                {
                    await Task.Delay(500);
                    TimeSpan timeSpan = PlayerTime - StartTime;
                    double percentProgress = timeSpan.TotalMilliseconds / TimeSpan.TotalMilliseconds;
                    View.UpdateCursorPosition(percentProgress);
                });
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public bool PanToMapEvents
        {
            // Backed by the preferences service rather than a field, so the setter notifies on
            // every assignment, even an unchanged one.
            get => _takReplayPreferences.PanToMapEvents;
            set
            {
                _takReplayPreferences.PanToMapEvents = value;
                NotifyPropertyChanged(nameof(PanToMapEvents));
            }
        }

        public string PlaySpeed => string.Format(Resources.PlaySpeed, _speed);

        public ObservableCollection<ChatMessage> MessageHistory => _messageHistory;

        public ICommand PlayCommand { get; private set; }

        public ICommand PauseCommand { get; private set; }

        public ICommand FastForwardCommand { get; private set; }

        public ICommand RewindCommand { get; private set; }

        public ICommand OpenChatWindowCommand { get; private set; }

        /// <summary>
        /// Seeks from a fraction in the range 0 to 1, e.g. 0.5 of a 10 s span gives StartTime + 5
        /// s. Playback is paused first. The field is written directly, so the PlayerTime setter
        /// does not move the view cursor again. ReplayEvents then picks the direction by comparing
        /// the old time with the new one.
        /// </summary>
        internal void UpdatePlayerTime(double percentProgress)
        {
            Pause();
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(TimeSpan.TotalMilliseconds * percentProgress);
            DateTime previousTime = _playerTime;
            DateTime playerTime = StartTime + timeSpan;
            _playerTime = playerTime;
            NotifyPropertyChanged(nameof(PlayerTime));
            NotifyPropertyChanged(nameof(ElapsedTime));
            ReplayEvents(previousTime, playerTime);
        }

        /// <summary>
        /// The setup runs once per open. Dead reckoning is stopped while replaying and restarted in
        /// OnClosed.
        /// </summary>
        protected override async void OnActivated()
        {
            base.OnActivated();
            if (_opened)
                return;
            _opened = true;
            NotifyPropertyChanged(nameof(PanToMapEvents));
            StartReplayThread();
            _deadReckoningService.Shutdown();

            await _takReplayListener.ClearMapAsync();
            // Runs only after ClearMapAsync has finished, so the clearing does not remove the
            // items it shows.
            PlayInitialItems();
        }

        /// <summary>
        /// Order matters here: the map is reset with the uids from _events before SelectedViewModel
        /// is cleared.
        /// </summary>
        protected override async void OnClosed()
        {
            base.OnClosed();
            Pause();
            if (_chatHistoryDockPane != null && _chatHistoryDockPane.IsOpen)
                _chatHistoryDockPane.Hide();
            IDockPane dockPane = _dockingManager.GetDockPane("TakReplay_DockPanes_TakReplayDockPane");
            if (dockPane != null)
                dockPane.Activate();
            _deadReckoningService.Startup();
            var uidsToReset = await GetUidsToResetAsync();
            await _takReplayListener.ResetMapAsync(uidsToReset);

            // With the flag cleared, the worker's loop condition fails at its next check.
            _opened = false;
            if (_worker != null && _worker.IsAlive)
            {
                _worker.Abort();
                _worker = null;
            }

            // Drops cached map items, since ones looked up for this recording may be disposed by
            // the reset.
            _mapObjects.Clear();
            SelectedViewModel = null;
        }

        /// <summary>
        /// Collects the distinct uids of all CoT events, on the thread pool. The result is empty
        /// when no events are loaded.
        /// </summary>
        private Task<ICollection<string>> GetUidsToResetAsync()
        {
            return Task.Run(() =>
            {
                ICollection<string> ret = new HashSet<string>();

                if (_events == null || _events.Count < 2) return ret;

                for (int i = _events.Count - 1; i >= 0; i--)
                {
                    var evt = _events[i];

                    if (evt.Type != "cot") continue;

                    if (!ret.Contains(evt.Uid))
                        ret.Add(evt.Uid);
                }

                return ret;
            });
        }

        private void Play()
        {
            IsPlaying = true;
            // Ticks are raised on the UI thread, so OnTick and ReplayEvents run there.
            _playTimer.Start();
        }

        private void Pause()
        {
            IsPlaying = false;
            _playTimer.Stop();
        }

        /// <summary>
        /// Steps the speed along -64 … -2, -1, 1, 2 … 64. Going from -1 to 1 resets the cursor to
        /// 0; the forward scan then skips every event before the current time.
        /// </summary>
        private void FastForward()
        {
            if (_speed >= 64)
                return;
            if (_speed < 0)
            {
                if (_speed == -1)
                {
                    _speed = 1;
                    _eventIdx = 0;
                }
                else
                {
                    _speed = _speed / 2;
                }
            }
            else
            {
                _speed = _speed * 2;
            }

            NotifyPropertyChanged(nameof(PlaySpeed));
        }

        /// <summary>
        /// The mirror of FastForward, stepping toward -64. Going from 1 to -1 moves the cursor to
        /// the last event so the backward scan can start there.
        /// </summary>
        private void Rewind()
        {
            if (_speed <= -64)
                return;
            if (_speed > 0)
            {
                if (_speed == 1)
                {
                    _speed = -1;
                    // The index is clamped again in ReplayEvents. With no events loaded it is -1.
                    _eventIdx = (_events?.Count ?? 0) - 1;
                }
                else
                {
                    _speed = _speed / 2;
                }
            }
            else
            {
                _speed = _speed * 2;
            }

            NotifyPropertyChanged(nameof(PlaySpeed));
        }

        /// <summary>
        /// Gives the chat pane this timeline as its source and turns off the inline history, so
        /// chat is shown in one place only.
        /// </summary>
        private void OpenChatWindow()
        {
            _chatHistoryDockPane =
                _dockingManager.GetDockPane("TakReplay_DockPanes_TakReplayChatHistoryDockPane") as
                    TakReplayChatHistoryDockPane;
            if (_chatHistoryDockPane == null)
                return;
            ShowChatMessageHistory = false;
            _chatHistoryDockPane.Timeline = this;
            _chatHistoryDockPane.Activate();
        }

        private void OnPreviewMessageReceived(object sender, CoTMessageArgument args)
        {
            if (!IsPlaying)
                return;
            // Replayed messages carry Constants.ReplayUri (see ReplayEvent) and pass; any other
            // message, including one with no ServiceUri, is marked handled.
            if (args.ServiceUri == null || args.ServiceUri != Constants.ReplayUri)
                args.Handled = true;
        }

        private void OnTick(object sender, EventArgs args)
        {
            // Example: at speed -4 each tick moves back 400 ms. Reaching either end clamps the
            // time to that end and pauses playback.
            DateTime playerTime = PlayerTime + System.TimeSpan.FromMilliseconds(100 * _speed);
            if (playerTime >= EndTime)
            {
                Pause();
                playerTime = EndTime;
            }
            else if (playerTime <= StartTime)
            {
                Pause();
                playerTime = StartTime;
            }

            // Captured before the setter runs so that ReplayEvents receives the interval crossed
            // by this tick.
            DateTime previousTime = PlayerTime;
            PlayerTime = playerTime;
            ReplayEvents(previousTime, playerTime);
        }

        /// <summary>
        /// Applies the database's initial events directly on the UI thread rather than through the
        /// queue. Each item found is made visible, and the map is framed around all their positions
        /// when panning is enabled.
        /// </summary>
        private void PlayInitialItems()
        {
            IList<EventRecord> initialEvents = SelectedViewModel.Database.GetInitialEvents();
            if (initialEvents == null)
                return;
            List<TAKEngine.Core.GeoPoint> geoPointList = new List<TAKEngine.Core.GeoPoint>();
            foreach (EventRecord eventRecord in initialEvents)
            {
                ReplayEvent(eventRecord, false);
                MapItem mapObject = GetMapObject(eventRecord.Uid);
                if (mapObject == null)
                    continue;
                mapObject.Visible = true;
                geoPointList.Add(mapObject.GetObjectPosition());
            }

            if (!PanToMapEvents)
                return;
            _messageHub.Publish(new FocusMapMessage(geoPointList));
        }

        private void ReplayEvents(DateTime previousTime, DateTime playerTime)
        {
            // A recording of one event or fewer has no events loaded, so there is nothing to replay.
            if (_events == null)
                return;
            // Keyed by uid, so each item gets one event per batch. Forward, later events overwrite
            // earlier ones, and the newest state wins. Backward, the scan runs downward, so the
            // earliest event in the range wins, and its previous event gives the state before the
            // range.
            Dictionary<string, Tuple<int, bool>> dictionary = new Dictionary<string, Tuple<int, bool>>();
            // Backward covers (playerTime, previousTime]; e.g. events at 1, 2, 3, 4 s with a move
            // from 3.5 s to 1.5 s collect the events at 3 s and 2 s and stop at 1 s.
            if (playerTime < previousTime)
            {
                _eventIdx = Math.Min(_eventIdx, _events.Count - 1);
                while (_eventIdx >= 0)
                {
                    if (_events[_eventIdx].Time > previousTime)
                    {
                        --_eventIdx;
                    }
                    else
                    {
                        if (_events[_eventIdx].Time <= playerTime)
                            break;
                        dictionary[_events[_eventIdx].Uid] = new Tuple<int, bool>(_eventIdx, true);
                        --_eventIdx;
                    }
                }
            }
            else
            {
                // Forward covers [previousTime, playerTime); moving from 1.5 s to 3.5 s over the
                // same events skips 1 s, collects 2 s and 3 s, and stops at 4 s.
                _eventIdx = Math.Max(_eventIdx, 0);
                while (_eventIdx < _events.Count)
                {
                    if (_events[_eventIdx].Time < previousTime)
                    {
                        ++_eventIdx;
                    }
                    else
                    {
                        if (_events[_eventIdx].Time >= playerTime)
                            break;
                        dictionary[_events[_eventIdx].Uid] = new Tuple<int, bool>(_eventIdx, false);
                        ++_eventIdx;
                    }
                }
            }

            if (dictionary.Count <= 0)
                return;
            _replayQueue.Push(dictionary);
        }

        /// <summary>
        /// Applies one event, forward or as an undo. For CoT, the message to send is this event's
        /// own, or on rewind the uid's previous message. For chat, a message is appended, or on
        /// rewind the matching one is removed.
        /// </summary>
        private void ReplayEvent(EventRecord eventRecord, bool rewind)
        {
            ChatMessage chatMessage;
            if (eventRecord.Type == "cot")
            {
                MapItem mapItem = GetMapObject(eventRecord.Uid);
                string message = eventRecord.Message;
                // Before hiding, the item's current visibility is saved under
                // "replayVisibilityState" unless a saved one is still there. IsItemUserVisible
                // reads it back when the item reappears.
                if (rewind && eventRecord.PreviousEventIndex == -1 || !rewind && message == "DELETE")
                {
                    if (mapItem != null)
                    {
                        if (!mapItem.Properties.ContainsKey("replayVisibilityState"))
                            mapItem.Properties.Add("replayVisibilityState", mapItem.Visible);
                        mapItem.Visible = false;
                        if (_mapEventPositions.ContainsKey(eventRecord.Uid))
                            _mapEventPositions.Remove(eventRecord.Uid);
                    }

                    return;
                }

                // Undoing an event means restoring the state from the uid's previous event, so
                // that message is used in its place.
                if (rewind && eventRecord.PreviousEventIndex >= 0)
                    message = _events[eventRecord.PreviousEventIndex].Message;
                // An undo that lands on an earlier DELETE hides the item without saving its
                // visibility.
                if (message == "DELETE")
                {
                    if (mapItem != null)
                    {
                        mapItem.Visible = false;
                        if (_mapEventPositions.ContainsKey(eventRecord.Uid))
                            _mapEventPositions.Remove(eventRecord.Uid);
                    }

                    return;
                }

                if (mapItem != null)
                {
                    // For the uid's first event, an item the listener reports as hidden at start
                    // is shown. Otherwise the user's visibility is restored and the saved state is
                    // dropped.
                    if (eventRecord.PreviousEventIndex == -1)
                    {
                        if (_takReplayListener.WasItemHiddenOnStart(eventRecord.Uid))
                        {
                            mapItem.Visible = true;
                        }
                        else
                        {
                            mapItem.Visible = IsItemUserVisible(mapItem);
                            mapItem.Properties.Remove("replayVisibilityState");
                        }
                    }
                    else if (IsItemUserVisible(mapItem))
                    {
                        mapItem.Visible = true;
                        mapItem.Properties.Remove("replayVisibilityState");
                    }
                }

                try
                {
                    // The ReplayUri tag lets the message through OnPreviewMessageReceived during
                    // playback. A parse or send failure is logged, and the position update below
                    // still runs.
                    CoTMessageArgument cotMessageArgs =
                        new CoTMessageArgument(CotEvent.Parse(message)) {ServiceUri = Constants.ReplayUri};
                    _messageSender.Process(cotMessageArgs);
                }
                catch (Exception ex)
                {
                    _logger.Error("TAK Replay:Error Loading Cot XML", ex);
                }

                if (mapItem == null)
                    return;
                TAKEngine.Core.GeoPoint point;
                // Items without a position, or at 0,0, do not change the pan set.
                if ((point = mapItem.GetObjectPosition()) == null ||
                    GeoPointHelper.CompareLatLon(point, _zeroPoint))
                    return;
                // Hidden items leave the pan set, so framing covers only visible replayed items.
                if (mapItem.Visible)
                    _mapEventPositions[eventRecord.Uid] = point;
                else
                    _mapEventPositions.Remove(eventRecord.Uid);
                if (!PanToMapEvents)
                    return;
                _messageHub.Publish(new FocusMapMessage(_mapEventPositions.Values));
            }
            else
            {
                // Event types other than "cot" and "chat" are ignored.
                if (eventRecord.Type != "chat")
                    return;
                chatMessage = null;
                try
                {
                    var serializer = new JsonSerializer
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    };
                    using (var reader = new StringReader(eventRecord.Message))
                    {
                        using (var jsonReader = new JsonTextReader(reader))
                        {
                            chatMessage = serializer.Deserialize<ChatMessage>(jsonReader);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("Error deserializing Chat message", ex);
                }

                // A message that fails to deserialize is logged at debug level and skipped.
                if (chatMessage == null)
                    return;
                // ReplayEvent normally runs on the worker thread, and MessageHistory is a bound
                // collection, so it is changed through the dispatcher.
                Dispatch(() =>
                {
                    if (rewind)
                    {
                        // On rewind, the last entry with the same Id is removed; nothing happens
                        // if that message was never added.
                        ChatMessage hist = MessageHistory.LastOrDefault(x => x.Id == chatMessage.Id);
                        if (hist == null)
                            return;
                        MessageHistory.Remove(hist);
                    }
                    else
                        MessageHistory.Add(chatMessage);
                });
            }
        }

        /// <summary>
        /// Items the overlay manager does not know count as visible. Otherwise, visibility saved
        /// before a replay hide takes precedence over the overlay item's current Visible value.
        /// </summary>
        private bool IsItemUserVisible(MapItem mapItem)
        {
            MapObjectItem mapObjectItem = _mapObjectItemManager.FindItem(mapItem.Uid);
            if (mapObjectItem == null)
                return true;
            bool savedVisibility;
            return !mapItem.GetProperty("replayVisibilityState", out savedVisibility) ? mapObjectItem.Visible : savedVisibility;
        }

        private MapItem GetMapObject(string uid)
        {
            MapItem mapObject;
            // Cached entries are fetched again once disposed. Misses are not cached, so a later
            // call retries the lookup.
            if (!_mapObjects.TryGetValue(uid, out mapObject) || mapObject.IsDisposed)
            {
                mapObject = _mapObjectFinderService.GetMapItem(uid);
                if (mapObject != null)
                    _mapObjects[uid] = mapObject;
            }

            return mapObject;
        }

        private void StartReplayThread()
        {
            // At most one live worker is started per pane.
            if (_worker != null && _worker.IsAlive)
                return;
            _worker = new Thread(ReplayThread);
            _worker.Priority = ThreadPriority.Normal;
            _worker.Name = "TakReplayTimeline";
            // A background thread does not keep the process alive if the pane is never closed.
            _worker.IsBackground = true;
            _worker.Start(this);
        }

        /// <summary>
        /// Runs ReplayEvent off the UI thread until the pane closes or a newer worker replaces this
        /// one. The stack is popped newest-first, and replayedUids stops an older batch from
        /// overwriting a uid already replayed in this drain.
        /// </summary>
        private static void ReplayThread(object param)
        {
            var takReplayTimelineDockPane = (TakReplayTimelineDockPane) param;
            while (takReplayTimelineDockPane._opened)
            {
                // A replaced worker sees that it is no longer _worker and exits.
                if (takReplayTimelineDockPane._worker != Thread.CurrentThread)
                    break;
                // Sleeps 100 ms only when the stack is empty, then drains everything queued.
                if (takReplayTimelineDockPane._replayQueue.Count < 1)
                    Thread.Sleep(100);
                HashSet<string> replayedUids = new HashSet<string>();
                Dictionary<string, Tuple<int, bool>> batch;
                while (takReplayTimelineDockPane._replayQueue.TryPop(out batch))
                {
                    foreach (KeyValuePair<string, Tuple<int, bool>> keyValuePair in batch)
                    {
                        if (!replayedUids.Contains(keyValuePair.Key))
                        {
                            Tuple<int, bool> tuple = keyValuePair.Value;
                            // Indexes into the _events list current at that moment.
                            takReplayTimelineDockPane.ReplayEvent(
                                takReplayTimelineDockPane._events[tuple.Item1],
                                tuple.Item2);
                            replayedUids.Add(keyValuePair.Key);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new plot model on every timeline load. The left axis has blank labels and
        /// automatic steps (NaN); the category axis does not pan or zoom, and GapWidth 0 makes the
        /// columns touch.
        /// </summary>
        private void CreateGraph()
        {
            PlotModel plotModel = new PlotModel
            {
                TextColor = OxyColors.White,
                SubtitleColor = OxyColors.White,
                PlotAreaBorderColor = OxyColors.White,
                Background = OxyColors.Transparent
            };
            var leftAxis = new LinearAxis();
            leftAxis.Position = AxisPosition.Left;
            leftAxis.Title = Resources.Events;
            leftAxis.TitleColor = OxyColors.White;
            leftAxis.TickStyle = TickStyle.None;
            leftAxis.LabelFormatter = LabelFormatter;
            leftAxis.AxislineColor = OxyColors.White;
            leftAxis.TicklineColor = OxyColors.Transparent;
            leftAxis.IsZoomEnabled = false;
            leftAxis.IsPanEnabled = false;
            leftAxis.MajorGridlineStyle = LineStyle.Solid;
            leftAxis.MajorGridlineColor = OxyColors.Gray;
            leftAxis.MajorGridlineThickness = 1.0;
            leftAxis.FontSize = 10.0;
            leftAxis.MajorStep = double.NaN;
            _leftAxis = leftAxis;
            CategoryAxis categoryAxis = new CategoryAxis();
            categoryAxis.Position = AxisPosition.Bottom;
            categoryAxis.AxislineColor = OxyColors.White;
            categoryAxis.TicklineColor = OxyColors.Transparent;
            categoryAxis.MajorGridlineStyle = LineStyle.None;
            // Only every 15th column gets a time label; see the label loop in UpdateTimeline.
            categoryAxis.MajorStep = 15.0;
            categoryAxis.GapWidth = 0.0;
            categoryAxis.IsPanEnabled = false;
            categoryAxis.IsZoomEnabled = false;
            _bottomAxis = categoryAxis;
            _barItems = new ObservableCollection<ColumnItem>();
            ColumnSeries columnSeries = new ColumnSeries();
            columnSeries.ItemsSource = _barItems;
            _barSeries = columnSeries;
            plotModel.Axes.Add(_bottomAxis);
            plotModel.Axes.Add(_leftAxis);
            plotModel.Series.Add(_barSeries);
            Model = plotModel;
        }

        /// <summary>
        /// Returns an empty string so no values show on the event-count axis.
        /// </summary>
        private string LabelFormatter(double input)
        {
            return string.Empty;
        }

        /// <summary>
        /// Loads all events and rebuilds the time range and the density chart. Timelines with fewer
        /// than two events load no events and are otherwise left unchanged.
        /// </summary>
        private async void UpdateTimeline()
        {
            if (SelectedViewModel == null)
                return;
            // GetCount also supplies the index of the last event and the bound of the counting
            // loop below.
            var numEvents = SelectedViewModel.Database.GetCount();
            if (numEvents <= 1)
            {
                _events = null;
                return;
            }
            IsLoading = true;
            _events = await SelectedViewModel.Database.GetEventsAsync();

            var firstEvent = _events[0];
            var lastEvent = _events[numEvents - 1];
            // The 100 ms padding keeps the first and last events strictly inside the range, so the
            // clamped end times in OnTick still cross them in both directions.
            StartTime = firstEvent.Time - System.TimeSpan.FromMilliseconds(100.0);
            EndTime = lastEvent.Time + System.TimeSpan.FromMilliseconds(100.0);
            TimeSpan = EndTime - StartTime;
            // The inline history is shown only when the recording has chat events and the separate
            // chat pane is not already open.
            ShowChatMessageHistory = _events.Any(x => x.Type == "chat") &&
                                     !(_chatHistoryDockPane != null && _chatHistoryDockPane.IsOpen);
            MessageHistory.Clear();
            _mapEventPositions.Clear();
            _eventIdx = 0;
            // Written directly, like UpdatePlayerTime, so the setter does not move the view
            // cursor.
            _playerTime = StartTime;
            NotifyPropertyChanged(nameof(PlayerTime));
            NotifyPropertyChanged(nameof(ElapsedTime));
            CreateGraph();
            _barItems.Clear();
            // Example: a 10.2 s span gives min(10200, 250) = 250 columns of 10200 / 250 = 40 ms.
            // Spans under 250 ms get one column per millisecond.
            int columnCount = Math.Min(Convert.ToInt32(TimeSpan.TotalMilliseconds), 250);
            int columnMilliseconds = Convert.ToInt32(TimeSpan.TotalMilliseconds) / columnCount;
            int index = 0;
            for (int column = 0; column < columnCount; ++column)
            {
                ColumnItem columnItem = new ColumnItem(0.0, -1);
                DateTime columnTime = StartTime + System.TimeSpan.FromMilliseconds(column * columnMilliseconds);
                // index carries over between columns, so each column counts the events after the
                // previous column's time up to and including its own time.
                for (; index < numEvents; ++index)
                {
                    DateTime time = _events[index].Time;
                    if (time > columnTime)
                        break;
                    columnItem.Value += 1.0;
                }

                _barItems.Add(columnItem);
                // Labels columns 15, 30, 45 … with HH:mm:ss; every other column gets an empty
                // label so the label count matches the column count.
                if (column != 0 && column % _bottomAxis.MajorStep == 0.0)
                    _bottomAxis.ActualLabels.Add(columnTime.ToString("HH:mm:ss"));
                else
                    _bottomAxis.ActualLabels.Add(string.Empty);
            }

            // Passing true makes OxyPlot re-read the items source before redrawing.
            _plot.InvalidatePlot(true);
            IsLoading = false;
        }
    }
}
