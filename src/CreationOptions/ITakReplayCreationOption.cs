/*
 * Contract for a titled option that asynchronously creates a replay database.
 */
using System.Threading.Tasks;
using TakReplay.Services;

namespace TakReplay.CreationOptions
{
    interface ITakReplayCreationOption
    {
        string Title { get; }
        Task<TakReplayDatabase> CreateDatabaseAsync();
    }
}
