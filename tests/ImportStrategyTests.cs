/*
 * Checks the exported IImportStrategy against .cpr recordings, and that the user guide URI names a
 * PDF packed in the assembly's resources.
 */
using System.IO;
using System.Linq;
using System.Resources;
using TakReplay.Services;
using WinTak.Common.Support;
using WinTak.Import;
using Xunit;

namespace TakReplay.Tests
{
    public class ImportStrategyTests
    {
        [Fact]
        public void ImportStrategyKnowsItsFilesAndRemovesOnlyTheImportedCopy()
        {
            var plugin = new Plugin();
            var strategy = plugin.Get<IImportStrategy>();
            new TakReplayDatabase("imported.cpr").Close();
            var elsewhere = Path.Combine(Path.GetTempPath(), "imported.cpr");

            Assert.True(strategy.IsFileSupported("x.CPR"));
            Assert.False(strategy.IsFileSupported("x.kml"));
            // HasImportedPath goes by file name. A temp-folder path counts because a recording
            // named imported.cpr exists in the plugin's folder.
            Assert.True(strategy.HasImportedPath(elsewhere));
            Assert.False(strategy.HasImportedPath(Path.Combine(Path.GetTempPath(), "other.cpr")));
            Assert.Equal(ImportAction.NotImported, strategy.ImportAsync("x.kml").Result.Action);
            Assert.True(strategy.Open(elsewhere));

            // Removal deletes the copy in the plugin's folder, so a second removal of the same
            // path finds nothing and gives false.
            Assert.True(strategy.RemoveAsync(elsewhere).Result);
            Assert.False(File.Exists(Path.Combine(plugin.Directory, "imported.cpr")));
            Assert.False(strategy.RemoveAsync(elsewhere).Result);
        }

        [Fact]
        public void UserGuideIsPackedWhereItsUriPoints()
        {
            var guide = new Plugin().Get<IUserGuideProvider>();
            using (var resources = new ResourceReader(typeof(Constants).Assembly.GetManifestResourceStream("TakReplay.g.resources")))
            {
                // WPF stores keys in TakReplay.g.resources as lower-case paths, hence the
                // lower-cased URI, which must end in component/ plus exactly one key.
                var entry = resources.Cast<System.Collections.DictionaryEntry>()
                    .Single(e => guide.ResourceUri.AbsolutePath.ToLowerInvariant().EndsWith("component/" + (string)e.Key));
                var pdf = new StreamReader((Stream)entry.Value).ReadToEnd();
                Assert.StartsWith("%PDF", pdf);
            }
        }
    }
}
