/*
 * Wraps one replay database for display, reading its event count and start time once at
 * construction. It also provides a command that exports the recording. An export runs an
 * IRecordingExporter while a progress notifier is shown. On success it opens a dialog that can
 * import the exported file, and on failure it posts a notice. The import manager and status
 * indicator are found lazily through the application's GetExportContainer method and cached in
 * static fields shared by every instance.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

using Prism.Commands;

using TakReplay.Export;
using TakReplay.Properties;
using TakReplay.Services;

using WinTak.Common.Preferences;
using WinTak.Framework;
using WinTak.Framework.Preferences;
using WinTak.Import;
using WinTak.UI;
using WinTak.UI.Controls;
using WinTak.UI.Notifications;

namespace TakReplay.ViewModels
{
    internal class TakReplayDatabaseViewModel : PropertyChangedBase
    {
        private readonly TakReplayDatabase _database;

        private readonly int _numEvents;
        private readonly DateTime _startTime;

        private static IImportManager _importManager;
        private static IStatusIndicator _statusIndicator;

        public TakReplayDatabaseViewModel(TakReplayDatabase database)
        {
            _database = database;

            // A snapshot: events added to the database later do not change NumEvents.
            _numEvents = _database.GetCount();

            // With autoincrement ids, id 1 is the first row inserted. In an empty database,
            // StartTime keeps default(DateTime).
            var first = _database.GetEvent(1);
            if (first != null)
                _startTime = first.Time;

            ExportCommand = new DelegateCommand<object>(Export);
        }

        public string Name => _database.Name;

        public int NumEvents => _numEvents;

        public DateTime StartTime => _startTime;

        internal TakReplayDatabase Database => _database;

        private async void Export(object parameter)
        {
            // Any command parameter that is not an IRecordingExporter is ignored.
            if (!(parameter is IRecordingExporter exporter))
                return;

            var progress = new ProgressNotifier(true) { Message = string.Format(Resources.ExportingRecording) };
            // When no status indicator can be found, the export runs without a progress notifier.
            StatusIndicator?.AddProgressNotifier(progress);

            var file = await exporter.ExportAsync(_database);

            StatusIndicator?.RemoveProgressNotifier(progress);

            // The exporter's returned path decides the outcome; a null or empty path is treated as
            // a failed export.
            if (!string.IsNullOrEmpty(file))
            {
                var message = string.Format(Resources.RecordingExportedSuccessfullyTo, Name, file);
                Notification.NotifyInfo(message, string.Empty);
                var dialog = new ContentDialog()
                {
                    Title = string.Format(Resources.RecordingExported, exporter.Title),
                    Content = message,
                    SecondaryButtonText = WinTak.Common.Properties.Resources.Done,
                    PrimaryButtonText = WinTak.Common.Properties.Resources.Import
                };

                // The handler is declared before it is assigned so the lambda can unsubscribe
                // itself once its import finishes.
                EventHandler<ContentDialogButtonClickEventArgs> handler = null;
                handler = async (s, e) =>
                {
                    // Without an import manager, this awaits a completed task and imports nothing.
                    await (ImportManager?.ImportAsync(file, string.Empty) ?? System.Threading.Tasks.Task.CompletedTask);
                    dialog.PrimaryButtonClicked -= handler;
                };
                dialog.PrimaryButtonClicked += handler;

                dialog.Show();
            }
            else
            {
                Notification.NotifyInfo(string.Format(Resources.RecordingFailedToExport, Name), string.Empty);
            }
        }

        private static IImportManager ImportManager
        {
            get
            {
                // A null result is not cached, so a missing GetExportContainer method or container
                // is looked up again on the next access. Once found, the manager is kept for the
                // life of the process.
                if (_importManager == null)
                {
                    var method = Application.Current.GetType().GetMethod("GetExportContainer");
                    if (method == null)
                        return null;
                    var container = method.Invoke(Application.Current, null) as ExportProvider;
                    if (container != null)
                        _importManager = container.GetExportedValue<IImportManager>();

                }

                return _importManager;
            }
        }

        private static IStatusIndicator StatusIndicator
        {
            get
            {
                // Uses the same lazy reflection lookup as ImportManager, caching only a found
                // indicator.
                if (_statusIndicator == null)
                {
                    var method = Application.Current.GetType().GetMethod("GetExportContainer");
                    if (method == null)
                        return null;
                    var container = method.Invoke(Application.Current, null) as ExportProvider;
                    if (container != null)
                        _statusIndicator = container.GetExportedValue<IStatusIndicator>();
                }

                return _statusIndicator;
            }
        }

        /// <summary>
        /// Assigned once in the constructor and bound to Export.
        /// </summary>
        public ICommand ExportCommand { get; private set; }
    }
}
