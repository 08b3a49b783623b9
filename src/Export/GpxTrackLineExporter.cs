/*
 * Recording exporter, found through MEF as an IRecordingExporter, that writes replay tracks to a
 * GPX file. The shared TrackLineExporter base builds the track items; this class supplies only the
 * labels, the gpx extension and a GPXExporter to write them.
 */
using System.ComponentModel.Composition;
using WinTak.Common.Properties;
using WinTak.Export;
using WinTak.Graphics;

namespace TakReplay.Export
{
    [Export(typeof(IRecordingExporter))]
    internal class GpxTrackLineExporter : TrackLineExporter
    {
        public override string Description
        {
            get
            {
                return TakReplay.Properties.Resources.ExportToGpx;
            }
        }

        public override string FileExtension
        {
            get
            {
                return "gpx";
            }
        }

        public override string Title
        {
            get
            {
                return WinTak.Common.Properties.Resources.Gpx;
            }
        }

        protected override AExporter GetExporter(MapItem[] mapItems, string fileName)
        {
            return new GPXExporter(mapItems, fileName);
        }
    }
}
