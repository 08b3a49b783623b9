// Stand-in for the host's common library (WinTak.Common.*): the settings store, the per-user folder,
// the connections list, utilities, messages and the host's own strings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using TAKEngine.Core;
using WinTak.Graphics;

namespace WinTak.Common.Preferences
{
    public static class Environment
    {
        public static string UserApplicationDataPath => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "MapHost");
    }
}

namespace WinTak.Common.Properties
{
    public class Resources
    {
        public static string Gpx => "GPX";
        public static string Kml => "KML";
        public static string Kmz => "KMZ";
        public static string Done => "Done";
        public static string Import => "Import";
    }
}

namespace WinTak.Common.Support
{
    public interface IUserGuideProvider
    {
        string Name { get; }
        string FileName { get; }
        Uri Icon { get; }
        Uri ResourceUri { get; }
    }
}

namespace WinTak.Common.Commo
{
    public class StreamingConnection
    {
        public StreamingConnection(Uri uri)
        {
            Uri = uri;
        }

        public string Name => Uri.Host;

        public Uri Uri { get; }
    }

    public class InputConnection
    {
        /// <summary>A multicast address (224-239.x.x.x) is the group listened to; any other host means unicast.</summary>
        public InputConnection(Uri uri)
        {
            Name = uri.OriginalString;
            Scheme = uri.Scheme;
            Port = uri.Port;
            McastList = new List<string> { uri.Host };
            HasUnicast = !(IPAddress.TryParse(uri.Host, out IPAddress address) && address.GetAddressBytes()[0] >= 224 && address.GetAddressBytes()[0] <= 239);
        }

        public string Name { get; }
        public string Scheme { get; }
        public bool HasUnicast { get; }
        public IList<string> McastList { get; }
        public int Port { get; }
        public bool ForGenericData { get; }
    }
}

namespace WinTak.Common.Services
{
    using WinTak.Common.CoT;
    using WinTak.Common.Commo;

    public interface ICommunicationService
    {
        IEnumerable<StreamingConnection> GetStreamingConnections();
        IEnumerable<InputConnection> GetInputConnections();
        event EventHandler<CoTMessageArgument> PreviewCotBroadcast;
    }

    public interface IMapItemFinderService
    {
        MapItem GetMapItem(string uid);
        event EventHandler<MapItemEventArgs> Created;
        event EventHandler<MapItemEventArgs> Removed;
    }
}

namespace WinTak.Common.Messaging
{
    public class FocusMapMessage
    {
        public FocusMapMessage(IEnumerable<GeoPoint> points)
        {
        }
    }
}

namespace WinTak.Common.Coords
{
    public static class GeoPointHelper
    {
        public static bool CompareLatLon(GeoPoint a, GeoPoint b) => a.Latitude == b.Latitude && a.Longitude == b.Longitude;
    }
}

namespace WinTak.Common.Utils
{
    /// <summary>The host's one settings store, keyed by path (such as "tools/takreplay/autoRecord").</summary>
    public static class PreferenceUtils
    {
        private static readonly ConcurrentDictionary<string, string> Settings = new ConcurrentDictionary<string, string>();

        public static string GetSettingsValue(string key, string defaultValue) => Settings.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetSettingsValue(string key, string value) => Settings[key] = value;

        public static string GetUid() => GetSettingsValue("identity/uid", "ANDROID-" + System.Environment.MachineName);

        public static string GetCallsign() => GetSettingsValue("identity/callsign", System.Environment.MachineName);
    }

    public static class MapItemUtils
    {
        public static IEnumerable<GeoPoint> GetBoundaryPoints(this Rectangle rectangle) => rectangle.Points.ToList();
    }

    public static class UnitFormatter
    {
        public static string FormatPosition(GeoPoint position) => string.Format(CultureInfo.InvariantCulture, "{0:F5}, {1:F5}", position.Latitude, position.Longitude);
    }

    public static class XmlUtils
    {
        public static XmlDocument LoadFromString(string xml, bool preserveWhitespace)
        {
            var doc = new XmlDocument { PreserveWhitespace = preserveWhitespace };
            doc.LoadXml(xml);
            return doc;
        }
    }

    public static class MapObjectUtils
    {
        /// <summary>detail/contact/@callsign of the item's source CoT, else the uid.</summary>
        public static string GetCallsign(MapItem item)
        {
            var source = item.GetSourceDocument();
            var callsign = source?.SelectSingleNode("/event/detail/contact/@callsign")?.Value;
            return string.IsNullOrEmpty(callsign) ? source?.SelectSingleNode("/event/@uid")?.Value ?? item.Uid : callsign;
        }
    }

    public static class FileSystemUtils
    {
        public static string GetValidFileName(string name, string replacement) =>
            string.Join(replacement, name.Split(Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray()));
    }
}
