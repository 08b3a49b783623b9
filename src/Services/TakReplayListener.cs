using atakmap.cpp_cli.feature;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using TAKEngine.Core;
using TakReplay.Models;
using TakReplay.Preferences;
using WinTak.Common.CoT;
using WinTak.Common.Conversion.MapItems;
using WinTak.Common.Services;
using WinTak.Common.Utils;
using WinTak.CursorOnTarget.Services;
using WinTak.Graphics;
using WinTak.Net.Chat;
using WinTak.Overlays.Services;
using WinTak.UI;
using ChatMessage = WinTak.Net.Chat.Message;
using Rectangle = WinTak.Graphics.Rectangle;

namespace TakReplay.Services
{
  [Export(typeof(ITakReplayListener))]
  internal class TakReplayListener : ITakReplayListener
  {
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private VectorMapItemBase _selectedRegion;
    private long _selectedRegionId;
    private GeoPoint _selectedRegionCenter;
    private SpatialCalculator _spatialCalculator;
    /// <summary>
    /// Guarded by lock(this). Producers write to it and the worker drains it.
    /// </summary>
    private Dictionary<string, EventRecord> _eventsToProcess = new Dictionary<string, EventRecord>();
    private Thread _worker;
    /// <summary>
    /// Concurrent because the CoT handlers write it while the clear and reset tasks read it on pool
    /// threads.
    /// </summary>
    private ConcurrentDictionary<string, string> _allMapObjectCots = new ConcurrentDictionary<string, string>();
    /// <summary>
    /// Items that were visible when the map was cleared.
    /// </summary>
    private HashSet<string> _initialItems = new HashSet<string>();
    private bool _recordingPaused;
    private bool _resettingMap;
    private bool _clearingMap;
    private bool _mapCleared;
    private int _numEvents;
    private readonly ICotMessageSender _cotMessageSender;
    private readonly ICollection<String> _mapObjectUids = new HashSet<String>();
    private readonly ICollection<String> _inputSources = new HashSet<String>();
    /// <summary>
    /// Maps a uid to the source it was first seen from.
    /// </summary>
    private readonly Dictionary<String, String> _missingMapObjectUids = new Dictionary<String, String>();
    private readonly IMapItemFinderService _mapObjectFinderService;
    private readonly ICotPersistor _cotPersistor;
    private readonly ITakReplayPreferences _preferences;
    private readonly ICommunicationService _communicationService;
    private readonly IMapObjectSelectionService _mapSelection;
    private readonly IMapItemConversionService _mapItemConversionService;
    private readonly string _myUid;
    private IEnumerable<IChatService> _chatServices;

    [ImportingConstructor]
    public TakReplayListener(
       ICotMessageReceiver cotMessageReceiver,
       ICotMessageSender cotMessageSender,
       IMapItemFinderService mapObjectFinderService,
       ICotPersistor cotPersistor,
       ITakReplayPreferences preferences,
       ICommunicationService communicationService,
       IMapObjectSelectionService mapSelection,
       IMapItemConversionService mapItemConversionService)
    {
      _cotMessageSender = cotMessageSender;
      _mapObjectFinderService = mapObjectFinderService;
      _mapObjectFinderService.Created += OnMapObjectCreated;
      _mapObjectFinderService.Removed += OnMapObjectRemoved;
      _cotPersistor = cotPersistor;
      _preferences = preferences;
      _communicationService = communicationService;
      _mapSelection = mapSelection;
      _mapItemConversionService = mapItemConversionService;

      _communicationService.PreviewCotBroadcast += CommunicationService_PreviewCotBroadcast;

      _myUid = PreferenceUtils.GetUid();

      cotMessageReceiver.PreviewMessageReceived += CotMessageReceiver_PreviewMessageReceived;
    }

    [ImportMany(AllowRecomposition = true)]
    public IEnumerable<IChatService> ChatServices
    {
      get
      {
        return _chatServices;
      }
      // Handlers on the old set are detached before the new set is attached, so recomposition does
      // not double the subscriptions.
      set
      {
        if(_chatServices != value)
        {
          if(_chatServices != null)
          {
            foreach(IChatService c in _chatServices)
            {
              c.MessageReceived -= ChatService_MessageReceived;
              c.MessageSent -= ChatService_MessageSent;
            }
          }

          _chatServices = value;

          if(_chatServices != null)
          {
            foreach(IChatService c in _chatServices)
            {
              c.MessageReceived += ChatService_MessageReceived;
              c.MessageSent += ChatService_MessageSent;
            }
          }
        }
      }
    }

