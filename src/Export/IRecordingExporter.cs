/*
 * Contract for a titled, described exporter that turns a replay database into a string
 * asynchronously.
 */
using System.Threading.Tasks;
using TakReplay.Services;

namespace TakReplay.Export
{
    interface IRecordingExporter
    {
        string Title { get; }
        string Description { get; }
        Task<string> ExportAsync(TakReplayDatabase replayDatabase);
    }
}
