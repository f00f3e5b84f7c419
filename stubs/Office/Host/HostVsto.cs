// Part of the Outlook/VSTO stand-in: what the VSTO runtime does for the add-in in Outlook. AddInHost loads the add-in assembly
// and runs its lifecycle; HostFactory is the VSTO Factory; HostTaskPanes are the custom task panes; FormRegionHost shows form regions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace OutlookHost
{
    /// <summary>
    /// Loads an add-in as the VSTO runtime does: the AddInBase subclass marked [StartupObject] is built with (Factory, IServiceProvider),
    /// then Initialize, CreateRibbonExtensibilityObject (and GetCustomUI + onLoad for the windows already open), InitializeDataBindings,
    /// FinishInitialization (the add-in's startup). Shutdown runs Application.Exit (window Close events, Quit), OnShutdown and Dispose.
    /// </summary>
    public sealed class AddInHost
    {
        private AddInHost(HostApplication application, Assembly assembly, AddInBase addIn)
        {
            Application = application;
            Assembly = assembly;
            AddIn = addIn;
        }

        public HostApplication Application { get; }
        public Assembly Assembly { get; }
        public AddInBase AddIn { get; }

        public static AddInHost Load(HostApplication application, string assemblyPath)
        {
            var path = Path.GetFullPath(assemblyPath);
            var dir = Path.GetDirectoryName(path);
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                var candidate = Path.Combine(dir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
            };
            var assembly = Assembly.LoadFrom(path);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }

            var type = types.FirstOrDefault(t => typeof(AddInBase).IsAssignableFrom(t) && t.IsDefined(typeof(StartupObjectAttribute), false))
                ?? throw new InvalidOperationException($"{path} holds no add-in class marked [StartupObject].");
            var factory = new HostFactory(application);
            var addIn = (AddInBase)Activator.CreateInstance(type, factory, (IServiceProvider)factory);
            addIn.RunInitialize();
            application.Ribbons.Load(addIn.RunCreateRibbonExtensibilityObject());
            addIn.RunInitializeDataBindings();
            addIn.RunFinishInitialization();
            application.FormRegions.Register(types);
            return new AddInHost(application, assembly, addIn);
        }

        public void Shutdown()
        {
            Application.Exit();
            AddIn.RunShutdown();
            AddIn.Dispose();
        }
    }

    /// <summary>The VSTO Factory handed to the add-in; also its service provider, which gives the host item (the Application).</summary>
    public sealed class HostFactory : Microsoft.Office.Tools.Outlook.Factory, IServiceProvider, IHostItemProvider
    {
        private readonly HostApplication application;

        internal HostFactory(HostApplication application)
        {
            this.application = application;
        }

        public object GetService(Type serviceType) => serviceType == typeof(IHostItemProvider) ? this : null;

        public object GetHostObject(Type primaryType, string primaryCookie) =>
            primaryType.IsInstanceOfType(application) ? application : throw new ArgumentException("No host item " + primaryType);

        public CustomTaskPaneCollection CreateCustomTaskPaneCollection(IServiceProvider serviceProvider, IHostItemProvider hostItemProvider, string primaryCookie, string identifier, object containerComponent) =>
            new HostTaskPanes(application);

        public FormRegionManifest CreateFormRegionManifest() => new HostFormRegionManifest();

        public FormRegionInitializingEventArgs CreateFormRegionInitializingEventArgs(object outlookItem, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize, bool cancel) =>
            new HostFormRegionInitializingEventArgs { OutlookItem = outlookItem, FormRegionMode = formRegionMode, FormRegionSize = formRegionSize, Cancel = cancel };
    }

    /// <summary>The add-in's CustomTaskPanes. A pane belongs to a window (explorer or inspector) and starts hidden, as in Office.</summary>
    public sealed class HostTaskPanes : CustomTaskPaneCollection
    {
        private readonly HostApplication application;
        private readonly List<CustomTaskPane> panes = new List<CustomTaskPane>();

        internal HostTaskPanes(HostApplication application)
        {
            this.application = application;
        }

        public int Count => panes.Count;
        public CustomTaskPane this[int index] => panes[index];
        public IEnumerator<CustomTaskPane> GetEnumerator() => panes.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public CustomTaskPane Add(UserControl control, string title) => Add(control, title, (object)application.ActiveWindow());

        public CustomTaskPane Add(UserControl control, string title, object window)
        {
            var pane = new HostTaskPane(this, control, title, window);
            lock (panes)
                panes.Add(pane);
            application.OnTaskPaneAdded(pane);
            return pane;
        }

        public bool Remove(CustomTaskPane customTaskPane)
        {
            lock (panes)
                if (!panes.Remove(customTaskPane))
                    return false;
            application.OnTaskPaneRemoved((HostTaskPane)customTaskPane);
            return true;
        }

        public void RemoveAt(int index) => Remove(panes[index]);

        public void BeginInit() { }
        public void EndInit() { }

        public void Dispose()
        {
            foreach (var pane in panes.ToList())
                Remove(pane);
        }
    }

    public sealed class HostTaskPane : CustomTaskPane
    {
        private readonly HostTaskPanes owner;
        private bool visible;
        private int width = 300, height = 150;
        private MsoCTPDockPosition dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;

        internal HostTaskPane(HostTaskPanes owner, UserControl control, string title, object window)
        {
            this.owner = owner;
            Control = control;
            Title = title;
            Window = window;
        }

        /// <summary>For the host's window: a property other than Visible changed.</summary>
        public event EventHandler LayoutChanged;

        public UserControl Control { get; }
        public string Title { get; }
        public object Window { get; }
        public event EventHandler VisibleChanged;

        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                    return;
                visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>A pane docked at the top or bottom is as wide as the part of the window it spans.</summary>
        public int Width
        {
            get => (dockPosition == MsoCTPDockPosition.msoCTPDockPositionTop || dockPosition == MsoCTPDockPosition.msoCTPDockPositionBottom) && Control.Parent != null
                ? Control.Parent.Width : width;
            // Setting Width while the pane is docked at the top or bottom only stores the value
            // and raises LayoutChanged in this stub, unlike Office, which throws for that dock
            // position.
            set => Set(ref width, value);
        }
        /// <summary>
        /// Setting Height while the pane is docked at the left or right is likewise stored in this
        /// stub, where Office throws.
        /// </summary>
        public int Height { get => height; set => Set(ref height, value); }
        public MsoCTPDockPosition DockPosition { get => dockPosition; set => Set(ref dockPosition, value); }

        private void Set<T>(ref T field, T value)
        {
            if (Equals(field, value))
                return;
            field = value;
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose() => owner.Remove(this);
    }

    public sealed class HostFormRegionManifest : FormRegionManifest
    {
        public string FormRegionName { get; set; }
        public FormRegionType FormRegionType { get; set; } = FormRegionType.Adjoining;
        public string Title { get; set; }
        public bool ShowInspectorCompose { get; set; } = true;
        public bool ShowInspectorRead { get; set; } = true;
        public bool ShowReadingPane { get; set; } = true;
    }

    public sealed class HostFormRegionInitializingEventArgs : FormRegionInitializingEventArgs
    {
        public bool Cancel { get; set; }
        public object OutlookItem { get; set; }
        public OlFormRegionMode FormRegionMode { get; set; }
        public OlFormRegionSize FormRegionSize { get; set; }
    }

    public sealed class HostFormRegion : FormRegion
    {
        internal HostFormRegion(object item)
        {
            Item = item;
        }

        public dynamic Item { get; }
    }

    /// <summary>
    /// Outlook's form-region loading: the add-in's IFormRegionFactory classes with [FormRegionMessageClass] for the item's message class,
    /// whose manifest allows the place (reading pane = preview mode, read or compose inspector), and whose IsDisplayedForItem agrees.
    /// </summary>
    public sealed class FormRegionHost
    {
        private readonly HostApplication application;
        private readonly List<Type> factoryTypes = new List<Type>();
        private List<IFormRegionFactory> factories;

        internal FormRegionHost(HostApplication application)
        {
            this.application = application;
        }

        internal void Register(IEnumerable<Type> types) =>
            factoryTypes.AddRange(types.Where(t => typeof(IFormRegionFactory).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(FormRegionMessageClassAttribute), false)));

        /// <summary>The regions to show for the item in the window (the explorer's reading pane or an inspector); FormRegionShowing is raised.</summary>
        public List<FormRegionBase> Show(HostMailItem item, object window)
        {
            factories = factories ?? factoryTypes.Select(t => (IFormRegionFactory)Activator.CreateInstance(t)).ToList();
            var mode = window is Explorer ? OlFormRegionMode.olFormRegionPreview : item.Sent ? OlFormRegionMode.olFormRegionRead : OlFormRegionMode.olFormRegionCompose;
            application.SetActiveWindow(window);
            var shown = new List<FormRegionBase>();
            foreach (var factory in factories)
            {
                var manifest = factory.Manifest;
                var allowed = mode == OlFormRegionMode.olFormRegionPreview ? manifest.ShowReadingPane
                    : mode == OlFormRegionMode.olFormRegionRead ? manifest.ShowInspectorRead : manifest.ShowInspectorCompose;
                var size = manifest.FormRegionType == FormRegionType.Adjoining ? OlFormRegionSize.olFormRegionTypeAdjoining : OlFormRegionSize.olFormRegionTypeSeparate;
                if (!allowed || factory.Kind != FormRegionKindConstants.WindowsForms
                    || !factory.GetType().GetCustomAttributes<FormRegionMessageClassAttribute>().Any(a => string.Equals(a.MessageClass, item.MessageClass, StringComparison.OrdinalIgnoreCase))
                    || !factory.IsDisplayedForItem(item, mode, size))
                    continue;
                if (factory.CreateFormRegion(new HostFormRegion(item)) is FormRegionBase region)
                {
                    // The region's control is created (its Load runs) before Showing, as Outlook hosts it before it shows it.
                    region.CreateControl();
                    region.RaiseShowing();
                    shown.Add(region);
                }
            }
            return shown;
        }

        public void Close(IEnumerable<FormRegionBase> regions)
        {
            foreach (var region in regions)
            {
                region.RaiseClosed();
                region.Dispose();
            }
        }

        public static bool IsReplacement(FormRegionBase region) =>
            region.Factory?.Manifest.FormRegionType == FormRegionType.Replacement || region.Factory?.Manifest.FormRegionType == FormRegionType.ReplaceAll;
    }
}
