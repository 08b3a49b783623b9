// Stand-in for the host's map items (WinTak.Graphics): the item tree, its properties and the vector
// shapes with a real point-in-polygon test. Drawing is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using atakmap.cpp_cli.feature;
using TAKEngine.Core;
using WinTak.Common.CoT;

namespace WinTak.Graphics
{
    public class MapItem : IDisposable
    {
        public string Uid { get; internal set; }

        public bool Visible { get; set; } = true;

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public MapItemCollection MapItems { get; } = new MapItemCollection();

        public bool IsDisposed { get; private set; }

        internal event EventHandler Disposed;

        public bool GetProperty<T>(string key, out T value)
        {
            value = default(T);
            if (!Properties.TryGetValue(key, out object found) || !(found is T typed))
                return false;
            value = typed;
            return true;
        }

        public virtual GeoPoint GetObjectPosition() => null;

        /// <summary>The CoT the item was made from.</summary>
        public XmlDocument GetSourceDocument() => Properties.TryGetValue("source", out object doc) ? doc as XmlDocument : null;

        public CotEvent GetCotEvent()
        {
            var doc = GetSourceDocument();
            return doc == null ? null : new CotEvent(doc);
        }

        public string GetUid() => Uid;

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MapItemCollection : IEnumerable<MapItem>
    {
        private readonly List<KeyValuePair<string, MapItem>> _items = new List<KeyValuePair<string, MapItem>>();

        internal void Add(string key, MapItem item) => _items.Add(new KeyValuePair<string, MapItem>(key, item));

        public MapItem GetItem(string key) => _items.FirstOrDefault(i => i.Key == key).Value;

        public IEnumerator<MapItem> GetEnumerator() => _items.Select(i => i.Value).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MapItemEventArgs : EventArgs
    {
        public MapItemEventArgs(MapItem mapItem)
        {
            MapItem = mapItem;
        }

        public string Uid => MapItem.Uid;

        public MapItem MapItem { get; }
    }

    public class CompositeMapItem : MapItem
    {
        internal GeoPoint Position { get; set; }

        public void AddItem(string key, MapItem item) => MapItems.Add(key, item);

        public override GeoPoint GetObjectPosition() => Position ?? MapItems.Select(i => i.GetObjectPosition()).FirstOrDefault(p => p != null);
    }

    public class MapMarker : MapItem
    {
        public GeoPoint Position { get; internal set; }

        public override GeoPoint GetObjectPosition() => Position;
    }

    public class CircleRings : MapItem
    {
        public GeoPoint CenterPoint { get; internal set; }

        public override GeoPoint GetObjectPosition() => CenterPoint;
    }

    public abstract class VectorMapItemBase : MapItem
    {
        public IList<GeoPoint> Points { get; } = new List<GeoPoint>();

        public System.Drawing.Color FillColor { get; set; }

        public GeoPoint Center => Points.Count == 0 ? null : new GeoPoint(
            (Points.Min(p => p.Latitude) + Points.Max(p => p.Latitude)) / 2, (Points.Min(p => p.Longitude) + Points.Max(p => p.Longitude)) / 2);

        public override GeoPoint GetObjectPosition() => Center;

        public bool IsPointInside(GeoPoint point)
        {
            return point != null && SpatialCalculator.Inside(Points.Select(p => new Point(p.Longitude, p.Latitude)).ToList(), point.Longitude, point.Latitude);
        }
    }

    public class PolylineStyle
    {
        public System.Drawing.Color StrokeColor { get; set; }
    }

    public class Polyline : VectorMapItemBase
    {
        public PolylineStyle Style { get; } = new PolylineStyle();

        public bool Closed { get; set; }

        public event EventHandler GeometryChanged;

        public void Add(GeoPoint point) => Points.Add(point);

        public void Update(IEnumerable<GeoPoint> points)
        {
            Points.Clear();
            foreach (var point in points)
                Points.Add(point);
            GeometryChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Rectangle : VectorMapItemBase
    {
    }
}