    public bool WasItemHiddenOnStart(string uid)
    {
      return _initialItems.Contains(uid);
    }

    public event EventHandler EventRecorded;

    public event EventHandler RecordingStarted;

    public event EventHandler<RecordingEventArgs> RecordingStopped;

    public DateTime StartTime { get; private set; }

    public int NumEvents
    {
      get { return _numEvents; }
      // EventRecorded fires only on a change. Resetting from 0 to 0 raises nothing.
      set
      {
        if(_numEvents != value)
        {
          _numEvents = value;
          EventRecorded?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    public int NumMapItems { get { return _mapObjectUids.Count; } }
    public int NumChatMessages { get; set; }

    public bool IsRecording { get; private set; }

    internal TakReplayDatabase Database { get; private set; }

    public async Task StartAsync()
    {
      VectorMapItemBase selectedRegion = await SelectionOptions.MapExtentSelectionOption.Instance.SelectAreaAsync();

      // Go ahead and start the new take whether region was selected or not.
      await StartAsync("current.cpr", selectedRegion, null);
    }

    public async Task StartAsync(String filename, VectorMapItemBase selectedRegion, IEnumerable<string> inputSources)
    {
      // Resuming ignores the filename, region and sources. The take goes on with its earlier
      // settings. If Pause was called while not recording, this call only clears the flag.
      if(_recordingPaused)
      {
        Toast.Show(Properties.Resources.ResumedRecording);
        _recordingPaused = false;
        RecordingStarted?.Invoke(this, EventArgs.Empty);
        return;
      }

      // Stopping here wakes the worker, and the new take waits until the worker has finalized the
      // previous database.
      if(IsRecording)
      {
        var stopped = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler<RecordingEventArgs> onStopped = (s, e) => stopped.TrySetResult(true);
        RecordingStopped += onStopped;
        StopRecording();
        await stopped.Task;
        RecordingStopped -= onStopped;
      }

      IEnumerable<EventRecord> initialEvents = null;

      _selectedRegion = selectedRegion;
      if(_selectedRegion != null)
      {
        LineString ls = new LineString(Geometry.Dimension._2D);
        if(_selectedRegion is Polyline p)
        {
          // Edits to the region polyline rebuild the polygon and its center.
          p.GeometryChanged += Polyline_GeometryChanged;
          foreach(var geoPoint in p.Points)
          {
            ls.addPoint(geoPoint.Longitude, geoPoint.Latitude);
          }
        }
        else if(_selectedRegion is Rectangle r)
        {
          foreach(var geoPoint in r.GetBoundaryPoints())
          {
            ls.addPoint(geoPoint.Longitude, geoPoint.Latitude);
          }
        }

        // With no points, _spatialCalculator stays unset and no initial items are collected.
        if(ls.getPointCount() > 0)
        {
          _spatialCalculator = new SpatialCalculator(true);
          _selectedRegionId = ((_spatialCalculator) as SpatialDbInterface).createGeometry(new Polygon(ls));
          Envelope env = ls.getEnvelope();
          // The midpoint of the bounding box. For latitudes 10 and 20 it gives 15.
          double latCenter = (env.getMaxY() + env.getMinY()) / 2;
          double lonCenter = (env.getMaxX() + env.getMinX()) / 2;
          _selectedRegionCenter = new GeoPoint(latCenter, lonCenter);

          List<GeoPoint> selectionRegionPoints = new List<GeoPoint>();
          for(int c = 0; c < ls.getPointCount(); c++)
          {
            var point = ls.getPoint(c);
            // LineString holds x = longitude and y = latitude, and GeoPoint takes latitude first,
            // so the order is swapped back here.
            selectionRegionPoints.Add(new GeoPoint(point.getY(), point.getX()));
          }

          // Milliseconds since the Unix epoch, rounded. For example, 15,000,000 ticks past the
          // epoch give 1500.
          TimeSpan time = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - UnixEpoch.Ticks);
          long lastUpdateTime = (long)Math.Round(time.TotalMilliseconds, 0);
          initialEvents = (await _mapSelection.SelectRegionAsync(selectionRegionPoints)).SelectedMapObjects
            .Where(m => m.GetCotEvent() != null)
            .Select(m => new EventRecord(m.GetUid(), "cot", m.GetCotEvent().ToString(), "initial", lastUpdateTime))
            .ToList();
        }
      }

      // A null argument leaves the source filter from the previous recording in place.
      if(inputSources != null)
      {
        _inputSources.Clear();
        foreach(string s in inputSources)
        {
          _inputSources.Add(s);
        }
      }

      // One worker thread is created on first start and reused for later recordings.
      if(_worker == null)
      {
        _worker = new Thread(PersistThread);
        _worker.Priority = ThreadPriority.Normal;
        _worker.Name = nameof(TakReplayListener);
        _worker.IsBackground = true;
        _worker.Start(this);
      }

      NumEvents = 0;
      Database = new TakReplayDatabase(filename);
      // Create the initial events before listening to new events.
      Database.AddInitialEvents(initialEvents);

      IsRecording = true;
      StartTime = DateTime.UtcNow;
      Toast.Show(Properties.Resources.StartedRecording);
      RecordingStarted?.Invoke(this, EventArgs.Empty);

      PulseThread();
    }

    private void Polyline_GeometryChanged(object sender, EventArgs e)
    {
      Polyline p = sender as Polyline;
      if(p == null)
      {
        return;
      }

      LineString ls = new LineString(Geometry.Dimension._2D);
      foreach(var geoPoint in p.Points)
      {
        ls.addPoint(geoPoint.Longitude, geoPoint.Latitude);
      }

      if(ls.getPointCount() > 0 && _spatialCalculator != null)
      {
        _selectedRegionId = ((_spatialCalculator) as SpatialDbInterface).createGeometry(new Polygon(ls));
        Envelope env = ls.getEnvelope();
        double latCenter = (env.getMaxY() + env.getMinY()) / 2;
        double lonCenter = (env.getMaxX() + env.getMinX()) / 2;
        _selectedRegionCenter = new GeoPoint(latCenter, lonCenter);
      }
    }

    public void Stop()
    {
      if(!IsRecording)
      {
        return;
      }

      Toast.Show(Properties.Resources.StoppedRecording);
      StopRecording();
    }

    public void Pause()
    {
      // IsRecording stays true. The capture handlers drop events while this flag is set.
      _recordingPaused = true;
      Toast.Show(Properties.Resources.PausedRecording);
    }

    // Clear map and save hidden items
    public Task ClearMapAsync()
    {
      return Task.Run(() =>
      {
        _clearingMap = true;
        _initialItems.Clear();
        // This should happen after stored items are collected so clears themselves
        // don't get stored.
        foreach(var item in _allMapObjectCots)
        {
          var mapItem = _mapObjectFinderService.GetMapItem(item.Key);
          if(mapItem != null)
          {
            if(mapItem.Visible)
            {
              _initialItems.Add(mapItem.Uid);
            }
            mapItem.Visible = false;
          }
        }

        _mapCleared = true;

        _clearingMap = false;
      });
    }

    public Task ResetMapAsync(ICollection<string> resetUids)
    {
      return Task.Run(() =>
      {
        _resettingMap = true;

        _mapCleared = false;

        // First remove items from the map
        foreach(string uid in resetUids)
        {
          var mapItem = _mapObjectFinderService.GetMapItem(uid);
          if(mapItem != null)
          {
            // Don't remove items that were on the map before the map was cleared.
            // Just hide them.
            if(_allMapObjectCots.ContainsKey(uid))
            {
              mapItem.Visible = false;
            }
            else
            {
              mapItem.Dispose();
            }
          }
        }

        // Now put back the ones that were on the map at the start of the recording.
        foreach(var item in _allMapObjectCots)
        {
          // Own items are resent unless their uid also contains ".SPI". Every other stored item is
          // resent as well.
          if(!item.Key.StartsWith(_myUid) || !item.Key.Contains(".SPI"))
          {
            var mapItem = _mapObjectFinderService.GetMapItem(item.Key);
            if(mapItem != null)
            {
              mapItem.Visible = true;
            }

            XmlDocument doc2 = new XmlDocument();
            doc2.LoadXml(item.Value);
            _cotMessageSender.Send(doc2);
          }
        }

        _resettingMap = false;
      });
    }

    protected virtual void OnRecordingStopped(RecordingEventArgs recordingEventArgs)
    {
      RecordingStopped?.Invoke(this, recordingEventArgs);
    }

    private void OnMapObjectCreated(object sender, MapItemEventArgs e)
    {
      // Not sure why this Uid is different than the cot event uid
      string mapObjectUid = e.Uid;
      // This handler only acts on uids that the receive handler parked. The uid is removed before
      // the region test, so an item that fails the test is not retried. Like the receive handler,
      // it records nothing while paused or once the region filter is gone after a stop.
      if(_missingMapObjectUids.TryGetValue(mapObjectUid, out String source))
      {
        _missingMapObjectUids.Remove(mapObjectUid);
        if(_spatialCalculator != null && !_recordingPaused && ShouldLogMapObjectEvent(e.MapItem))
        {
          if(!_mapObjectUids.Contains(mapObjectUid))
          {
            _mapObjectUids.Add(mapObjectUid);
          }

          EventRecord eventRecordToProcess;
          string type = "cot";
          string message = e.MapItem.GetSourceDocument()?.SelectSingleNode("/event")?.OuterXml;

          // A cot generated locally won't have a source document.
          if(String.IsNullOrEmpty(message))
          {
            // See if the message can be generated from the map item
            var cotEvent = _mapItemConversionService.ConvertTo<CotEvent>(e.MapItem);
            if(cotEvent != null)
            {
              message = cotEvent.ToXml()?.OuterXml;
            }
          }

          if(String.IsNullOrEmpty(message))
          {
            // We won't have any details for this object!
            return;
          }

          lock(this)
          {
            _eventsToProcess.TryGetValue(mapObjectUid, out eventRecordToProcess);
            TimeSpan time = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - UnixEpoch.Ticks);
            long lastUpdateTime = (long)Math.Round(time.TotalMilliseconds, 0);
            if(eventRecordToProcess == null)
            {
              NumEvents++;
              _eventsToProcess[mapObjectUid] = new EventRecord(mapObjectUid, type, message, source, lastUpdateTime);
            }
            else
            {
              eventRecordToProcess.Message = message;
              eventRecordToProcess.Uid = mapObjectUid;
              eventRecordToProcess.Type = type;
              eventRecordToProcess.Timestamp = lastUpdateTime;
            }

            InitOrNotifyProcessThread();
          }
        }
      }
    }

    private void OnMapObjectRemoved(object sender, MapItemEventArgs e)
    {
      string mapObjectUid = e.Uid;

      // Removing the item from the snapshot here, even when not recording, keeps ResetMapAsync
      // from resending it.
      if(_allMapObjectCots.ContainsKey(mapObjectUid))
      {
        _allMapObjectCots.TryRemove(mapObjectUid, out String oldMessage);
      }

      // This can happen if the map is cleared
      if(Database == null)
      {
        return;
      }

      if(_recordingPaused)
      {
        return;
      }

      // Deletions are recorded only for uids this recording tracks. They are written as a "DELETE"
      // message from "internal".
      if(_mapObjectUids.Contains(mapObjectUid))
      {
        _mapObjectUids.Remove(mapObjectUid);

        EventRecord eventRecordToProcess;
        string type = "cot";
        string message = "DELETE";
        string source = "internal";

        lock(this)
        {
          _eventsToProcess.TryGetValue(mapObjectUid, out eventRecordToProcess);
          TimeSpan time = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - UnixEpoch.Ticks);
          long lastUpdateTime = (long)Math.Round(time.TotalMilliseconds, 0);
          if(eventRecordToProcess == null)
          {
            NumEvents++;
            _eventsToProcess[mapObjectUid] = new EventRecord(mapObjectUid, type, message, source, lastUpdateTime);
          }
          else
          {
            eventRecordToProcess.Message = message;
            eventRecordToProcess.Uid = mapObjectUid;
            eventRecordToProcess.Type = type;
            eventRecordToProcess.Timestamp = lastUpdateTime;
          }

          InitOrNotifyProcessThread();
        }
      }
    }

