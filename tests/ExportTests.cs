/*
 * Runs every IRecordingExporter in the host container over one recording and checks the files they
 * write. Only uids with at least two positions become tracks, and a track takes the contact
 * callsign when one is given. KML colours are checked per track, and the KMZ must hold the same
 * KML as doc.kml.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using TakReplay.Export;
using TakReplay.Models;
using TakReplay.Services;
using Xunit;
using static TakReplay.Tests.Plugin;

namespace TakReplay.Tests
{
    public class ExportTests
    {
        [Fact]
        public void TracksOfARecordingAreExportedAsGpxKmlAndKmz()
        {
            var plugin = new Plugin();
            var database = new TakReplayDatabase("tracks.cpr");
            string team = "<__group role=\"Team Member\" name=\"Cyan\"/><contact callsign=\"Friend\"/>";
            // F and H each have two positions. Single has one, drawing is a u-d-f item later
            // deleted, and chat is not CoT, so none of those three may yield a track.
            database.AddEvents(new[]
            {
                new EventRecord("F", "cot", Cot("F", "a-f-G", 1, 2, team), "s", 1),
                new EventRecord("H", "cot", Cot("H", "a-h-G", 5, 6), "s", 2),
                new EventRecord("single", "cot", Cot("single", "a-n-G", 9, 9), "s", 3),
                new EventRecord("drawing", "cot", Cot("drawing", "u-d-f", 9, 9), "s", 4),
                new EventRecord("chat", "chat", "{}", "s", 5),
                new EventRecord("F", "cot", Cot("F", "a-f-G", 3, 4, team), "s", 6),
                new EventRecord("H", "cot", Cot("H", "a-h-G", 7, 8), "s", 7),
                new EventRecord("drawing", "cot", "DELETE", "s", 8),
            });
            // Keyed by exporter Title; each ExportAsync result is the path of the file it wrote.
            var exported = plugin.Host.Container.GetExportedValues<IRecordingExporter>().ToDictionary(e => e.Title, e => e.ExportAsync(database).Result);

            var gpx = XDocument.Load(exported["GPX"]);
            var tracks = gpx.Descendants().Where(e => e.Name.LocalName == "trk").ToList();
            Assert.Equal(new[] { "Friend", "H" }, tracks.Select(t => t.Elements().First(e => e.Name.LocalName == "name").Value));
            Assert.Equal(new[] { "1", "3" }, tracks[0].Descendants().Where(e => e.Name.LocalName == "trkpt").Select(p => p.Attribute("lat").Value));

            var kml = XDocument.Load(exported["KML"]);
            // KML colours are aabbggrr, so ffffff00 is opaque cyan for F's Cyan team and ff0000ff
            // is opaque red for H.
            Assert.Equal(new[] { "ffffff00", "ff0000ff" }, Colors(kml));
            // KML writes lon,lat,alt, so F's points at lat 1 lon 2 and lat 3 lon 4 become 2,1,0
            // and 4,3,0.
            Assert.Equal("2,1,0 4,3,0", kml.Descendants().First(e => e.Name.LocalName == "coordinates").Value);

            using (var kmz = ZipFile.OpenRead(exported["KMZ"]))
            using (var doc = kmz.GetEntry("doc.kml").Open())
                Assert.Equal(Colors(kml), Colors(XDocument.Load(doc)));
            foreach (var file in exported.Values)
                File.Delete(file);
        }

        /// <summary>
        /// Keeps document order, so the KML and KMZ lists compare element by element.
        /// </summary>
        private static IEnumerable<string> Colors(XDocument kml) =>
            kml.Descendants().Where(e => e.Name.LocalName == "color").Select(c => c.Value).ToList();
    }
}
