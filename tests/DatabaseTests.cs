/*
 * Tests TakReplayDatabase on its own. Rows come back in insert order, each linked to the previous
 * row of its uid, and the count is cached per instance. SaveAs refuses a taken name, a nameless
 * database starts empty, and a listener recording is created in the folder set in the preferences.
 * Every test first builds a Plugin, which points recordings at a fresh temporary folder, so files
 * with the same name in different tests never meet.
 */
using System;
using System.IO;
using System.Linq;
using TakReplay.Models;
using TakReplay.Preferences;
using TakReplay.Services;
using Xunit;
using static TakReplay.Tests.Plugin;

namespace TakReplay.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// A cot row from source test whose message is a position at 1,1; the round trip must
        /// return this XML unchanged.
        /// </summary>
        private static EventRecord Record(string uid, long time) => new EventRecord(uid, "cot", Cot(uid, "a-f-G", 1, 1), "test", time);

        [Fact]
        public void EventsComeBackInOrderWithTheIndexOfTheUidsPreviousEvent()
        {
            new Plugin();
            var database = new TakReplayDatabase("round-trip.cpr");
            database.AddEvents(new[] { Record("A", 1000), Record("B", 2000), Record("B", 2500), Record("A", 3000) });

            var events = Events(database);
            Assert.Equal(new[] { "A", "B", "B", "A" }, events.Select(e => e.Uid));
            // -1 marks the first row of a uid; the second B (index 2) points at index 1 and the
            // second A (index 3) at index 0.
            Assert.Equal(new[] { -1, -1, 1, 0 }, events.Select(e => e.PreviousEventIndex));
            // Time 3000 reads back as three seconds after the epoch in UTC, so stored times are
            // milliseconds.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 3, DateTimeKind.Utc), events[3].Time);
            Assert.Equal(events[0].Message, Cot("A", "a-f-G", 1, 1));
        }

        [Fact]
        public void CountIsCachedAndFollowsTheRowsThisInstanceAdds()
        {
            new Plugin();
            var database = new TakReplayDatabase("count.cpr");
            database.AddInitialEvents(new[] { Record("A", 1) });
            // Initial events are not counted: the count stays 0 until AddEvents, and after
            // reopening the file it is 2, not 3.
            Assert.Equal(0, database.GetCount());
            database.AddEvents(new[] { Record("A", 1), Record("B", 2) });
            Assert.Equal(2, database.GetCount());
            database.Close();

            var reopened = new TakReplayDatabase("count.cpr");
            Assert.Equal(2, reopened.GetCount());
            reopened.AddEvents(new[] { Record("C", 3) });
            Assert.Equal(3, reopened.GetCount());
        }

        [Fact]
        public void SaveAsRefusesAnExistingNameAndStaysOnTheOriginal()
        {
            new Plugin();
            new TakReplayDatabase("taken.cpr").Close();
            var database = new TakReplayDatabase("original.cpr");
            database.AddEvents(new[] { Record("A", 1) });

            // SaveAs to a name already in the folder throws IOException and leaves the database on
            // its original file.
            Assert.Throws<IOException>(() => database.SaveAs("taken.cpr"));
            Assert.Equal("original.cpr", database.Name);
            database.SaveAs("copy.cpr");
            Assert.Equal("copy.cpr", database.Name);
            Assert.Single(Events(database));
        }

        [Fact]
        public void ScratchRecordingStartsEmpty()
        {
            new Plugin();
            new TakReplayDatabase().AddEvents(new[] { Record("A", 1) });
            // A nameless database starts with no rows, even right after another nameless one was
            // given a row.
            Assert.Equal(0, new TakReplayDatabase().GetCount());
        }

        [Fact]
        public void NewRecordingsGoToTheFolderSetInThePreferences()
        {
            var plugin = new Plugin();
            var folder = Path.Combine(plugin.Directory, "chosen");
            ((TakReplayPreferences)plugin.Get<ITakReplayPreferences>()).DatabaseDirectory = folder;
            // A recording started after the folder is changed must create its file there, before
            // any event arrives.
            plugin.Listener.StartAsync("chosen.cpr", null, null).Wait();

            Assert.True(File.Exists(Path.Combine(folder, "chosen.cpr")));
            plugin.Stop();
        }
    }
}