    private void ChatService_MessageReceived(object sender, MessageReceivedEventArgs args)
    {
      IChatService chatService = sender as IChatService;
      if(chatService == null)
      {
        return;
      }

      // This can happen if the map is cleared
      if(Database == null)
      {
        return;
      }

      if(_recordingPaused)
      {
        return;
      }

      // A message without an Id gets a fresh uid and is never merged. A repeated Id replaces the
      // pending record, but NumChatMessages still counts every call.
      string chatEventUid = args.Message.Id != null ? args.Message.Id : Guid.NewGuid().ToString();
      string type = "chat";
      Models.ChatMessage chatMessage = new Models.ChatMessage()
      {
        Id = args.Message.Id,
        Content = args.Message.Content,
        FromId = args.Message.From.Id,
        FromName = args.Message.From.Name,
        ToId = args.Message.To?.Id,
        ToName = args.Message.To?.Name,
        Time = DateTime.UtcNow
      };

      // Their way of speaking directly to user
      if(chatMessage.ToId == "me")
      {
        chatMessage.ToId = _myUid;
        chatMessage.ToName = PreferenceUtils.GetCallsign();
      }

      JsonSerializer ser = new JsonSerializer();
      // Null fields such as the recipient of a group message are left out of the JSON.
      ser.NullValueHandling = NullValueHandling.Ignore;
      var sb = new StringBuilder();
      using(var sw = new StringWriter(sb))
      using(var writer = new JsonTextWriter(sw))
      {
        ser.Serialize(writer, chatMessage);
      }

      string message = sb.ToString();

      string source = GetChatSource(chatService, args.Message);

      TimeSpan time = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - UnixEpoch.Ticks);
      long lastUpdateTime = (long)Math.Round(time.TotalMilliseconds, 0);

