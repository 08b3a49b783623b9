// Stand-in for the host's track writers (WinTak.Export): GPX 1.1, and KML or KMZ (a zip holding
// doc.kml), one track per item from its "poly" child.
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using WinTak.CursorOnTarget.Routes;
using WinTak.Graphics;

namespace WinTak.Export
{
    public abstract class AExporter
    {
        protected AExporter(MapItem[] mapItems, string fileName)
        {
            MapItems = mapItems;
            FileName = fileName;
        }

        protected MapItem[] MapItems { get; }

        protected string FileName { get; }

        /// <summary>Writes the file, creating its folder, and returns its path.</summary>
        public string Export()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
            using (var stream = File.Create(FileName))
                Write(stream);
            return FileName;
        }

        protected abstract void Write(Stream stream);

        protected static Polyline Track(MapItem item) => (Polyline)item.MapItems.GetItem("poly");

        protected static string Name(MapItem item) => (string)item.Properties["callsign"];

        protected static string Number(double value) => value.ToString(CultureInfo.InvariantCulture);
    }

    public class GPXExporter : AExporter
    {
        private static readonly XNamespace Gpx = "http://www.topografix.com/GPX/1/1";

        public GPXExporter(MapItem[] mapItems, string fileName) : base(mapItems, fileName)
        {
        }

        protected override void Write(Stream stream)
        {
            new XDocument(new XElement(Gpx + "gpx", new XAttribute("version", "1.1"), new XAttribute("creator", "TakReplay"),
                MapItems.Select(item => new XElement(Gpx + "trk", new XElement(Gpx + "name", Name(item)), new XElement(Gpx + "trkseg",
                    Track(item).Points.Select(p => new XElement(Gpx + "trkpt", new XAttribute("lat", Number(p.Latitude)), new XAttribute("lon", Number(p.Longitude))))))))).Save(stream);
        }
    }

    public class KMLZExporter : AExporter
    {
        private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";
        private readonly bool _kmz;

        public KMLZExporter(MapItem[] mapItems, string fileName, IRoutePreferences routePreferences, bool kmz) : base(mapItems, fileName)
        {
            _kmz = kmz;
        }

        protected override void Write(Stream stream)
        {
            var doc = new XDocument(new XElement(Kml + "kml", new XElement(Kml + "Document", MapItems.Select(item =>
            {
                var track = Track(item);
                var c = track.Style.StrokeColor;
                return new XElement(Kml + "Placemark", new XElement(Kml + "name", Name(item)),
                    new XElement(Kml + "Style", new XElement(Kml + "LineStyle", new XElement(Kml + "color", $"{c.A:x2}{c.B:x2}{c.G:x2}{c.R:x2}"))),
                    new XElement(Kml + "LineString", new XElement(Kml + "coordinates",
                        string.Join(" ", track.Points.Select(p => Number(p.Longitude) + "," + Number(p.Latitude) + ",0")))));
            }))));
            if (!_kmz)
            {
                doc.Save(stream);
                return;
            }
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            using (var entry = zip.CreateEntry("doc.kml").Open())
                doc.Save(entry);
        }
    }
}
