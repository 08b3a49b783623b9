/*
 * Checks ServerRecordingOption building a recording from a server's history, served from a file by
 * HistoryServer. CreateDatabaseAsync keeps events within the time range, and within the box when
 * one is given, in time order. Rows take the streaming URI as source, and the result is null once
 * the server is gone.
 */
using System;
using System.IO;
using System.Linq;
using atakmap.cpp_cli.feature;
using MartiServer;
using TakReplay.CreationOptions;
using WinTak.Common.Services;
using Xunit;
using static TakReplay.Tests.Plugin;

namespace TakReplay.Tests
{
    public class ServerRecordingTests
    {
        /// <summary>
        /// Adds a UTC time attribute, on one fixed day, to the CoT made by Cot.
        /// </summary>
        private static string Event(string uid, string time, double lat, double lon) =>
            Cot(uid, "a-f-G", lat, lon).Replace("how=\"m-g\"", $"how=\"m-g\" time=\"2026-12-13T{time}Z\"");

        [Fact]
        public void DownloadKeepsTheRangeAndBoxInTimeOrderAndGivesNullWithoutAServer()
        {
            var plugin = new Plugin();
            var file = Path.Combine(Directory.CreateDirectory(plugin.Directory).FullName, "history.xml");
            File.WriteAllText(file, "<events>" + Event("A", "10:05:00", 38.9, -77.0) + Event("B", "10:01:00", 38.9, -77.1) +
                Event("A", "10:02:00", 38.9, -77.0) + Event("C", "10:04:00", 40.0, -75.0) + Event("B", "09:30:00", 38.9, -77.1) +
                Event("C", "11:00:00", 40.0, -75.0) + "</events>");
            var server = plugin.Get<ICommunicationService>().GetStreamingConnections().First().Uri;
            DateTime start = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc), end = start.AddMinutes(30);
            var option = new ServerRecordingOption();

            using (new HistoryServer(file, "http://127.0.0.1:8080/"))
            {
                var all = option.CreateDatabaseAsync(server, start, end, "range.cpr").Result;
                // The range is 10:00 to 10:30, so B 10:01, A 10:02, C 10:04 and A 10:05 stay in
                // time order, while B 09:30 and C 11:00 drop out.
                Assert.Equal(new[] { "B", "A", "C", "A" }, Events(all).Select(e => e.Uid));
                Assert.Equal(Streaming, Events(all)[0].Source);
                var boxed = option.CreateDatabaseAsync(server, start, end, "box.cpr", new Envelope(-78, 38, -76, 39)).Result;
                // The box spans lon -78 to -76 and lat 38 to 39, so C at lat 40, lon -75 drops
                // out.
                Assert.Equal(new[] { "B", "A", "A" }, Events(boxed).Select(e => e.Uid));
            }

            Assert.Null(option.CreateDatabaseAsync(server, start, end, "down.cpr").Result);
        }
    }
}
