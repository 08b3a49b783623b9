/*
 * Recording exporter, found through MEF as an IRecordingExporter, that writes replay tracks as
 * KMZ. TrackLineExporter builds the track items; this class supplies the labels, the kmz extension
 * and the writer.
 */
using System.ComponentModel.Composition;
using WinTak.CursorOnTarget.Routes;
using WinTak.Common.Properties;
using WinTak.Export;
using WinTak.Graphics;
using Resources = TakReplay.Properties.Resources;

namespace TakReplay.Export
{
    [Export(typeof(IRecordingExporter))]
    internal class KmzTrackLineExporter : TrackLineExporter
    {
        private IRoutePreferences _routePreferences;

        /// <summary>
        /// MEF supplies the route preferences, which are passed on to each KMLZExporter.
        /// </summary>
        [ImportingConstructor]
        public KmzTrackLineExporter(IRoutePreferences routePreferences)
        {
            _routePreferences = routePreferences;
        }

        public override string Description
        {
            get
            {
                return TakReplay.Properties.Resources.ExportToKmz;
            }
        }

        public override string FileExtension
        {
            get
            {
                return "kmz";
            }
        }

        public override string Title
        {
            get
            {
                return WinTak.Common.Properties.Resources.Kmz;
            }
        }

        protected override AExporter GetExporter(MapItem[] mapItems, string fileName)
        {
            // Passing true is the only difference from the KML exporter's writer call, which
            // passes false.
            return new KMLZExporter(mapItems, fileName, _routePreferences, true);
        }
    }
}
