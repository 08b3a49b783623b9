/*
 * Turns a replay recording into track lines for export. Each CoT event of a unit or point type
 * adds its point to a polyline keyed by the event's uid. Tracks with fewer than two points are
 * dropped, and each remaining one is rewritten as a CoT track event. Subclasses choose only the
 * file format, through their labels, extension and GetExporter. ExportAsync calls GetFileName
 * first, then reads and writes on a thread-pool task whose result is whatever the writer's Export
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using WinTak.CursorOnTarget;
using WinTak.CursorOnTarget.Routes;
using WinTak.CursorOnTarget.Routes.Models;
using WinTak.Common.CoT;
using WinTak.Common.Utils;
using WinTak.Export;
using WinTak.Graphics;
using TakReplay.Models;
using TakReplay.Services;

namespace TakReplay.Export
{
    internal abstract class TrackLineExporter : IRecordingExporter
    {
        public abstract string Description { get; }

        public abstract string FileExtension { get; }

        public abstract string Title { get; }

        protected abstract AExporter GetExporter(MapItem[] mapItems, string fileName);

        public Task<string> ExportAsync(TakReplayDatabase replayDatabase)
        {
            string fileName = GetFileName(replayDatabase);
            if (fileName == null)
            {
                return Task.FromResult<string>(null);
            }

            return Task.Run(async () =>
            {
                fileName = fileName + "." + FileExtension;
                // One composite item per uid, holding a marker and a polyline. The polyline
                // collects that uid's points in the order the database returns its events.
                Dictionary<string, MapItem> objects = new Dictionary<string, MapItem>();
                foreach (EventRecord evt in await replayDatabase.GetEventsAsync())
                {
                    // Only records of type cot count, and a record whose message is DELETE is
                    // skipped before any XML parsing.
                    if (evt.Type != "cot" || evt.Message == "DELETE")
                    {
                        continue;
                    }
                    try
                    {
                        XmlDocument doc = XmlUtils.LoadFromString(evt.Message, true);
                        CotEvent cotEvent = new CotEvent(doc);
                        if (!(cotEvent.Type.StartsWith("a") || cotEvent.Type.StartsWith("b-m-p")))
                        {
                            continue;
                        }

                        Polyline polyline = null;
                        if (!objects.TryGetValue(evt.Uid, out var mapItem))
                        {
                            mapItem = new CompositeMapItem();
                            mapItem.Properties["source"] = doc;
                            mapItem.Properties["callsign"] = MapObjectUtils.GetCallsign(mapItem);
                            mapItem.Properties["uid"] = evt.Uid;
                            mapItem.Properties["height"] = string.Empty;
                            mapItem.Properties["height_unit"] = string.Empty;
                            mapItem.Properties["type"] = "u-d-f";
                            polyline = new Polyline();
                            polyline.Style.StrokeColor = GetColorFromEvent(cotEvent);
                            MapMarker marker = new MapMarker();
                            if (mapItem is CompositeMapItem item)
                            {
                                item.AddItem("marker", marker);
                                item.AddItem("poly", polyline);
                                objects.Add(evt.Uid, mapItem);
                            }
                        }
                        else
                        {
                            polyline = (Polyline)mapItem.MapItems.GetItem("poly");
                        }
                        polyline.Add(cotEvent.Point);
                    }
                    catch (Exception e)
                    {
                        // A record that fails to parse or convert is written to the console and
                        // skipped, and the export goes on.
                        Console.WriteLine(e.ToString());
                    }
                }
                // The keys are copied with ToArray because removing entries while enumerating the
                // dictionary's live key collection would throw.
                foreach (string key in objects.Keys.ToArray())
                {
                    MapItem mapItem = objects[key];

                    // A single point can't form a line. A uid with points p1 and p2 stays; one
                    // with only p1 is removed and disposed.
                    if (((Polyline)mapItem.MapItems.GetItem("poly")).Points.Count < 2)
                    {
                        objects.Remove(key);
                        mapItem.Dispose();
                    }
                    else
                    {
                        // Each remaining item gets a CoT event built from its polyline. The event
                        // is stored both as itself and as XML under source, replacing the first
                        // event's document.
                        PolylineData polyLineData = PolylineData.CreatePolylineDataFromMapObject(mapItem);
                        CotEvent trackEvent = polyLineData.ToCot();
                        mapItem.Properties["cot-event"] = trackEvent;
                        mapItem.Properties["source"] = trackEvent.ToXml();
                    }
                }
                return GetExporter(objects.Values.ToArray(), fileName).Export();
            });
        }

        /// <summary>
        /// Picks the line colour from the CoT type prefix: a-h red, a-u yellow, a-n green, a-f blue
        /// unless a team colour applies, and any other type, such as b-m-p, white.
        /// </summary>
        private Color GetColorFromEvent(CotEvent cotEvent)
        {
            if (cotEvent.Type.StartsWith("a-h"))
            {
                return Color.Red;
            }
            if (cotEvent.Type.StartsWith("a-u"))
            {
                return Color.Yellow;
            }
            if (cotEvent.Type.StartsWith("a-n"))
            {
                return Color.Green;
            }
            if (cotEvent.Type.StartsWith("a-f"))
            {
                // A friendly event with a non-empty __group role gets its marker colour looked up
                // by group name. If no colour comes back, blue is used.
                if (!string.IsNullOrEmpty(cotEvent.Detail.GetDetailAttribute("__group", "role")))
                {
                    string detailAttribute = cotEvent.Detail.GetDetailAttribute("__group", "name");
                    Color? markerColor = CoTIcon.GetMarkerColor(cotEvent.Type, detailAttribute);
                    if (markerColor.HasValue)
                    {
                        return markerColor.Value;
                    }
                }
                return Color.Blue;
            }
            return Color.White;
        }

        protected string GetFileName(TakReplayDatabase replayDatabase)
        {
            // The path is WinTAK\Export under the user's Personal folder. The suffix is the UTC
            // day of month plus the time to the second, always ten characters.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "WinTAK");
            path = Path.Combine(path, "Export");
            string suffix = DateTime.UtcNow.ToString(".dd.HHmmss");
            // The name is cut so that path, name and suffix stay within 254 characters. With a
            // 40-character path, maxLength is 254 − 40 − 10 = 204.
            int maxLength = 254 - path.Length - suffix.Length;
            string name = FileSystemUtils.GetValidFileName(replayDatabase.Name, "_");
            if (name.Length > maxLength)
            {
                name = name.Substring(0, maxLength);
            }
            name += suffix;
            return Path.Combine(path, name);
        }
    }
}