      lock(this)
      {
        NumChatMessages++;
        NumEvents++;
        _eventsToProcess[chatEventUid] = new EventRecord(chatEventUid, type, message, source, lastUpdateTime);

        InitOrNotifyProcessThread();
      }
    }

    private void ChatService_MessageSent(object sender, ChatMessageEventArgs args)
    {
      IChatService chatService = sender as IChatService;
      if(chatService == null)
      {
        return;
      }

      // This can happen if the map is cleared
      if(Database == null)
      {
        return;
      }

      if(_recordingPaused)
      {
        return;
      }

      string chatEventUid = args.Message.Id != null ? args.Message.Id : Guid.NewGuid().ToString();
      string type = "chat";
      Models.ChatMessage chatMessage = new Models.ChatMessage()
      {
        Id = args.Message.Id,
        Content = args.Message.Content,
        FromId = args.Message.From.Id,
        FromName = args.Message.From.Name,
        ToId = args.Message.To?.Id,
        ToName = args.Message.To?.Name,
        Time = DateTime.UtcNow
      };

      // Their way of speaking directly to user
      if(chatMessage.FromId == "me")
      {
        chatMessage.FromId = _myUid;
        chatMessage.FromName = PreferenceUtils.GetCallsign();
      }

      JsonSerializer ser = new JsonSerializer();
      ser.NullValueHandling = NullValueHandling.Ignore;
      var sb = new StringBuilder();
      using(var sw = new StringWriter(sb))
      using(var writer = new JsonTextWriter(sw))
      {
        ser.Serialize(writer, chatMessage);
      }

      string message = sb.ToString();

      string source = GetChatSource(chatService, args.Message);

      TimeSpan time = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - UnixEpoch.Ticks);
      long lastUpdateTime = (long)Math.Round(time.TotalMilliseconds, 0);

