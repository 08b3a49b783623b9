// Stand-in for the host's Cursor-on-Target model (WinTak.Common.CoT, WinTak.CursorOnTarget.*):
// CoT events read from XML, the message arguments of the CoT flow, team colours and polyline CoT.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using TAKEngine.Core;
using WinTak.Common.CoT;
using WinTak.Common.Utils;
using WinTak.Graphics;

namespace WinTak.Common.CoT
{
    public class CotEvent
    {
        private readonly XmlDocument _doc;

        public CotEvent(XmlDocument doc)
        {
            _doc = doc;
            var ev = (XmlElement)doc.SelectSingleNode("/event");
            Uid = ev.GetAttribute("uid");
            Type = ev.GetAttribute("type");
            var point = (XmlElement)ev.SelectSingleNode("point");
            if (point != null)
                Point = new GeoPoint(double.Parse(point.GetAttribute("lat"), CultureInfo.InvariantCulture), double.Parse(point.GetAttribute("lon"), CultureInfo.InvariantCulture));
            Detail = new CotDetail((XmlElement)ev.SelectSingleNode("detail"));
        }

        public static CotEvent Parse(string xml) => new CotEvent(XmlUtils.LoadFromString(xml, true));

        public string Uid { get; }

        public string Type { get; }

        public GeoPoint Point { get; }

        public CotDetail Detail { get; }

        public XmlDocument ToXml() => (XmlDocument)_doc.Clone();

        public override string ToString() => _doc.DocumentElement.OuterXml;
    }

    public class CotDetail
    {
        private readonly XmlElement _detail;

        internal CotDetail(XmlElement detail)
        {
            _detail = detail;
        }

        public string GetDetailAttribute(string element, string attribute) => (_detail?.SelectSingleNode(element) as XmlElement)?.GetAttribute(attribute);
    }

    public class CoTMessageArgument : EventArgs
    {
        public CoTMessageArgument(CotEvent cotEvent)
        {
            CotEvent = cotEvent;
            Message = cotEvent.ToXml();
        }

        public string Uid => CotEvent.Uid;

        public string Type => CotEvent.Type;

        public XmlDocument Message { get; }

        public CotEvent CotEvent { get; }

        public Uri ServiceUri { get; set; }

        public string RemoteEndpoint { get; set; }

        public bool Handled { get; set; }
    }
}

namespace WinTak.CursorOnTarget
{
    public static class CoTIcon
    {
        private static readonly Dictionary<string, Color> TeamColors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "White", Color.White }, { "Yellow", Color.Yellow }, { "Orange", Color.Orange }, { "Magenta", Color.Magenta },
            { "Red", Color.Red }, { "Maroon", Color.Maroon }, { "Purple", Color.Purple }, { "Dark Blue", Color.DarkBlue },
            { "Blue", Color.Blue }, { "Cyan", Color.Cyan }, { "Teal", Color.Teal }, { "Green", Color.Green },
            { "Dark Green", Color.DarkGreen }, { "Brown", Color.Brown }
        };

        /// <summary>The team's colour; null for an unknown team.</summary>
        public static Color? GetMarkerColor(string cotType, string teamName)
        {
            return teamName != null && TeamColors.TryGetValue(teamName, out Color color) ? color : (Color?)null;
        }
    }
}

namespace WinTak.CursorOnTarget.Routes
{
    public interface IRoutePreferences
    {
    }

    [Export(typeof(IRoutePreferences))]
    internal class RoutePreferences : IRoutePreferences
    {
    }
}

namespace WinTak.CursorOnTarget.Routes.Models
{
    public class PolylineData
    {
        private MapItem _item;

        public static PolylineData CreatePolylineDataFromMapObject(MapItem item) => new PolylineData { _item = item };

        /// <summary>A "u-d-f" event whose links are the points of the item's polyline.</summary>
        public CotEvent ToCot()
        {
            var poly = (Polyline)_item.MapItems.GetItem("poly");
            var first = poly.Points.FirstOrDefault();
            string uid = _item.Properties.TryGetValue("uid", out object u) ? (string)u : _item.Uid;
            var xml = new XmlDocument();
            var ev = xml.AppendChild(xml.CreateElement("event")) as XmlElement;
            ev.SetAttribute("version", "2.0");
            ev.SetAttribute("uid", uid);
            ev.SetAttribute("type", "u-d-f");
            ev.SetAttribute("how", "h-e");
            var point = (XmlElement)ev.AppendChild(xml.CreateElement("point"));
            point.SetAttribute("lat", (first?.Latitude ?? 0).ToString(CultureInfo.InvariantCulture));
            point.SetAttribute("lon", (first?.Longitude ?? 0).ToString(CultureInfo.InvariantCulture));
            var detail = ev.AppendChild(xml.CreateElement("detail"));
            foreach (var p in poly.Points)
                ((XmlElement)detail.AppendChild(xml.CreateElement("link"))).SetAttribute("point", string.Format(CultureInfo.InvariantCulture, "{0},{1}", p.Latitude, p.Longitude));
            var contact = (XmlElement)detail.AppendChild(xml.CreateElement("contact"));
            contact.SetAttribute("callsign", MapObjectUtils.GetCallsign(_item));
            return new CotEvent(xml);
        }
    }
}
