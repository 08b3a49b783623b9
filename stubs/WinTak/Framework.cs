// Stand-in for the host's application framework (WinTak.Framework.*): change notification, dock
// panes and their manager, ribbon buttons, preferences written through to the settings store, and
// the MEF export attributes the host finds plug-in parts by. No window is shown.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using WinTak.Common.Utils;
using WinTak.Framework.Docking;
using WinTak.Framework.Preferences.Attributes;

namespace WinTak.Framework
{
    public interface ILogger
    {
        void Error(string message, Exception exception);
        void Debug(string message, Exception exception);
    }

    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>There is no UI thread here: the action runs at once.</summary>
        protected void Dispatch(Action action) => action();

        protected Task DispatchAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }
    }
}

namespace WinTak.Framework.Docking
{
    public enum DockLocation { Bottom }

    public interface IDockPane
    {
        void Activate();
        void Hide();
    }

    public interface IDockingManager
    {
        IDockPane GetDockPane(string id);
    }

    public abstract class DockPane : PropertyChangedBase, IDockPane
    {
        private string _caption;

        public string Caption
        {
            get => _caption;
            set => SetProperty(ref _caption, value);
        }

        public bool IsOpen { get; private set; }

        public void Activate()
        {
            IsOpen = true;
            OnActivated();
        }

        public void Hide()
        {
            IsOpen = false;
            OnClosed();
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnClosed()
        {
        }
    }

    /// <summary>Creates each pane once, on first request, from the parts exported with [DockPane].</summary>
    [Export(typeof(IDockingManager))]
    internal class DockingManager : IDockingManager
    {
        private readonly Dictionary<string, DockPane> _panes = new Dictionary<string, DockPane>();

        [ImportMany(typeof(DockPane))]
        public IEnumerable<Lazy<DockPane, IDictionary<string, object>>> Panes { get; set; }

        public IDockPane GetDockPane(string id)
        {
            lock (_panes)
            {
                if (!_panes.TryGetValue(id, out DockPane pane))
                {
                    try
                    {
                        pane = Panes.FirstOrDefault(p => (string)p.Metadata["Id"] == id)?.Value;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"Dock pane {id} can't be created here: {e.GetBaseException().Message}");
                    }
                    if (pane != null)
                        _panes[id] = pane;
                }
                return pane;
            }
        }
    }
}

namespace WinTak.Framework.Docking.Attributes
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DockPaneAttribute : ExportAttribute
    {
        public DockPaneAttribute(string id, string caption) : base(typeof(DockPane))
        {
            Id = id;
            Caption = caption;
        }

        public string Id { get; }
        public string Caption { get; }
        public Type Content { get; set; }
        public DockLocation DockLocation { get; set; }
        public double PreferredHeight { get; set; }
    }
}

namespace WinTak.Framework.Messaging
{
    public interface IMessageHub
    {
        void Publish<TMessage>(TMessage message);
    }
}

namespace WinTak.Framework.Preferences
{
    public interface IToolPreference
    {
    }

    public class ShowPreferenceMessage
    {
        public ShowPreferenceMessage(object preference)
        {
        }
    }

    /// <summary>
    /// Each property with [SettingsKey] is stored under "tools/&lt;class key&gt;/&lt;property key&gt;": read
    /// back when the preference is created, written through whenever it changes.
    /// </summary>
    public abstract class Preference : PropertyChangedBase, IToolPreference
    {
        protected Preference()
        {
            foreach (var property in GetType().GetProperties().Where(p => Key(p) != null))
            {
                var stored = PreferenceUtils.GetSettingsValue(Key(property), null);
                if (stored != null)
                    property.SetValue(this, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(stored));
            }
            PropertyChanged += (s, e) =>
            {
                var property = GetType().GetProperty(e.PropertyName);
                if (property != null && Key(property) != null)
                    PreferenceUtils.SetSettingsValue(Key(property), Convert.ToString(property.GetValue(this), System.Globalization.CultureInfo.InvariantCulture));
            };
        }

        private string Key(PropertyInfo property)
        {
            var classKey = GetType().GetCustomAttribute<SettingsKeyAttribute>()?.Key;
            var key = property.GetCustomAttribute<SettingsKeyAttribute>()?.Key;
            return classKey == null || key == null ? null : $"tools/{classKey}/{key}";
        }
    }
}

namespace WinTak.Framework.Preferences.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class SettingsKeyAttribute : Attribute
    {
        public SettingsKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IconAttribute : Attribute
    {
        public IconAttribute(string packUri)
        {
        }
    }

    public class LocalizedDisplayNameAttribute : Attribute
    {
        public LocalizedDisplayNameAttribute(string resourceKey, Type resourceType)
        {
        }
    }

    public class LocalizedDescriptionAttribute : Attribute
    {
        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
        }
    }

    public class LocalizedCategoryAttribute : Attribute
    {
        public LocalizedCategoryAttribute(string resourceKey, Type resourceType)
        {
        }
    }

    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
        }
    }
}

namespace WinTak.Framework.Preferences.Editors
{
    public class DirectoryEditor
    {
    }
}

namespace WinTak.Framework.Tools
{
    /// <summary>A ribbon button: Click() is what the ribbon calls.</summary>
    public abstract class Button : PropertyChangedBase
    {
        private string _caption;
        private bool _isEnabled = true;
        private object _overlay;

        public string Caption
        {
            get => _caption;
            set => SetProperty(ref _caption, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public object Overlay
        {
            get => _overlay;
            set => SetProperty(ref _overlay, value);
        }

        public void Click() => OnClick();

        protected virtual void OnClick()
        {
        }
    }
}

namespace WinTak.Framework.Tools.Attributes
{
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ButtonAttribute : ExportAttribute
    {
        public ButtonAttribute(string id, string caption) : base(typeof(Tools.Button))
        {
            Id = id;
            Caption = caption;
        }

        public string Id { get; }
        public string Caption { get; }
        public int Priority { get; set; }
        public string TabGroup { get; set; }
        public bool CreateOnStartup { get; set; }
        public Type ResourceFileType { get; set; }
        public string LargeImage { get; set; }
        public string SmallImage { get; set; }
    }
}
