// Stand-in for the host's user interface and map view (WinTak.UI.*, WinTak.Display,
// WinTak.Mapping.Services, WinTak.Import.*, RangeBearing.Services): messages are printed, dialogs
// are not shown, and the map view only keeps its extent.
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using atakmap.cpp_cli.feature;
using WinTak.Graphics;
using WinTak.Import;

namespace WinTak.UI
{
    public static class Toast
    {
        public static void Show(string message) => Console.WriteLine("Toast: " + message);
    }

    public class ProgressNotifier
    {
        public ProgressNotifier(bool isIndeterminate)
        {
        }

        public string Message { get; set; }
    }

    public interface IStatusIndicator
    {
        void AddProgressNotifier(ProgressNotifier notifier);
        void RemoveProgressNotifier(ProgressNotifier notifier);
    }
}

namespace WinTak.UI.Notifications
{
    public static class Notification
    {
        public static void NotifyInfo(string message, string title) => Console.WriteLine("Notification: " + message);
    }
}

namespace WinTak.UI.Controls
{
    public class ContentDialogButtonClickEventArgs : EventArgs
    {
    }

    public class ContentDialog
    {
        public object Title { get; set; }
        public object Content { get; set; }
        public string PrimaryButtonText { get; set; }
        public string SecondaryButtonText { get; set; }

        /// <summary>Never raised: the dialog is not shown here.</summary>
        public event EventHandler<ContentDialogButtonClickEventArgs> PrimaryButtonClicked { add { } remove { } }

        public void Show()
        {
        }
    }
}

namespace WinTak.Display
{
    public class MapViewControl
    {
        private Envelope _extent = new Envelope(-180, -90, 180, 90);

        public static MapViewControl ActiveMapView { get; } = new MapViewControl();

        public event EventHandler ExtentChanged;

        /// <summary>The whole world until set.</summary>
        public Envelope Extent
        {
            get => _extent;
            set
            {
                _extent = value;
                ExtentChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace WinTak.Mapping.Services
{
    public interface IAreaSelectionOption
    {
        string Title { get; }
        event EventHandler<VectorMapItemBase> AreaChanged;
        void CancelSelection();
        void FinalizeSelection();
        Task<VectorMapItemBase> SelectAreaAsync();
    }
}

namespace WinTak.Import
{
    public enum ImportAction { NotImported, Imported }

    public class ImportResult
    {
        public ImportResult(ImportAction action, string filePath)
        {
            Action = action;
        }

        public ImportAction Action { get; }
        public string Message { get; set; }
    }

    public interface IImportStrategy
    {
        string Name { get; }
        bool SupportsOpen { get; }
        bool HasImportedPath(string path);
        Task<ImportResult> ImportAsync(string filePath);
        bool IsFileSupported(string file);
        bool Open(string path);
        Task<bool> RemoveAsync(string path);
    }

    public interface IImportManager
    {
        Task ImportAsync(string filePath, string name);
    }
}

namespace WinTak.Import.Attributes
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ImportStrategyAttribute : ExportAttribute
    {
        public ImportStrategyAttribute(string[] extensions) : base(typeof(IImportStrategy))
        {
            Extensions = extensions;
        }

        public string[] Extensions { get; }
    }
}

namespace RangeBearing.Services
{
    public interface IDeadReckoningService
    {
        void Startup();
        void Shutdown();
    }
}
