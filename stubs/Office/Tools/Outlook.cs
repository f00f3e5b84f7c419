// Stand-in for the VSTO runtime's Outlook part (Microsoft.Office.Tools.Outlook): add-in base, Factory and form regions.
// The host (OutlookHost.FormRegionHost) finds the factories by their attributes and raises the region events.
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;

namespace Microsoft.Office.Tools.Outlook
{
    public abstract class OutlookAddInBase : AddInBase
    {
        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
        }
    }

    public interface Factory : Microsoft.Office.Tools.Factory
    {
        FormRegionManifest CreateFormRegionManifest();
        FormRegionInitializingEventArgs CreateFormRegionInitializingEventArgs(object outlookItem, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize, bool cancel);
    }

    public enum FormRegionKindConstants { Ofs = 0, WindowsForms = 1 }

    public enum FormRegionType { Separate = 0, Adjoining = 1, Replacement = 2, ReplaceAll = 3 }

    public interface FormRegionManifest
    {
        string FormRegionName { get; set; }
        FormRegionType FormRegionType { get; set; }
        string Title { get; set; }
        bool ShowInspectorCompose { get; set; }
        bool ShowInspectorRead { get; set; }
        bool ShowReadingPane { get; set; }
    }

    public interface FormRegionInitializingEventArgs
    {
        bool Cancel { get; set; }
        object OutlookItem { get; }
        OlFormRegionMode FormRegionMode { get; }
        OlFormRegionSize FormRegionSize { get; }
    }

    public delegate void FormRegionInitializingEventHandler(object sender, FormRegionInitializingEventArgs e);

    public interface IFormRegion
    {
    }

    public interface IFormRegionFactory
    {
        FormRegionManifest Manifest { get; }
        FormRegionKindConstants Kind { get; }
        event FormRegionInitializingEventHandler FormRegionInitializing;
        IFormRegion CreateFormRegion(FormRegion formRegion);
        byte[] GetFormRegionStorage(object outlookItem, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize);
        bool IsDisplayedForItem(object outlookItem, OlFormRegionMode formRegionMode, OlFormRegionSize formRegionSize);
    }

    public class FormRegionBase : UserControl, IFormRegion
    {
        public FormRegionBase(Factory factory, FormRegion formRegion)
        {
            OutlookFormRegion = formRegion;
        }

        public FormRegion OutlookFormRegion { get; }
        public object OutlookItem => OutlookFormRegion?.Item;
        public IFormRegionFactory Factory { get; set; }

        public event EventHandler FormRegionShowing;
        public event EventHandler FormRegionClosed;

        internal void RaiseShowing() => FormRegionShowing?.Invoke(this, EventArgs.Empty);
        internal void RaiseClosed() => FormRegionClosed?.Invoke(this, EventArgs.Empty);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FormRegionMessageClassAttribute : Attribute
    {
        /// <summary>
        /// Only the mail class is defined here, while VSTO's attribute also offers constants for
        /// appointments, contacts, tasks and other item classes.
        /// </summary>
        public const string Note = "IPM.Note";

        public FormRegionMessageClassAttribute(string messageClass)
        {
            MessageClass = messageClass;
        }

        public string MessageClass { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FormRegionNameAttribute : Attribute
    {
        public FormRegionNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
