// Part of the Office stand-in: Office's ribbon engine for the add-in's customUI XML. For each ribbon type it asks GetCustomUI once,
// calls onLoad with an IRibbonUI, builds the groups, buttons and toggle buttons per window, and calls the XML's callbacks
// (getLabel, getVisible, getEnabled, getPressed, getImage/loadImage, onAction) by name as Office does; Invalidate* marks them to be asked again.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace OutlookHost
{
    public sealed class RibbonHost
    {
        private readonly Dictionary<string, RibbonUI> ribbonTypes = new Dictionary<string, RibbonUI>();
        private readonly Dictionary<object, string> windows = new Dictionary<object, string>();
        private IRibbonExtensibility extensibility;

        /// <summary>The ribbons of the open windows, by window.</summary>
        public Dictionary<object, RibbonModel> Models { get; } = new Dictionary<object, RibbonModel>();

        /// <summary>Raised when a window's ribbon is built or controls must be asked again (from any thread).</summary>
        public event Action<RibbonModel> Invalidated;

        internal void Load(IRibbonExtensibility ribbon)
        {
            extensibility = ribbon;
            foreach (var window in windows.ToList())
                Attach(window.Key, window.Value);
        }

        internal void Attach(object window, string ribbonId)
        {
            windows[window] = ribbonId;
            if (extensibility == null)
                return;
            if (!ribbonTypes.TryGetValue(ribbonId, out var ui))
            {
                ui = ribbonTypes[ribbonId] = new RibbonUI(this, extensibility, extensibility.GetCustomUI(ribbonId));
                ui.Call(ui.Root?.Attribute("onLoad")?.Value, ui);
            }
            if (ui.Root != null)
                Invalidate(Models[window] = new RibbonModel(ui, window));
        }

        internal void Detach(object window)
        {
            windows.Remove(window);
            Models.Remove(window);
        }

        internal void Invalidate(RibbonModel model) => Invalidated?.Invoke(model);
    }

    internal sealed class RibbonUI : IRibbonUI
    {
        private readonly RibbonHost host;
        private readonly object callbackTarget;

        public RibbonUI(RibbonHost host, object callbackTarget, string xml)
        {
            this.host = host;
            this.callbackTarget = callbackTarget;
            Root = string.IsNullOrWhiteSpace(xml) ? null : XElement.Parse(xml);
        }

        public XElement Root { get; }

        public void Invalidate() => Mark(c => true);
        public void InvalidateControl(string ControlID) => Mark(c => !c.IsMso && c.Id == ControlID);
        public void InvalidateControlMso(string ControlID) => Mark(c => c.IsMso && c.Id == ControlID);

        /// <summary>
        /// The add-in keeps the IRibbonUI of its last onLoad and invalidates every ribbon's controls through it,
        /// as through Office's one IRibbonUI of the add-in: the controls of all windows are marked.
        /// </summary>
        private void Mark(Func<RibbonItem, bool> which)
        {
            foreach (var model in host.Models.Values.ToList())
            {
                foreach (var item in model.AllItems.Where(which))
                    item.IsDirty = true;
                host.Invalidate(model);
            }
        }

        /// <summary>Calls a callback named in the XML, by name and case-insensitively as through IDispatch; failures are reported, not thrown.</summary>
        public object Call(string name, params object[] args)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            var method = callbackTarget.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == args.Length);
            try
            {
                if (method == null)
                    throw new MissingMethodException(callbackTarget.GetType().Name, name);
                return method.Invoke(callbackTarget, args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Ribbon callback {name}: {(ex as TargetInvocationException)?.InnerException ?? ex}");
                return null;
            }
        }
    }

    /// <summary>The ribbon of one window: its groups (with their buttons) from the customUI XML.</summary>
    public sealed class RibbonModel
    {
        internal RibbonModel(RibbonUI ui, object window)
        {
            UI = ui;
            Window = window;
            // The host has no search, so the contextual Search Tools tabs never show.
            Groups = ui.Root.Descendants().Where(e => e.Name.LocalName == "group" && !e.Ancestors().Any(a => a.Name.LocalName == "contextualTabs"))
                .Select(g => new RibbonItem(this, g)).ToList();
        }

        internal RibbonUI UI { get; }
        public object Window { get; }
        public List<RibbonItem> Groups { get; }
        public IEnumerable<RibbonItem> AllItems => Groups.Concat(Groups.SelectMany(g => g.Items));

        public RibbonItem Find(string id) => AllItems.FirstOrDefault(i => i.Id == id);
    }

    /// <summary>A group, button or toggleButton; Label/Visible/Enabled/Pressed/Image ask the add-in again after an Invalidate.</summary>
    public sealed class RibbonItem : IRibbonControl
    {
        private readonly RibbonModel model;
        private readonly XElement xml;
        private string label;
        private bool visible, enabled, pressed;
        private Image image;

        internal RibbonItem(RibbonModel model, XElement xml)
        {
            this.model = model;
            this.xml = xml;
            Kind = xml.Name.LocalName;
            IsMso = xml.Attribute("idMso") != null;
            Id = (string)xml.Attribute("id") ?? (string)xml.Attribute("idMso") ?? (string)xml.Attribute("idQ");
            Items = Kind == "group"
                ? xml.Descendants().Where(e => e.Name.LocalName == "button" || e.Name.LocalName == "toggleButton").Select(e => new RibbonItem(model, e)).ToList()
                : new List<RibbonItem>();
        }

        public string Kind { get; }
        public bool IsMso { get; }
        public List<RibbonItem> Items { get; }
        internal bool IsDirty { get; set; } = true;

        public string Id { get; }
        public object Context => model.Window;

        public string Label { get { Refresh(); return label; } }
        public bool Visible { get { Refresh(); return visible; } }
        public bool Enabled { get { Refresh(); return enabled; } }
        public bool Pressed { get { Refresh(); return pressed; } }
        public Image Image { get { Refresh(); return image; } }

        private string Attr(string name) => (string)xml.Attribute(name);

        private T Get<T>(string attribute, T fallback)
        {
            var callback = Attr("get" + char.ToUpperInvariant(attribute[0]) + attribute.Substring(1));
            if (callback != null)
                return model.UI.Call(callback, this) is T value ? value : fallback;
            var text = Attr(attribute);
            return text == null ? fallback : (T)Convert.ChangeType(text, typeof(T));
        }

        /// <summary>Asks the add-in for the control's state if it was invalidated.</summary>
        public void Refresh()
        {
            if (!IsDirty)
                return;
            IsDirty = false;
            label = Get("label", IsMso ? Id : "");
            visible = Get("visible", true);
            enabled = Get("enabled", true);
            pressed = Kind == "toggleButton" && Get("pressed", false);
            var picture = Attr("getImage") != null ? model.UI.Call(Attr("getImage"), this)
                : Attr("image") != null ? model.UI.Call((string)model.UI.Root.Attribute("loadImage"), Attr("image")) : null;
            image = picture as Image;
        }

        /// <summary>The user clicks: onAction(control) for a button, onAction(control, pressed) for a toggle button.</summary>
        public void Click()
        {
            if (Kind == "toggleButton")
            {
                pressed = !Pressed;
                model.UI.Call(Attr("onAction"), this, pressed);
            }
            else
                model.UI.Call(Attr("onAction"), this);
        }
    }
}
