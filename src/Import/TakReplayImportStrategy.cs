/*
 * Imports .cpr recording files by copying them into the recordings directory named in the replay
 * preferences. Names that already exist there and recordings that report no events are refused. A
 * successful copy is announced on the UI dispatcher to the main replay dock pane, which lists it
 * unless a recording with that name is already there. HasImportedPath and RemoveAsync work on the
 * same directory, matching by file name alone.
 */
using TakReplay.DockPanes;
using TakReplay.Preferences;
using TakReplay.Properties;
using TakReplay.Services;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WinTak.Framework.Docking;
using WinTak.Import;
using WinTak.Import.Attributes;

namespace TakReplay.Import
{
    [ImportStrategy(new string[] { ".cpr" })]
    internal class TakReplayImportStrategy : IImportStrategy
    {
        private const string CprExtension = ".cpr";

        private readonly IDockingManager _dockingManager;

        private readonly ITakReplayPreferences _preferences;

        [ImportingConstructor]
        public TakReplayImportStrategy(IDockingManager dockingManager, ITakReplayPreferences preferences)
        {
            _dockingManager = dockingManager;
            _preferences = preferences;
        }

        public string Name
        {
            get { return Resources.CotReplayRecordings; }
        }

        public bool SupportsOpen
        {
            get { return true; }
        }

        // Only the file name counts, so a file with the same name from any other folder is
        // reported as already imported.
        public bool HasImportedPath(string path)
        {
            string fileName = Path.GetFileName(path);
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            return File.Exists(Path.Combine(_preferences.DatabaseDirectory, fileName));
        }

        public Task<ImportResult> ImportAsync(string filePath)
        {
            if (!IsFileSupported(filePath))
            {
                return Task.FromResult(new ImportResult(ImportAction.NotImported, filePath));
            }
            return Task.Run(() =>
            {
                string fileName = Path.GetFileName(filePath);
                string databasePath = Path.Combine(_preferences.DatabaseDirectory, fileName);
                // The existing-file check comes before the source is opened, so a duplicate name
                // is rejected without reading it.
                if (File.Exists(databasePath))
                {
                    return new ImportResult(ImportAction.NotImported, filePath)
                    {
                        Message = string.Format(Resources.AlreadyExists, fileName)
                    };
                }
                TakReplayDatabase cotReplayDatabase = new TakReplayDatabase(filePath);
                // A count of zero means there is nothing to replay, and the file isn't copied.
                if (cotReplayDatabase.GetCount() == 0)
                {
                    return new ImportResult(ImportAction.NotImported, filePath)
                    {
                        Message = string.Format(Resources.EmptyRecording, fileName)
                    };
                }
                if (!Directory.Exists(_preferences.DatabaseDirectory))
                {
                    Directory.CreateDirectory(_preferences.DatabaseDirectory);
                }
                File.Copy(filePath, databasePath);
                // The result reports the copied location, not the path that was chosen for import.
                filePath = databasePath;
                // Without a running WPF application there is no dispatcher; the copy then stands
                // without a list entry.
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        AddRecording(Path.GetFileName(databasePath));
                    }));
                }
                return new ImportResult(ImportAction.Imported, filePath)
                {
                    Message = string.Format(Resources.ImportedSuccessfullyAs, fileName, Name)
                };
            });
        }

        private void AddRecording(string fileName)
        {
            TakReplayDockPane cotReplayDockPane = (TakReplayDockPane)_dockingManager.GetDockPane("TakReplay_DockPanes_TakReplayDockPane");
            // Checks by name so a recording already in the pane's list isn't added twice.
            if (cotReplayDockPane != null && !cotReplayDockPane.ReplayDatabases.Any((d) => d.Database.Name == fileName))
            {
                cotReplayDockPane.ReplayDatabases.Add(new ViewModels.TakReplayDatabaseViewModel(new TakReplayDatabase(fileName)));
            }
        }

        public bool IsFileSupported(string file)
        {
            // Compared in lower case, so .CPR and .Cpr are accepted too.
            return Path.GetExtension(file).ToLower() == CprExtension;
        }

        public bool Open(string path)
        {
            // Opening a recording only brings the main replay pane forward. It returns true even
            // when the pane isn't found.
            _dockingManager.GetDockPane("TakReplay_DockPanes_TakReplayDockPane")?.Activate();
            return true;
        }

        public Task<bool> RemoveAsync(string path)
        {
            string fileName = Path.GetFileName(path);
            string databasePath = Path.Combine(_preferences.DatabaseDirectory, fileName);
            // Returns false when no copy with that file name exists in the recordings directory.
            if (File.Exists(databasePath))
            {
                File.Delete(databasePath);
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }
    }
}
