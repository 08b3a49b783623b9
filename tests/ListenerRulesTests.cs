using System.Linq;
using WinTak.Common.CoT;
using WinTak.Common.Utils;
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
            lock (plugin.Listener)
            {
                plugin.Receive(Cot("moving", "a-f-G", 1, 1));
                plugin.Receive(Cot("moving", "a-f-G", 2, 2));
                plugin.Receive(Cot("moving", "a-f-G", 3, 3));
            }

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

            var mine = events.Single(e => e.Uid == "XXX." + own);
            Assert.Contains("uid=\"XXX." + own + "\"", mine.Message);
            Assert.Contains(events, e => e.Uid == "someone");
        }

        [Fact]
        public void RecordingOfFewerThanTwoEventsIsReportedWithoutADatabase()
        {
            var plugin = new Plugin();
            plugin.Listener.StartAsync("short.cpr", null, null).Wait();
            plugin.Receive(Cot("only", "a-f-G", 1, 1));

            Assert.Null(plugin.Stop());
            Assert.False(plugin.Listener.IsRecording);
        }
    }
}
