/*
 * Tests the rules by which TakReplayListener turns received CoT into rows. Updates to one uid
 * between flushes are merged, and the own uid gets a prefix. Starting again while recording closes
 * the first take, drawings parked before or outside a take stay out, and a take of fewer than two
 * events ends without a database. Plugin.Stop waits for RecordingStopped and returns the database
 * it carried.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TAKEngine.Core;
using WinTak.Common.CoT;
using WinTak.Common.Utils;
using WinTak.CursorOnTarget.Services;
using WinTak.Graphics;
using Xunit;
using static TakReplay.Tests.Plugin;

namespace TakReplay.Tests
{
    public class ListenerRulesTests
    {
        [Fact]
        public void UpdatesToOneUidBetweenFlushesAreMergedIntoTheLatest()
        {
            var plugin = new Plugin();
            plugin.Listener.StartAsync("merged.cpr", null, null).Wait();
            plugin.Receive(Cot("other", "a-f-G", 0, 0));
            // While the lock is held the worker cannot flush, so the three moving updates wait in
            // one batch and only the last, at lat 3, is kept.
            lock (plugin.Listener)
            {
                plugin.Receive(Cot("moving", "a-f-G", 1, 1));
                plugin.Receive(Cot("moving", "a-f-G", 2, 2));
                plugin.Receive(Cot("moving", "a-f-G", 3, 3));
            }

            // Two rows: one for other and one merged row for moving.
            Assert.Equal(2, plugin.Listener.NumEvents);
            var moving = Events(plugin.Stop()).Single(e => e.Uid == "moving");
            Assert.Equal(3, CotEvent.Parse(moving.Message).Point.Latitude);
        }

        [Fact]
        public void OwnUidsAreWrittenWithThePrefix()
        {
            var plugin = new Plugin();
            string own = PreferenceUtils.GetUid();
            plugin.Listener.StartAsync("own.cpr", null, null).Wait();
            plugin.Receive(Cot(own, "a-f-G", 1, 1));
            plugin.Receive(Cot("someone", "a-f-G", 1, 1));
            var events = Events(plugin.Stop());

            // The own uid is written as XXX. plus the uid, both in the row's Uid and inside the
            // XML; other uids stay as sent.
            var mine = events.Single(e => e.Uid == "XXX." + own);
            Assert.Contains("uid=\"XXX." + own + "\"", mine.Message);
            Assert.Contains(events, e => e.Uid == "someone");
        }

        [Fact]
        public void StartingWhileRecordingSavesThePreviousTakeBeforeTheNewOne()
        {
            var plugin = new Plugin();
            // Held off by the lock, the worker wakes only after each call has returned, as when it
            // is slow to wake.
            lock (plugin.Listener)
            {
                plugin.Listener.StartAsync("first.cpr", null, null).Wait();
                plugin.Receive(Cot("A", "a-f-G", 1, 1));
                plugin.Receive(Cot("B", "a-f-G", 1, 1));
            }
            // A second StartAsync, not Stop, ends the first take. RecordingStopped must carry
            // first.cpr with A and B, and the restart must return even while the worker is held
            // off.
            var first = plugin.Stop(() =>
            {
                Task restart;
                lock (plugin.Listener)
                    restart = plugin.Listener.StartAsync("second.cpr", null, null);
                Assert.True(restart.Wait(TimeSpan.FromSeconds(10)), "the restart did not return");
            });
            plugin.Receive(Cot("C", "a-f-G", 1, 1));
            plugin.Receive(Cot("D", "a-f-G", 1, 1));

            Assert.Equal(new[] { "A", "B" }, Events(first).Select(e => e.Uid));
            Assert.Equal(new[] { "C", "D" }, Events(plugin.Stop()).Select(e => e.Uid));
        }

        [Fact]
        public void ParkedDrawingCreatedWhilePausedOrAfterStopIsNotRecorded()
        {
            var plugin = new Plugin();
            var region = new Polyline();
            region.Update(new[] { new GeoPoint(40, 10), new GeoPoint(50, 10), new GeoPoint(50, 20), new GeoPoint(40, 20) });
            plugin.Listener.StartAsync("parked.cpr", region, null).Wait();
            // Both link points, 45,15 and 46,16, lie inside the lat 40 to 50, lon 10 to 20 region,
            // so only the pause or the stop may keep these drawings out.
            string Drawing(string uid) => Cot(uid, "u-d-f", 45, 15, "<link point=\"45,15\"/><link point=\"46,16\"/>");
            // The host holds back the first copies, so their items are created by later ones.
            EventHandler<CoTMessageArgument> holdBack = (s, e) => e.Handled = true;
            plugin.Get<ICotMessageReceiver>().PreviewMessageReceived += holdBack;
            plugin.Receive(Drawing("paused"));
            plugin.Receive(Drawing("stopped"));
            plugin.Get<ICotMessageReceiver>().PreviewMessageReceived -= holdBack;

            plugin.Listener.Pause();
            // This copy creates the held-back paused item during the pause, so the resumed take
            // must not record it.
            plugin.Receive(Drawing("paused"));
            plugin.Listener.StartAsync().Wait();
            plugin.Receive(Cot("A", "a-f-G", 45, 15));
            plugin.Receive(Cot("B", "a-f-G", 45, 15));
            var events = Events(plugin.Stop());
            plugin.Receive(Drawing("stopped"));

            Assert.Equal(new[] { "A", "B" }, events.Select(e => e.Uid));
        }

        [Fact]
        public void RecordingOfFewerThanTwoEventsIsReportedWithoutADatabase()
        {
            var plugin = new Plugin();
            plugin.Listener.StartAsync("short.cpr", null, null).Wait();
            plugin.Receive(Cot("only", "a-f-G", 1, 1));

            // One event is fewer than two, so RecordingStopped carries null and the listener is
            // left not recording.
            Assert.Null(plugin.Stop());
            Assert.False(plugin.Listener.IsRecording);
        }
    }
}
