/*
 * End-to-end recording tests. They cover a quick take of the map view saved by the stop button,
 * pause and resume, auto-record, a named take filtered by source and region, chat rows, deletes of
 * tracked items, and hiding and restoring the map around a replay. CoT comes from the configured
 * streaming URI unless another source is given.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using atakmap.cpp_cli.feature;
using Newtonsoft.Json;
using TAKEngine.Core;
using TakReplay.Models;
using WinTak.Common.CoT;
using WinTak.Common.Services;
using WinTak.Common.Utils;
using WinTak.CursorOnTarget.Services;
using WinTak.Display;
using WinTak.Graphics;
using WinTak.Net.Chat;
using Xunit;
using static TakReplay.Tests.Plugin;

namespace TakReplay.Tests
{
    public class RecordingTests
    {
        [Fact]
        public void QuickRecordOfTheMapViewIsSavedAsAReplayByTheStopButton()
        {
            var plugin = new Plugin();
            var stop = plugin.Host.GetButton("TakReplay_Buttons_RecordStopButton");
            Assert.False(stop.IsEnabled);
            // Envelope takes min lon, min lat, max lon, max lat, so the view covers lat 40 to 50
            // and lon 10 to 20; Plugin resets this shared static view to the whole world for the
            // next test.
            MapViewControl.ActiveMapView.Extent = new Envelope(10, 40, 20, 50);

            // With no arguments the take records the current view, so in-1 (45,15) and in-2
            // (42,12) are kept and out at lat 30 is dropped.
            plugin.Listener.StartAsync().Wait();
            Assert.True(stop.IsEnabled);
            plugin.Receive(Cot("in-1", "a-f-G", 45, 15));
            plugin.Receive(Cot("out", "a-h-G", 30, 15));
            plugin.Receive(Cot("in-2", "a-n-G", 42, 12));
            var database = plugin.Stop(stop.Click);

            Assert.False(stop.IsEnabled);
            // The saved name carries the stop time; the check against UtcNow expects that time in
            // UTC.
            var saved = DateTime.ParseExact(database.Name, "'replay_'yyyy-MM-dd_HH-mm-ss'.cpr'", CultureInfo.InvariantCulture);
            Assert.InRange(DateTime.UtcNow - saved, TimeSpan.Zero, TimeSpan.FromMinutes(1));
            Assert.True(File.Exists(Path.Combine(plugin.Directory, database.Name)));
            Assert.Equal(new[] { "in-1", "in-2" }, Events(database).Select(e => e.Uid));
        }

        [Fact]
        public void PauseDropsEventsUntilTheRecordingResumes()
        {
            var plugin = new Plugin();
            plugin.Listener.StartAsync().Wait();
            plugin.Receive(Cot("before", "a-f-G", 1, 1));
            plugin.Listener.Pause();
            plugin.Receive(Cot("paused", "a-f-G", 1, 1));
            // On a paused take, StartAsync with no arguments resumes it, so before and resumed
            // land in the same database.
            plugin.Listener.StartAsync().Wait();
            plugin.Receive(Cot("resumed", "a-f-G", 1, 1));

            Assert.Equal(new[] { "before", "resumed" }, Events(plugin.Stop()).Select(e => e.Uid));
        }

        [Fact]
        public void AutoRecordStartsAQuickRecordingWhenTheModuleStarts()
        {
            var on = new Plugin("tools/takreplay/autoRecord=true");
            Assert.True(on.Listener.IsRecording);
            // Auto-record opens a quick take named current.cpr; it is stopped here so it does not
            // outlive the test.
            Assert.Equal("current.cpr", on.Listener.Database.Name);
            on.Stop();

            var off = new Plugin();
            Assert.False(off.Listener.IsRecording);
        }

        [Fact]
        public void NamedRecordingKeepsOnlyTheChosenSourcesAndRegion()
        {
            var plugin = new Plugin();
            var region = new Polyline();
            region.Update(new[] { new GeoPoint(40, 10), new GeoPoint(50, 10), new GeoPoint(50, 20), new GeoPoint(40, 20) });
            plugin.Listener.StartAsync("named.cpr", region, new[] { Streaming }).Wait();

            plugin.Receive(Cot("inside", "a-f-G", 45, 15));
            // Same position as inside but from another server, so the source list drops it.
            plugin.Receive(Cot("other-source", "a-f-G", 45, 15), "tcp://otherserver:8087");
            plugin.Receive(Cot("outside", "a-f-G", 30, 0));
            // Its point at 30,0 is outside the region but a link at 45,15 is inside, so it is
            // kept; far-drawing has every point outside.
            plugin.Receive(Cot("crossing-drawing", "u-d-f", 30, 0, "<link point=\"30,0\"/><link point=\"45,15\"/>"));
            plugin.Receive(Cot("far-drawing", "u-d-f", 30, 0, "<link point=\"30,0\"/><link point=\"31,1\"/>"));
            var database = plugin.Stop();

            Assert.Equal("named.cpr", database.Name);
            var events = Events(database);
            Assert.Equal(new[] { "crossing-drawing", "inside" }, events.Select(e => e.Uid).OrderBy(u => u));
            Assert.All(events, e => Assert.Equal(Streaming, e.Source));
        }

        [Fact]
        public void ChatReceivedAndSentIsRecordedAsChatEvents()
        {
            var plugin = new Plugin();
            var chat = (ChatService)plugin.Get<IChatService>();
            plugin.Listener.StartAsync("chat.cpr", null, null).Wait();
            chat.Receive(new Message("m1", "hello", new ChatContact("ANDROID-bob", "Bob"), new ChatContact("me", "Me")));
            chat.Send(new Message("m2", "hi", new ChatContact("me", "Me"), new ChatContact("ANDROID-bob", "Bob")));
            var events = Events(plugin.Stop());

            Assert.Equal(2, plugin.Listener.NumChatMessages);
            Assert.All(events, e => Assert.Equal("chat", e.Type));
            var received = JsonConvert.DeserializeObject<ChatMessage>(events.Single(e => e.Uid == "m1").Message);
            // The message was addressed to a contact with id me, yet the row names the own uid and
            // callsign from the preferences as recipient.
            Assert.Equal(new[] { "hello", "ANDROID-bob", PreferenceUtils.GetUid(), PreferenceUtils.GetCallsign() },
                new[] { received.Content, received.FromId, received.ToId, received.ToName });
            Assert.Equal("Bob", events.Single(e => e.Uid == "m1").Source);
            var sent = JsonConvert.DeserializeObject<ChatMessage>(events.Single(e => e.Uid == "m2").Message);
            Assert.Equal(new[] { PreferenceUtils.GetUid(), "ANDROID-bob" }, new[] { sent.FromId, sent.ToId });
        }

        [Fact]
        public void RemovedMapItemIsRecordedAsDeleteWhenTheRecordingTracksIt()
        {
            var plugin = new Plugin();
            plugin.Receive(Cot("untracked", "a-f-G", 1, 1));
            plugin.Listener.StartAsync("delete.cpr", null, null).Wait();
            plugin.Receive(Cot("gone", "a-f-G", 1, 1));
            plugin.Receive(Cot("delete-1", "t-x-d-d", 0, 0, "<link uid=\"gone\"/>"));
            plugin.Receive(Cot("delete-2", "t-x-d-d", 0, 0, "<link uid=\"untracked\"/>"));
            var events = Events(plugin.Stop());

            // Deleting tracked gone adds a DELETE row under its uid; untracked arrived before the
            // take, so its delete adds nothing.
            Assert.Equal("DELETE", events.Last(e => e.Uid == "gone").Message);
            Assert.DoesNotContain(events, e => e.Uid == "untracked");
        }

        [Fact]
        public void ClearingHidesTheMapAndResettingRestoresIt()
        {
            var plugin = new Plugin();
            var finder = plugin.Get<IMapItemFinderService>();
            plugin.Receive(Cot("live", "a-f-G", 1, 1));
            // Clearing hides items already on the map and remembers them, so ResetMapAsync can
            // bring them back.
            plugin.Listener.ClearMapAsync().Wait();
            Assert.False(finder.GetMapItem("live").Visible);
            Assert.True(plugin.Listener.WasItemHiddenOnStart("live"));

            // Sent with Constants.ReplayUri as source, like a replayed event; the reset removes
            // that item and shows live again.
            plugin.Get<ICotMessageSender>().Process(new CoTMessageArgument(CotEvent.Parse(Cot("replayed", "a-f-G", 2, 2))) { ServiceUri = Constants.ReplayUri });
            plugin.Listener.ResetMapAsync(new[] { "replayed", "live" }).Wait();

            Assert.Null(finder.GetMapItem("replayed"));
            Assert.True(finder.GetMapItem("live").Visible);
        }
    }
}
