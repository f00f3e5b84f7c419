/*
 * Supplies Outlook with ribbon XML for three window types and answers its callbacks for labels,
 * tips, images, visibility, enabled and pressed state. Ribbon_Load stores the IRibbonUI handle;
 * until then, culture updates and invalidation do nothing. State callbacks parse the control id
 * into RibbonControlEnum and raise a request event. If no handler sets a value, they return a
 * default. Localized text lives in RibbonControlData entries keyed by control name, and a culture
 * change reapplies resources to them and invalidates the ribbon so Outlook queries again. Clicks
 * on buttons and toggles are both reported through ControlClick.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace Outlook2016AddIn.UI
{
    /// <summary>
    /// Office calls IRibbonExtensibility and the named callback methods through COM, which needs
    /// the class to be COM-visible.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : Component, ILocalizable, IRibbonExtensibility
    {
        /// <summary>
        /// Embedded resource names that GetCustomUI returns for each Outlook ribbon id.
        /// </summary>
        private const string RIBBON_FILE_Explorer = "ExplorerRibbon.xml";
        private const string RIBBON_FILE_Mail_Read = "MailReadRibbon.xml";
        private const string RIBBON_FILE_Mail_Compose = "MailComposeRibbon.xml";

        /// <summary>
        /// Raised for plain buttons and for toggles; toggle clicks arrive as RibbonToggleEventArgs
        /// carrying the new pressed state.
        /// </summary>
        public event EventHandler<RibbonButtonEventArgs> ControlClick;
        /// <summary>
        /// Request events: a handler sets the value on the args, and when none does, the callback
        /// falls back to its default.
        /// </summary>
        public event EventHandler<GetPressedEventArgs> GetControlPressed;
        public event EventHandler<GetEnabledEventArgs> GetControlEnabled;
        public event EventHandler<GetVisibleEventArgs> GetControlVisible;

        /// <summary>
        /// Culture applied to the Controls text; it starts as the thread culture and is replaced by
        /// ChangeCulture.
        /// </summary>
        private CultureInfo currentCulture;
        /// <summary>
        /// Null until Ribbon_Load, so every use goes through a null check.
        /// </summary>
        private IRibbonUI ribbon;
        private CultureInfo culture;

        /// <summary>
        /// Keys must equal the enum name, RibbonControlData.Name and the control id, so lookups by
        /// control.Id work; membership also decides custom versus built-in invalidation.
        /// </summary>
        private readonly Dictionary<string, RibbonControlData> Controls;
        private bool isDisposed;
        
        public Ribbon()
        {
            // ApplyResources later looks for entries such as "btnHelp.Label"; properties without
            // an entry keep their value, so btnHelp falls back to "Help".
            Controls = new Dictionary<string, RibbonControlData>()
            {
                {"grSearch", new RibbonControlData(RibbonControlEnum.grSearch)},
                {"grManagement", new RibbonControlData(RibbonControlEnum.grManagement)},
                {"grSupport", new RibbonControlData(RibbonControlEnum.grSupport)},
                {"btnAbout", new RibbonControlData(RibbonControlEnum.btnAbout)},
                {"btnAccounts", new RibbonControlData(RibbonControlEnum.btnAccounts)},
                {"btnFilter", new RibbonControlData(RibbonControlEnum.btnFilter)},
                { "btnSupport", new RibbonControlData(RibbonControlEnum.btnSupport)},
                {"btnHelp", new RibbonControlData(RibbonControlEnum.btnHelp){Label = "Help"} },
                {"btnHomeFilter", new RibbonControlData(RibbonControlEnum.btnHomeFilter)},
                { "btnHomeSettings", new RibbonControlData(RibbonControlEnum.btnHomeSettings)},
                { "btnSettings", new RibbonControlData(RibbonControlEnum.btnSettings)},
                { "btnSecureBar", new RibbonControlData(RibbonControlEnum.btnSecureBar)},
                { "btnDetails", new RibbonControlData(RibbonControlEnum.btnDetails)},
                { "btnSearchFilter", new RibbonControlData(RibbonControlEnum.btnSearchFilter)}
            };

            InitializeComponent();
            // Captured now but applied only once Ribbon_Load supplies the ribbon handle.
            currentCulture = Thread.CurrentThread.CurrentCulture;
        }

        public Ribbon(IContainer container) : this()
        {
            // Registering with the container lets the container dispose this component.
            container.Add(this);
        }

        /// <summary>
        /// Ids listed in Controls are invalidated as custom controls, and any other enum member as
        /// a built-in Mso control; both calls are skipped before Ribbon_Load.
        /// </summary>
        internal void InvalidateControl(RibbonControlEnum id)
        {
            string key = id.ToString();
            if (Controls.ContainsKey(key))
            {
                ribbon?.InvalidateControl(key);
            }
            else
            {
                ribbon?.InvalidateControlMso(key);

            }
        }

        void ILocalizable.ChangeCulture(CultureInfo culture)
        {
            currentCulture = culture;
            UpdateCulture();
        }

        /// <summary>
        /// Any other ribbon id gets an empty string, so no XML from this class is used for that
        /// window.
        /// </summary>
        public string GetCustomUI(string ribbonID)
        {
            switch (ribbonID)
            {
                case "Microsoft.Outlook.Explorer":
                    return MessageHelper.GetResourceText(RIBBON_FILE_Explorer);
                case "Microsoft.Outlook.Mail.Read":
                    return MessageHelper.GetResourceText(RIBBON_FILE_Mail_Read);
                case "Microsoft.Outlook.Mail.Compose":
                    return MessageHelper.GetResourceText(RIBBON_FILE_Mail_Compose);
                default:
                    return string.Empty;
            }
        }

        private void UpdateCulture()
        {
            // Called from ChangeCulture before load, this returns early; Ribbon_Load calls it
            // again so the stored culture still takes effect.
            if (ribbon == null || currentCulture == null)
                return;

            ComponentResourceManager resources = new ComponentResourceManager(typeof(Ribbon));

            foreach (var tag in this.Controls.Values)
            {
                // Sets Label, ScreenTip and SuperTip from resources prefixed by the control name,
                // then invalidates that control so Outlook re-reads them.
                resources.ApplyResources(tag, tag.Name, currentCulture);
                InvalidateControl(tag.ID);
            }

            // A full invalidate after the per-control calls also refreshes controls that are not
            // in Controls.
            ribbon.Invalidate();
        }

        /// <summary>
        /// Storing the handle enables every later invalidation, and the first culture pass happens
        /// here.
        /// </summary>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;

            UpdateCulture();
        }

        public object GetCustomImage(string imageId)
        {
           // The image id is passed straight to the resource lookup with a null second argument.
           return MessageHelper.GetResourceObject(imageId, null);
        }

        public bool getVisibleTest(IRibbonControl control)
        {
            // The using scope times the whole callback under a name that includes the control id.
            using (CodeDurationCalc.CreateOperationCalc("Ribbon_GetVisibleTest(" + control.Id + ")"))
            {
                RibbonControlEnum btn;
                // Parsing first is required because GetVisibleEventArgs throws ArgumentException
                // for ids that are not enum names; such ids, and controls no handler answers, are
                // visible.
                if (Enum.TryParse(control.Id, out btn))
                {
                    GetVisibleEventArgs e = new GetVisibleEventArgs(control);
                    GetControlVisible?.Invoke(this, e);

                    if (e.IsDefined)
                    {
                        return e.Visible;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Same pattern as getVisibleTest: unparsable ids and unanswered requests give true.
        /// </summary>
        public bool getEnabledTest(IRibbonControl control)
        {
            using (CodeDurationCalc.CreateOperationCalc("Ribbon_GetEnabledTest(" + control.Id + ")"))
            {
                RibbonControlEnum btn;
                if (Enum.TryParse(control.Id, out btn))
                {
                    GetEnabledEventArgs e = new GetEnabledEventArgs(control);
                    GetControlEnabled?.Invoke(this, e);

                    if (e.IsDefined)
                    {
                        return e.Enabled;
                    }
                }

                return true;
            }
        }

        public bool getPressedTest(IRibbonControl control)
        {
            using (CodeDurationCalc.CreateOperationCalc("Ribbon_GetPressedTest(" + control.Id + ")"))
            {
                RibbonControlData btn;
                RibbonControlEnum o;

                // Both checks must pass, so an enum member missing from Controls never reaches the
                // handlers.
                if (Controls.TryGetValue(control.Id, out btn) && Enum.TryParse(control.Id, out o))
                {
                    GetPressedEventArgs e = new GetPressedEventArgs(control);
                    GetControlPressed?.Invoke(this, e);

                    if (e.IsDefined)
                    {
                        return e.IsPressed;
                    }
                }

                // Default when no handler answers: btnSecureBar reports pressed and, for example,
                // btnFilter reports not pressed.
                return control.Id == RibbonControlEnum.btnSecureBar.ToString();
            }
        }

        /// <summary>
        /// Returns null for controls outside Controls, and also when the tip was never set from
        /// resources.
        /// </summary>
        public string getScreentipTest(IRibbonControl control)
        {
            RibbonControlData val;
            if (Controls.TryGetValue(control.Id, out val))
            {
                return val.ScreenTip;
            }

            return null;
        }

        public string getSupertipTest(IRibbonControl control)
        {
            RibbonControlData val;
            if (Controls.TryGetValue(control.Id, out val))
            {
                return val.SuperTip;
            }

            return null;
        }

        public string getLabelTest(IRibbonControl control)
        {
            RibbonControlData val;
            if (Controls.TryGetValue(control.Id, out val))
            {
                return val.Label;
            }

            // Unlisted controls show their raw id as the label, for example "btnOther".
            return control.Id;
        }
        
        public void Button_Action(IRibbonControl control)
        {
            RibbonControlEnum btn;
            // Unknown ids are ignored, since RibbonButtonEventArgs uses Enum.Parse and would throw
            // for them.
            if (Enum.TryParse(control.Id, out btn))
            {
                RibbonButtonEventArgs e = new RibbonButtonEventArgs(control);
                ControlClick?.Invoke(this, e);
            }
        }

        public void ToggleButton_Action(IRibbonControl control, bool isPressed)
        {
            RibbonControlEnum btn;
            if (Enum.TryParse(control.Id, out btn))
            {
                RibbonToggleEventArgs e = new RibbonToggleEventArgs(control, isPressed);
                ControlClick?.Invoke(this, e);
            }

        }

        protected override void Dispose(bool disposing)
        {
            // The flag keeps Controls from being cleared twice; afterwards the lookups find
            // nothing, so label callbacks return ids and tip callbacks return null.
            if (!isDisposed)
            {
                Controls.Clear();
                isDisposed = true;
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
        }
    }

    /// <summary>
    /// Name is derived from ID and serves as the resource prefix, while the text properties are
    /// filled by ApplyResources.
    /// </summary>
    public class RibbonControlData
    {
        public RibbonControlData(RibbonControlEnum id)
        {
            ID = id;
        }

        public RibbonControlEnum ID { get; }
        public string Name => ID.ToString();
        public string Label { get; set; }
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
    }

    /// <summary>
    /// The base Value holds the parsed enum, and ContextWindow exposes the Outlook window the
    /// control belongs to.
    /// </summary>
    public class RibbonButtonEventArgs : ClientTypes.EventArgs<RibbonControlEnum>, IRibbonButtonEventArgs
    {
        private IRibbonControl control;

        public RibbonControlEnum Id => Value;

        public object ContextWindow => control.Context;

        public RibbonButtonEventArgs(IRibbonControl control)
            : base((RibbonControlEnum) Enum.Parse(typeof(RibbonControlEnum), control.Id))
        {
            this.control = control;
        }
    }

    class RibbonToggleEventArgs : RibbonButtonEventArgs, IRibbonToggleEventArgs
    {
        public bool IsPressed { get; }

        public RibbonToggleEventArgs(IRibbonControl control, bool isPressed ) : base(control)
        {
            IsPressed = isPressed;
        }
    }

    /// <summary>
    /// Starts with a null value, so IsDefined stays false until a handler assigns IsPressed.
    /// </summary>
    public class GetPressedEventArgs : ClientTypes.RequestEventArgs<bool?>, IRibbonToggleEventArgs
    {
        private IRibbonControl control;

        public RibbonControlEnum Id { get; }

        public object ContextWindow => control.Context;
        public bool IsDefined => Value.HasValue;

        public bool IsPressed
        {
            // Reading this before a handler sets it throws, because the nullable has no value;
            // check IsDefined first.
            get { return Value.Value; }
            set { Value = value; }
        }

        public GetPressedEventArgs(IRibbonControl control) : base(null)
        {
            RibbonControlEnum obj;
            // Throws for ids that are not enum names, which is why getPressedTest validates the id
            // first.
            if (!Enum.TryParse(control.Id, out obj))
            {
                throw new ArgumentException(control.Id);
            }

            this.control = control;
            Id = obj;
        }
    }

    public class GetEnabledEventArgs : ClientTypes.RequestEventArgs<bool?>, IRibbonButtonEventArgs
    {
        private IRibbonControl control;

        public RibbonControlEnum Id { get; }

        public object ContextWindow => control.Context;
        public bool IsDefined => Value.HasValue;

        public bool Enabled
        {
            // Reading this before a handler sets it throws; check IsDefined first.
            get { return Value.Value; }
            set { Value = value; }
        }

        public GetEnabledEventArgs(IRibbonControl control) : base(null)
        {
            RibbonControlEnum obj;
            if (!Enum.TryParse(control.Id, out obj))
            {
                throw new ArgumentException(control.Id);
            }

            this.control = control;
            Id = obj;
        }
    }

    public class GetVisibleEventArgs : ClientTypes.RequestEventArgs<bool?>, IRibbonButtonEventArgs
    {
        private IRibbonControl control;

        public RibbonControlEnum Id { get; }

        public object ContextWindow => control.Context;
        public bool IsDefined => Value.HasValue;

        public bool Visible
        {
            // Reading this before a handler sets it throws; check IsDefined first.
            get { return Value.Value; }
            set { Value = value; }
        }

        public GetVisibleEventArgs(IRibbonControl control) : base(null)
        {
            RibbonControlEnum obj;
            if (!Enum.TryParse(control.Id, out obj))
            {
                throw new ArgumentException(control.Id);
            }

            this.control = control;
            Id = obj;
        }

    }
}