      lock(this)
      {
        NumChatMessages++;
        NumEvents++;
        _eventsToProcess[chatEventUid] = new EventRecord(chatEventUid, type, message, source, lastUpdateTime);

        InitOrNotifyProcessThread();
      }
    }

    private string GetChatSource(IChatService chatService, ChatMessage message)
    {
      string sourceName = string.Empty;
      // The source is the name of the room whose Id matches the sender. It is an empty string when
      // no room matches.
      IChatRoom fromRoom = chatService.ChatRooms.FirstOrDefault(x => x.Id == message.From.Id);
      if(fromRoom != null)
      {
        sourceName = fromRoom.Name;
      }

      return sourceName;
    }

    private void CotMessageReceiver_PreviewMessageReceived(object sender, CoTMessageArgument args)
    {
      // Don't persist our own uids from one stream to another
      if(args.ServiceUri == Constants.ReplayUri)
      {
        // Replayed traffic is also kept out of the snapshot, so a reset never resends it.
        return;
      }

      // Don't store beacons etc.
      if(args.Type == "b-t-f" || args.Type == "b-f-t-r")
      {
        return;
      }

      // This snapshot is kept even while paused or not recording, because ClearMapAsync and
      // ResetMapAsync work from it. It is frozen during clear and reset so the items they hide or
      // resend do not overwrite it.
      if(!_resettingMap && !_clearingMap)
      {
        _allMapObjectCots[args.Uid] = args.Message.OuterXml;
      }

      // This can happen if the map is cleared
      if(Database == null)
      {
        return;
      }

      if(_recordingPaused)
      {
        return;
      }

      XmlNode copyOfMessage = args.Message.Clone();

      // Remove source processing instruction
      XmlProcessingInstruction pi = (XmlProcessingInstruction)copyOfMessage.SelectSingleNode("/processing-instruction('source')");
      if(pi != null)
      {
        copyOfMessage.RemoveChild(pi);
      }

      string mapObjectUid = args.Uid;
      string type = "cot";
      string message = copyOfMessage.OuterXml;

      // Own uids get an "XXX." prefix. Every occurrence of the uid text in the XML is replaced,
      // not only the uid attribute.
      if(mapObjectUid.StartsWith(_myUid, StringComparison.OrdinalIgnoreCase))
      {
        mapObjectUid = "XXX." + mapObjectUid;

        // Replace the uid in the cot for online mode
        message = message.Replace(args.Uid, mapObjectUid);
      }

      string source;
      if(args.ServiceUri != null)
      {
        source = args.ServiceUri.OriginalString;
      }
      else if(!string.IsNullOrEmpty(args.RemoteEndpoint))
      {
        source = args.RemoteEndpoint;
      }
      else if(_cotPersistor.IsLoading)
      {
        source = "statesaver";
      }
      else
      {
        source = "internal";
      }

      // If input sources were provided (even if empty), use them to filter
      if(_inputSources.Count > 0 && !_inputSources.Contains(source))
      {
        // This input source isn't in our list. Skip processing.
        return;
      }

      // The region test applies only to uids not yet tracked. Once an item has passed, its later
      // updates are recorded even after it leaves the region.
      if(_selectedRegion != null && !_mapObjectUids.Contains(mapObjectUid))
      {
        // If a range and bearing or drawing was just created, it may
        // not be on the map so it won't be found in the finder service.
        // So just let it be created when it is received from the service.
        // Even if we're filtering on location, we still want to track drawings
        // and range and bearings.
        if((args.Type.StartsWith("u-d") || args.Type.StartsWith("u-r") || args.Type.StartsWith("b-m-r")) && _spatialCalculator != null)
        {
          var mapObject = _mapObjectFinderService.GetMapItem(args.Uid);
          if(mapObject == null)
          {
            // We didn't find the item. Add it to the list of missing uids in
            // case the Created event is sent later.
            if(!_missingMapObjectUids.ContainsKey(args.Uid))
            {
              _missingMapObjectUids.Add(args.Uid, source);
            }
            return;
          }

          if(!ShouldLogMapObjectEvent(mapObject))
          {
            // This object doesn't meet the filter
            return;
          }
        }
        else if(!_selectedRegion.IsPointInside(new GeoPoint(args.CotEvent.Point.Latitude, args.CotEvent.Point.Longitude)))
        {
          // Item does not meet the filter
          return;
        }
      }

      if(!_mapObjectUids.Contains(mapObjectUid))
      {
        _mapObjectUids.Add(mapObjectUid);
      }

      // Records are merged per uid until the worker flushes them, so only the latest message for a
      // uid is written. NumEvents counts new pending entries only, so three quick updates to one
      // uid count once. A merged record keeps the source it was first created with.
      EventRecord eventRecordToProcess;
      lock(this)
      {
        _eventsToProcess.TryGetValue(mapObjectUid, out eventRecordToProcess);
        TimeSpan time = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - UnixEpoch.Ticks);
        long lastUpdateTime = (long)Math.Round(time.TotalMilliseconds, 0);
        if(eventRecordToProcess == null)
        {
          NumEvents++;
          _eventsToProcess[mapObjectUid] = new EventRecord(mapObjectUid, type, message, source, lastUpdateTime);
        }
        else
        {
          eventRecordToProcess.Message = message;
          eventRecordToProcess.Uid = mapObjectUid;
          eventRecordToProcess.Type = type;
          eventRecordToProcess.Timestamp = lastUpdateTime;
        }

        InitOrNotifyProcessThread();
      }
    }

    private void CommunicationService_PreviewCotBroadcast(object sender, CoTMessageArgument args)
    {
      // Ignore non-self uids for now. Most event if not all uids from snail
      // usermode are base64 encoded images which we won't be storing anyway.
      if(!args.Uid.StartsWith(_myUid) || args.Uid.Contains(".SPI"))
      {
        return;
      }

      if(!_resettingMap && !_clearingMap)
      {
        _allMapObjectCots[args.Uid] = args.Message.OuterXml;
      }

      // After a clear, our own broadcasts are hidden as they go out, until ResetMapAsync clears
      // _mapCleared.
      if(_mapCleared)
      {
        var item = _mapObjectFinderService.GetMapItem(args.Uid);
        if(item != null)
        {
          item.Visible = false;
        }
      }

      // This can happen if the map is cleared
      if(Database == null)
      {
        return;
      }

      if(_recordingPaused)
      {
        return;
      }

      string mapObjectUid = args.Uid;
      string type = "cot";
      string message = args.Message.SelectSingleNode("/event").OuterXml;
      string source = "internal";

      if(mapObjectUid.StartsWith(_myUid, StringComparison.OrdinalIgnoreCase))
      {
        mapObjectUid = "XXX." + mapObjectUid;

        // Replace the uid in the cot for online mode
        message = message.Replace(args.Uid, mapObjectUid);
      }

      // If input sources were provided (even if empty), use them to filter
      if(_inputSources.Count > 0 && !_inputSources.Contains(source))
      {
        // This input source isn't in our list. Skip processing.
        return;
      }

      if(_selectedRegion != null && !_mapObjectUids.Contains(mapObjectUid) && !_selectedRegion.IsPointInside(new GeoPoint(args.CotEvent.Point.Latitude, args.CotEvent.Point.Longitude)))
      {
        // Item does not meet the filter
        return;
      }

      if(!_mapObjectUids.Contains(mapObjectUid))
      {
        _mapObjectUids.Add(mapObjectUid);
      }

      EventRecord eventRecordToProcess;
      lock(this)
      {
        _eventsToProcess.TryGetValue(mapObjectUid, out eventRecordToProcess);
        TimeSpan time = TimeSpan.FromTicks(DateTime.UtcNow.Ticks - UnixEpoch.Ticks);
        long lastUpdateTime = (long)Math.Round(time.TotalMilliseconds, 0);
        if(eventRecordToProcess == null)
        {
          NumEvents++;
          _eventsToProcess[mapObjectUid] = new EventRecord(mapObjectUid, type, message, source, lastUpdateTime);
        }
        else
        {
          eventRecordToProcess.Message = message;
          eventRecordToProcess.Uid = mapObjectUid;
          eventRecordToProcess.Type = type;
          eventRecordToProcess.Timestamp = lastUpdateTime;
        }

        InitOrNotifyProcessThread();
      }
    }

    private void StopRecording()
    {
      IsRecording = false;
      // Clearing the pause flag makes the next StartAsync begin a new take instead of resuming.
      _recordingPaused = false;
      PulseThread();
      if(_spatialCalculator != null)
      {
        _spatialCalculator.Dispose();
        _spatialCalculator = null;
      }
      // Later edits to this take's region polyline must not reshape the next take's region.
      if(_selectedRegion is Polyline p)
      {
        p.GeometryChanged -= Polyline_GeometryChanged;
      }
      _selectedRegion = null;
      _selectedRegionCenter = null;
      _selectedRegionId = -1;
      // Forgetting tracked uids makes the next recording apply its region filter again.
      _mapObjectUids.Clear();
    }

    private void PulseThread()
    {
      lock(this)
      {
        Monitor.Pulse(this);
      }
    }

    /// <summary>
    /// Requires _selectedRegion. The item counts if its own position or any child falls in the
    /// region. Marker and circle children are tested by point. Polyline and rectangle children
    /// count if they lie inside or cross the region boundary, and this needs _spatialCalculator.
    /// </summary>
    private bool ShouldLogMapObjectEvent(MapItem mapObject)
    {
      GeoPoint loc = mapObject.GetObjectPosition();
      if(_selectedRegion.IsPointInside(loc))
      {
        return true;
      }

      // Check all children of the map item
      bool foundPoint = false;
      foreach(var childMapItem in mapObject.MapItems)
      {
        // A fresh line string is built per child, so only that child's points are tested.
        LineString linestring = new LineString(Geometry.Dimension._2D);
        if(childMapItem is MapMarker m)
        {
          if(!_selectedRegion.IsPointInside(m.Position))
          {
            continue;
          }
          else
          {
            foundPoint = true;
            break;
          }
        }
        else if(childMapItem is Polyline p)
        {
          foreach(var geoPoint in p.Points)
          {
            linestring.addPoint(geoPoint.Longitude, geoPoint.Latitude);
          }
        }
        else if(childMapItem is Rectangle r)
        {
          foreach(var geoPoint in r.Points)
          {
            linestring.addPoint(geoPoint.Longitude, geoPoint.Latitude);
          }
        }
        else if(childMapItem is CircleRings c)
        {
          var centerPoint = c.CenterPoint;
          if(centerPoint != null && _selectedRegion.IsPointInside(centerPoint))
          {
            foundPoint = true;
            break;
          }
        }

        // If we have something other than a single lat/lon to check
        if(linestring.getPointCount() > 0)
        {
          SpatialDbInterface db = _spatialCalculator as SpatialDbInterface;
          long geometry = db.createGeometry(linestring);
          bool contains = db.contains(_selectedRegionId, geometry);
          bool overlaps = db.intersects(_selectedRegionId, geometry);

          if(contains || overlaps)
          {
            foundPoint = true;
            break;
          }
        }
      }

      return foundPoint;
    }

    /// <summary>
    /// Monitor.Pulse throws unless the caller holds the lock on this. Every shown caller runs it
    /// inside lock(this).
    /// </summary>
    private void InitOrNotifyProcessThread()
    {
      Monitor.Pulse(this);
    }

    /// <summary>
    /// Single worker loop. Each wake-up flushes the pending records, and the first wake-up after
    /// recording stops also finalizes the database. A pulse sent while no thread is inside
    /// Monitor.Wait is not kept: a start or stop is still seen on the next turn, but records can
    /// sit in _eventsToProcess until the next pulse arrives.
    /// </summary>
    private static void PersistThread(object param)
    {
      TakReplayListener listener = (TakReplayListener)param;

      Dictionary<string, EventRecord> events = new Dictionary<string, EventRecord>();
      bool wasRecording = false;

      while(true)
      {
        lock(listener)
        {
          try
          {
            // Wait releases the lock while blocked. Producers can only add records while the
            // worker is waiting, so the flush below never races with them. A start or stop not yet
            // seen is handled without waiting.
            if(listener.IsRecording == wasRecording)
            {
              Monitor.Wait(listener);
            }
            if(listener.IsRecording)
            {
              wasRecording = true;
              // The loop ends when this thread is no longer the listener's registered worker.
              if(listener._worker != Thread.CurrentThread)
              {
                break;
              }

              ProcessEvents(listener, events);
            }
            else
            {
              if(wasRecording)
              {
                wasRecording = false;

                ProcessEvents(listener, events);

                // This happens from the Edits folder
                if(listener.Database != null)
                {
                  int numEvents = listener.Database.GetCount();

                  // Only the default file gets a copy named from UTC time in the
                  // replay_yyyy-MM-dd_HH-mm-ss.cpr pattern. Named files keep their own name.
                  if(listener.Database.Name == "current.cpr")
                  {
                    string saveAsName = $"replay_{DateTime.UtcNow.ToString("yyyy-MM-dd_HH-mm-ss")}.cpr";
                    listener.Database.SaveAs(saveAsName);
                  }

                  // A recording with fewer than two stored events is reported with a null
                  // database. Subscribers then get nothing to open.
                  TakReplayDatabase database = numEvents >= 2 ? listener.Database : null;
                  // Clearing Database makes every capture handler return early until the next
                  // StartAsync.
                  listener.Database = null;

                  listener.OnRecordingStopped(new RecordingEventArgs()
                  {
                    TakReplayDatabase = database
                  });
                }
              }
            }
          }
          catch(ThreadInterruptedException)
          {
          }
        }
      }
    }

    /// <summary>
    /// Runs with the listener lock held. Pending records are moved out and cleared, so each batch
    /// is written once. Database must be non-null here.
    /// </summary>
    private static void ProcessEvents(TakReplayListener listener, IDictionary<string, EventRecord> events)
    {
      if(listener._eventsToProcess.Count < 1)
      {
        return;
      }

      // Move new events to events to store in the database
      foreach(var kvp in listener._eventsToProcess)
      {
        events[kvp.Key] = kvp.Value;
      }

      // Reset event list for next go round.
      listener._eventsToProcess.Clear();

      // We have events to store
      if(events.Count > 0)
      {
        listener.Database.AddEvents(events.Values);
        events.Clear();
      }
    }
  }
}
