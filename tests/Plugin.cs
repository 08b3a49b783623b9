using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using TakReplay.Models;
using TakReplay.Services;
using Xunit;
using WinTak.Common.CoT;
using WinTak.CursorOnTarget.Services;

namespace TakReplay.Tests
{
    /// <summary>
    /// The plug-in as the host joins and starts it, over a fresh recordings folder. Settings not given fall
    /// back to off, so none leaks from one test into the next.
    /// </summary>
    internal class Plugin
    {
        internal const string Streaming = "tcp://127.0.0.1:8087";

        public Plugin(params string[] settings)
        {
            Directory = Path.Combine(Path.GetTempPath(), "takreplay-tests", Guid.NewGuid().ToString("N"));
            Host = new PluginHost(new[] { "tools/takreplay/autoRecord=false", "tools/takreplay/panToMapEvents=false",
                "tools/takreplay/databaseDirectory=" + Directory, "network/streaming=" + Streaming }.Concat(settings), TextWriter.Null);
            WinTak.Display.MapViewControl.ActiveMapView.Extent = new atakmap.cpp_cli.feature.Envelope(-180, -90, 180, 90);
            Host.Start();
        }

        public PluginHost Host { get; }

        public string Directory { get; }

        public T Get<T>() => Host.Container.GetExportedValue<T>();

        public TakReplayListener Listener => (TakReplayListener)Get<ITakReplayListener>();

        public static string Cot(string uid, string type, double lat, double lon, string detail = "") =>
            string.Format(CultureInfo.InvariantCulture, "<event version=\"2.0\" uid=\"{0}\" type=\"{1}\" how=\"m-g\"><point lat=\"{2}\" lon=\"{3}\" hae=\"0\" ce=\"10\" le=\"10\"/><detail>{4}</detail></event>", uid, type, lat, lon, detail);

        /// <summary>CoT from the configured streaming connection, or from the given source.</summary>
        public void Receive(string xml, string source = Streaming) =>
            Get<ICotMessageSender>().Process(new CoTMessageArgument(CotEvent.Parse(xml)) { ServiceUri = source == null ? null : new Uri(source) });

        /// <summary>
        /// Stops with the given action once the worker is idle and returns what RecordingStopped
        /// carried.
        /// </summary>
        public TakReplayDatabase Stop(Action stop = null)
        {
            TakReplayDatabase stopped = null;
            using (var done = new ManualResetEventSlim())
            {
                EventHandler<RecordingEventArgs> handler = (s, e) => { stopped = e.TakReplayDatabase; done.Set(); };
                Listener.RecordingStopped += handler;
                Thread.Sleep(300);
                (stop ?? Listener.Stop)();
                Assert.True(done.Wait(TimeSpan.FromSeconds(10)), "RecordingStopped was not raised");
                Listener.RecordingStopped -= handler;
            }
            return stopped;
        }

        public static IList<EventRecord> Events(TakReplayDatabase database) => database.GetEventsAsync().Result;
    }
}
