using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Prism.Modularity;
using WinTak.Common.CoT;
using WinTak.Common.Services;
using WinTak.Common.Utils;
using WinTak.CursorOnTarget.Services;
using WinTak.Framework.Tools;

namespace Host
{
    /// <summary>
    /// Does the host program's part for the plug-in: settings, MEF composition with the stand-in's
    /// services, the start-up buttons and modules, CoT from the network and ribbon clicks.
    /// </summary>
    public class PluginHost
    {
        private readonly Dictionary<string, Button> _buttons = new Dictionary<string, Button>();
        private readonly TextWriter _log;

        /// <summary>Settings are "key=value" pairs for the stand-in's settings store.</summary>
        public PluginHost(IEnumerable<string> settings, TextWriter log)
        {
            _log = log;
            // WPF registers the pack scheme of resource URIs; without WPF the host does.
            if (!UriParser.IsKnownScheme("pack"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            foreach (var setting in settings)
            {
                int split = setting.IndexOf('=');
                PreferenceUtils.SetSettingsValue(setting.Substring(0, split), setting.Substring(split + 1));
            }

            var catalog = new AggregateCatalog(new TypeCatalog(LoadableParts(Assembly.Load("TakReplay"))),
                new AssemblyCatalog(typeof(PreferenceUtils).Assembly));
            Container = new CompositionContainer(catalog);
        }

        public CompositionContainer Container { get; }

        /// <summary>Creates the buttons marked CreateOnStartup, then initialises every module.</summary>
        public void Start()
        {
            foreach (var button in Container.GetExports<Button, IDictionary<string, object>>().Where(b => (bool)b.Metadata["CreateOnStartup"]))
                GetButton((string)button.Metadata["Id"]);
            foreach (var module in Container.GetExportedValues<IModule>())
                module.Initialize();
        }

        /// <summary>The ribbon button with this id, created on first use; null where it can't be created here.</summary>
        public Button GetButton(string id)
        {
            if (_buttons.TryGetValue(id, out Button button))
                return button;
            try
            {
                var export = Container.GetExports<Button, IDictionary<string, object>>().FirstOrDefault(b => (string)b.Metadata["Id"] == id);
                button = export?.Value;
                if (button != null)
                {
                    // The ribbon shows the caption attribute's resource string.
                    var caption = (string)export.Metadata["Caption"];
                    var resources = (Type)export.Metadata["ResourceFileType"];
                    button.Caption = resources?.GetProperty(caption)?.GetValue(null) as string ?? caption;
                }
            }
            catch (Exception e)
            {
                _log.WriteLine($"skipped button {id}: {e.GetBaseException().Message}");
            }
            if (button != null)
                button.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Button.Caption) || e.PropertyName == nameof(Button.IsEnabled))
                        _log.WriteLine($"{id}: Caption={button.Caption} IsEnabled={button.IsEnabled}");
                };
            _buttons[id] = button;
            return button;
        }

        /// <summary>One CoT event received from the network, from the first configured streaming connection.</summary>
        public void Receive(string xml)
        {
            var connection = Container.GetExportedValue<ICommunicationService>().GetStreamingConnections().FirstOrDefault();
            Container.GetExportedValue<ICotMessageSender>().Process(new CoTMessageArgument(CotEvent.Parse(xml)) { ServiceUri = connection?.Uri });
        }

        /// <summary>
        /// The types that load and make parts here: under Mono the WPF-bound ones don't, and each
        /// part among them is skipped with one line. A type that holds a skipped one fails in turn,
        /// so the check runs until nothing more drops out.
        /// </summary>
        private IList<Type> LoadableParts(Assembly plugin)
        {
            IList<Type> types;
            try
            {
                types = plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToList();
            }

            int count;
            do
            {
                count = types.Count;
                types = types.Where(Loads).ToList();
            }
            while (types.Count != count);
            return types;
        }

        private bool Loads(Type type)
        {
            try
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                // Reading the exports' metadata and the imports loads every type they name.
                var part = AttributedModelServices.CreatePartDefinition(type, null);
                part.ExportDefinitions.SelectMany(d => d.Metadata).ToList();
                part.ImportDefinitions.ToList();
                return true;
            }
            catch (Exception e)
            {
                if (!type.IsNested)
                    _log.WriteLine($"skipped {type.FullName}: {e.GetBaseException().Message}");
                return false;
            }
        }
    }

    public static class Program
    {
        /// <summary>
        /// Arguments are settings (key=value). Each input line starting with '<' is a CoT event from
        /// the network; "click &lt;button id&gt;" clicks that ribbon button.
        /// </summary>
        public static void Main(string[] args)
        {
            var host = new PluginHost(args, Console.Out);
            host.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.StartsWith("<"))
                    host.Receive(line);
                else if (line.StartsWith("click "))
                    host.GetButton(line.Substring(6).Trim())?.Click();
            }
        }
    }
}
