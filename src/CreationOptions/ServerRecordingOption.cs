/*
 * Builds a replay database from a server's stored history. It sends one GET request for a start
 * and end time, and optionally a bounding box, to the server's CoT query endpoint. It turns each
 * returned event element into an EventRecord with a Unix millisecond time, sorts the records by
 * time and writes them into a new TakReplayDatabase. It returns null for a null URI, a non-success
 * status, or any exception, which is written to the console.
 */
using atakmap.cpp_cli.feature;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using TakReplay.Models;
using TakReplay.Services;
using WinTak.Net;


namespace TakReplay.CreationOptions
{
    internal class ServerRecordingOption
    {
        /// <summary>
        /// Start and end times are written with this pattern in the invariant culture, exactly as
        /// passed in, with no time zone conversion.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.FFFZ";
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        internal ServerRecordingOption()
        {
        }

        public string Title => Properties.Resources.CreateServerRecording;

        public async Task<TakReplayDatabase> CreateDatabaseAsync(Uri serverUri, DateTime startTime, DateTime endTime, string fileName, Envelope envelope = null)
        {
            if (serverUri == null)
                return null;

            string protocol = "http";
            string port = "8080";

            string scheme = serverUri.Scheme.ToLower();
            if (scheme == "ssl" || scheme == "https")
            {
                protocol = "https";
                port = "8443";
            }

            try
            {
                string source = serverUri.OriginalString;
                string address = string.Format(CultureInfo.InvariantCulture, "{0}://{1}:{2}/Marti/api/cot/sa?start={3}&end={4}", protocol, serverUri.Host, port, startTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture), endTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture));
                if (envelope != null)
                {
                    var left = envelope.getMinX();
                    var bottom = envelope.getMinY();
                    var right = envelope.getMaxX();
                    var top = envelope.getMaxY();


                    // Minimum X and Y become left and bottom, and maximum X and Y become right and
                    // top, written in the invariant culture so decimals always use a dot.
                    address += string.Format(CultureInfo.InvariantCulture, "&left={0}&bottom={1}&right={2}&top={3}", left, bottom, right, top);
                }

                using (TakHttpClient client = new TakHttpClient())
                {
                    // The long timeout lets a large history download finish.
                    client.Timeout = TimeSpan.FromMinutes(10);
                    HttpResponseMessage response = await client.GetAsync(address).ConfigureAwait(false);

                    if (!response.IsSuccessStatusCode)
                        return null;

                    List<EventRecord> eventRecords = new List<EventRecord>();

                    using (Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (XmlReader reader = XmlReader.Create(stream))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(reader);

                        foreach (XmlNode node in doc.SelectNodes("/events/event"))
                        {
                            // A missing uid or time attribute throws, and the catch below makes
                            // the whole download return null.
                            XmlNode uidNode = node.SelectSingleNode("@uid");
                            DateTime time = DateTime.Parse(node.SelectSingleNode("@time").Value).ToUniversalTime();
                            TimeSpan timeSpan = TimeSpan.FromTicks(time.Ticks - UnixEpoch.Ticks);
                            // Milliseconds since the Unix epoch, rounded. For example,
                            // 1970-01-01T00:00:01.5Z gives 1500.
                            long unixTime = (long)Math.Round(timeSpan.TotalMilliseconds, 0);
                            string uid = uidNode.Value;
                            string xml = node.OuterXml;
                            // The full event XML is stored with type "cot" and the server URI as
                            // its source.
                            EventRecord eventRecord = new EventRecord(uid, "cot", xml, source, unixTime);
                            eventRecords.Add(eventRecord);
                        }

                        // Records are sorted by time before insertion, so the database receives
                        // them in time order whatever order the server sent them in.
                        eventRecords.Sort((EventRecord er1, EventRecord er2) => er1.Time.CompareTo(er2.Time));

                        var database = new TakReplayDatabase(fileName);
                        database.AddEvents(eventRecords);

                        return database;
                    }
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.ToString());
            }

            return null;
        }
    }
}
