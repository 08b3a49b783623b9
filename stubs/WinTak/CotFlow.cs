// Stand-in for the host's CoT pipeline and map item store (WinTak.CursorOnTarget.Services,
// WinTak.Common.Conversion.MapItems, WinTak.Overlays.*): CoT that arrives or is sent creates, updates
// or deletes the uid's map item, with the events the host raises on the way. Nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using TAKEngine.Core;
using WinTak.Common.Commo;
using WinTak.Common.Conversion.MapItems;
using WinTak.Common.CoT;
using WinTak.Common.Services;
using WinTak.Common.Utils;
using WinTak.Graphics;
using WinTak.Overlays.Services;
using WinTak.Overlays.ViewModels;

namespace WinTak.CursorOnTarget.Services
{
    public interface ICotMessageSender
    {
        void Process(CoTMessageArgument args);
        void Send(XmlDocument doc);
    }

    public interface ICotMessageReceiver
    {
        event EventHandler<CoTMessageArgument> PreviewMessageReceived;
    }

    public interface ICotPersistor
    {
        bool IsLoading { get; }
    }

    [Export(typeof(ICotMessageSender))]
    [Export(typeof(ICotMessageReceiver))]
    [Export(typeof(ICotPersistor))]
    [Export(typeof(IMapItemFinderService))]
    [Export(typeof(ICommunicationService))]
    [Export(typeof(IMapObjectSelectionService))]
    [Export(typeof(IMapItemConversionService))]
    internal class CotFlow : ICotMessageSender, ICotMessageReceiver, ICotPersistor, IMapItemFinderService,
        ICommunicationService, IMapObjectSelectionService, IMapItemConversionService
    {
        private readonly ConcurrentDictionary<string, MapItem> _items = new ConcurrentDictionary<string, MapItem>();

        public event EventHandler<CoTMessageArgument> PreviewMessageReceived;
        public event EventHandler<CoTMessageArgument> PreviewCotBroadcast;
        public event EventHandler<MapItemEventArgs> Created;
        public event EventHandler<MapItemEventArgs> Removed;

        public bool IsLoading => false;

        /// <summary>The streaming connections are the URIs of the setting "network/streaming", separated by ';'.</summary>
        public IEnumerable<StreamingConnection> GetStreamingConnections() =>
            PreferenceUtils.GetSettingsValue("network/streaming", string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(u => new StreamingConnection(new Uri(u.Trim()))).ToList();

        /// <summary>The input connections are the URIs of the setting "network/input", separated by ';'.</summary>
        public IEnumerable<InputConnection> GetInputConnections() =>
            PreferenceUtils.GetSettingsValue("network/input", string.Empty)
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(u => new InputConnection(new Uri(u.Trim()))).ToList();

        public MapItem GetMapItem(string uid) => uid != null && _items.TryGetValue(uid, out MapItem item) ? item : null;

        public void Process(CoTMessageArgument args)
        {
            PreviewMessageReceived?.Invoke(this, args);
            if (!args.Handled)
                Apply(args.CotEvent);
        }

        /// <summary>
        /// This stub loops a sent event back through Process, so sending only updates the local
        /// item store. The host's sender transmits the CoT over its network connections.
        /// </summary>
        public void Send(XmlDocument doc)
        {
            PreviewCotBroadcast?.Invoke(this, new CoTMessageArgument(new CotEvent(doc)));
            Process(new CoTMessageArgument(new CotEvent(doc)));
        }

        public Task<SelectionResult> SelectRegionAsync(IEnumerable<GeoPoint> region)
        {
            var area = new Polyline();
            area.Update(region);
            return Task.FromResult(new SelectionResult(_items.Values.Where(i => area.IsPointInside(i.GetObjectPosition())).ToList()));
        }

        public T ConvertTo<T>(MapItem mapItem) where T : class
        {
            var position = mapItem.GetObjectPosition();
            if (position == null || typeof(T) != typeof(CotEvent))
                return null;
            string type = mapItem.Properties.TryGetValue("type", out object t) ? (string)t : "a-u-G";
            return CotEvent.Parse(string.Format(CultureInfo.InvariantCulture,
                "<event version=\"2.0\" uid=\"{0}\" type=\"{1}\" how=\"h-e\"><point lat=\"{2}\" lon=\"{3}\" hae=\"0\" ce=\"9999999\" le=\"9999999\"/><detail/></event>",
                SecurityElement.Escape(mapItem.Uid), SecurityElement.Escape(type), position.Latitude, position.Longitude)) as T;
        }

        /// <summary>A delete event (t-x-d-d) removes the linked item; any other event creates or updates its uid's item.</summary>
        private void Apply(CotEvent cotEvent)
        {
            var doc = cotEvent.ToXml();
            if (cotEvent.Type == "t-x-d-d")
            {
                GetMapItem(doc.SelectSingleNode("/event/detail/link/@uid")?.Value)?.Dispose();
                return;
            }

            bool created = false;
            var item = _items.GetOrAdd(cotEvent.Uid, uid =>
            {
                created = true;
                return Create(cotEvent);
            });
            item.Properties["source"] = doc;
            item.Properties["type"] = cotEvent.Type;
            var links = doc.SelectNodes("/event/detail/link/@point").Cast<XmlNode>()
                .Select(n => n.Value.Split(',')).Select(p => new GeoPoint(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture)));
            if (item is MapMarker marker)
                marker.Position = cotEvent.Point;
            else if (item is CompositeMapItem composite)
            {
                composite.Position = cotEvent.Point;
                var shape = (VectorMapItemBase)composite.MapItems.GetItem("poly");
                shape.Points.Clear();
                foreach (var point in links)
                    shape.Points.Add(point);
            }

            if (created)
                Created?.Invoke(this, new MapItemEventArgs(item));
        }

        private MapItem Create(CotEvent cotEvent)
        {
            MapItem item;
            if (cotEvent.Type.StartsWith("u-d"))
            {
                var composite = new CompositeMapItem();
                composite.AddItem("poly", cotEvent.Type.StartsWith("u-d-r") ? (MapItem)new Rectangle() : new Polyline());
                item = composite;
            }
            else
                item = new MapMarker();
            item.Uid = cotEvent.Uid;
            item.Disposed += (s, e) =>
            {
                if (_items.TryRemove(item.Uid, out MapItem removed))
                    Removed?.Invoke(this, new MapItemEventArgs(removed));
            };
            return item;
        }
    }
}

namespace WinTak.Common.Conversion.MapItems
{
    public interface IMapItemConversionService
    {
        T ConvertTo<T>(MapItem mapItem) where T : class;
    }
}

namespace WinTak.Overlays.Services
{
    public interface IMapObjectSelectionService
    {
        Task<SelectionResult> SelectRegionAsync(IEnumerable<GeoPoint> region);
    }

    public class SelectionResult
    {
        public SelectionResult(IEnumerable<MapItem> selectedMapObjects)
        {
            SelectedMapObjects = selectedMapObjects;
        }

        public IEnumerable<MapItem> SelectedMapObjects { get; }
    }

    public interface IMapObjectItemManager
    {
        MapObjectItem FindItem(string uid);
    }
}

namespace WinTak.Overlays.ViewModels
{
    public class MapObjectItem
    {
        public bool Visible { get; set; }
    }
}
