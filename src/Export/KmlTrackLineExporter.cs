/*
 * Recording exporter, found through MEF as an IRecordingExporter, that writes replay tracks as
 * KML. TrackLineExporter builds the track items; this class supplies the labels, the kml extension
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
    internal class KmlTrackLineExporter : TrackLineExporter
    {
        private IRoutePreferences _routePreferences;

        /// <summary>
        /// MEF supplies the route preferences, which are passed on to each KMLZExporter.
        /// </summary>
        [ImportingConstructor]
        public KmlTrackLineExporter(IRoutePreferences routePreferences)
        {
            _routePreferences = routePreferences;
        }

        public override string Description
        {
            get
            {
                return TakReplay.Properties.Resources.ExportToKml;
            }
        }

        public override string FileExtension
        {
            get
            {
                return "kml";
            }
        }

        public override string Title
        {
            get
            {
                return WinTak.Common.Properties.Resources.Kml;
            }
        }

        protected override AExporter GetExporter(MapItem[] mapItems, string fileName)
        {
            // Passing false is the only difference from the KMZ exporter's writer call, which
            // passes true.
            return new KMLZExporter(mapItems, fileName, _routePreferences, false);
        }
    }
}
