/*
 * Implements a replacement form region for reading secure messages in an Outlook inspector,
 * together with the factory Outlook consults to decide whether to show it. The factory's
 * initializing handler keeps the region only when the mail item has a resource that the add-in
 * accepts as a link. Otherwise, or on error, it cancels and the standard form appears. Once shown,
 * the region builds an EmailViewController around the security bar and mail viewer and registers
 * the controller and itself with the add-in. On close or dispose it unregisters and disposes them.
 */
using KeyFactory.Stealth;
using Microsoft.Office.Tools.Outlook;
using Outlook2016AddIn.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using ClientTypes;

using Outlk = Microsoft.Office.Interop.Outlook;
using SMW = Outlook2016AddIn.Wrappers;
using SMU = Outlook2016AddIn.Utils;
using ClientTypes.Mail;
using StealthCore.Commands;
using Outlook2016AddIn.EmailDetails;
using Outlook2016AddIn.Helpers;
using System.Collections.Generic;
using ControlsLibrary;
using Outlook2016AddIn.Controllers;
using PP = Outlook2016AddIn.Properties.SRClientSettings;
using Outlook2016AddIn.Controls;
using Outlook2016AddIn.ComExtensions;

namespace Outlook2016AddIn
{
    [System.ComponentModel.ToolboxItem(false)]
    partial class SMReadInspector : FormRegionBase
    {
        /// <summary>
        /// The logger is created on first use, and the incremented counter gives each instance's
        /// logger a distinct name suffix.
        /// </summary>
        ClientTypes.ILogger Logger => logger ?? (logger = new LoggerWrap(NLog.LogManager.GetLogger($"ReadInsp_{counter++}")));

        public SMReadInspector(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            : base(Globals.Factory, formRegion)
        {
            this.InitializeComponent();
        }

        private void SMReadInspector_FormRegionShowing(object sender, System.EventArgs e)
        {
            using (Logger.EnterFunction("FormRegionShowing"))
            {
                using (CodeDurationCalc.CreateOperationCalc("ReadInsp_Showing"))
                {
                    // Errors while building the controller are logged and not rethrown to Outlook.
                    try
                    {
                        InitViewController();
                    }
                    catch (Exception err)
                    {
                        Logger.Error(err.ToString());
                    }
                }
            }
        }

        private void SMReadInspector_FormRegionClosed(object sender, System.EventArgs e)
        {
            using (Logger.EnterFunction("FormRegionClosed"))
            {
                ReleaseControls();
            }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            var scale = Globals.ThisAddIn.ScalingFactor;
            // Averages the two axis factors, for example X 1.5 and Y 1.25 give 1.375, and applies
            // that one value to both controls.
            var scaleFactor = (scale.X + scale.Y) / 2;
            securityBar.ScaleFactor = scaleFactor;
            mailViewer.ScaleFactor = scaleFactor;

            mailViewer.InitMailItem(OutlookItem as Outlk.MailItem);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The null check covers resize events raised before both controls exist. The viewer is
            // then moved below the bar's preferred height.
            if (securityBar != null && mailViewer != null)
                mailViewer.Top = securityBar.PreferredHeight;
        }

        private void InitViewController()
        {
            // This runs once per showing: a second call without ReleaseControls in between throws,
            // and the caller logs the error.
            if (mailViewController != null)
                throw new ArgumentException("'mailViewController' must be empty", nameof(mailViewController));

            var mailItem = OutlookItem as Outlk.MailItem;
            // The lambda captures the local mail item and reads GetInspector at each call rather
            // than once.
            Func<object> sWndGetInspector = () => { return mailItem.GetInspector; };

            mailViewController = new EmailViewController(sWndGetInspector, mailItem, securityBar, mailViewer);
            // The controller is registered before UpdateContent and marked initialized only after
            // that first update.
            Globals.ThisAddIn.UpdatableList.Add(mailViewController);
            mailViewController.UpdateContent();
            mailViewController.SetInitialized();

            Globals.ThisAddIn.AddWrapper(this);
        }

        private void ReleaseControls()
        {
            // The null check and reset let ReleaseControls run from both FormRegionClosed and
            // Dispose without disposing the controller twice. RemoveWrapper still runs on each
            // call.
            if (mailViewController != null)
            {
                Globals.ThisAddIn.UpdatableList.Remove(mailViewController);
                mailViewController.Dispose();
                mailViewController = null;
            }

            Globals.ThisAddIn.RemoveWrapper(this);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private global::System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the controller and the wrapper registration before the container
                // components and the base class.
                ReleaseControls();

                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
            }
            base.Dispose(disposing);
        }

        #region Code generated by the Microsoft Visual Studio Tools for Office designer

        /// <summary>
        /// securityBar is added last, so WinForms docks it first along the top, and mailViewer
        /// fills the remaining area.
        /// </summary>
        private void InitializeComponent()
        {
            this.mailViewer = new Outlook2016AddIn.Controls.ScMailViewer();
            this.securityBar = new global::Outlook2016AddIn.EmailDetails.ScReadingSecurityBar();
            this.SuspendLayout();
            // 
            // mailViewer
            // 
            this.mailViewer.Dock = DockStyle.Fill;
            this.mailViewer.Location = new System.Drawing.Point(0, 34);
            this.mailViewer.Margin = new System.Windows.Forms.Padding(0);
            this.mailViewer.Name = "mailViewer";
            this.mailViewer.Size = new System.Drawing.Size(450, 266);
            this.mailViewer.TabIndex = 0;
            // 
            // securityBar
            // 
            this.securityBar.AutoSize = true;
            this.securityBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.securityBar.Location = new System.Drawing.Point(0, 0);
            this.securityBar.Margin = new System.Windows.Forms.Padding(0);
            this.securityBar.Name = "securityBar";
            this.securityBar.Size = new System.Drawing.Size(450, 34);
            this.securityBar.TabIndex = 1;
            // 
            // SMReadInspector
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.mailViewer);
            this.Controls.Add(this.securityBar);
            this.Font = Properties.Settings.Default.Font_Base;
            this.ForeColor = Properties.Settings.Default.Clr_Text_Primary;
            this.Name = "SMReadInspector";
            this.Size = new System.Drawing.Size(450, 300);
            this.FormRegionShowing += new global::System.EventHandler(this.SMReadInspector_FormRegionShowing);
            this.FormRegionClosed += new global::System.EventHandler(this.SMReadInspector_FormRegionClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// The Replacement type, with the compose inspector and reading pane turned off, makes the
        /// region replace the standard page only in read inspectors.
        /// </summary>
        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            manifest.FormRegionName = "SMReadInspector";
            manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Replacement;
            manifest.ShowInspectorCompose = false;
            manifest.ShowReadingPane = false;
            manifest.Title = "Secure Email";
        }

        #endregion

        #endregion

        #region Factory management

        /// <summary>
        /// The factory is bound to the standard Note message class and to the custom
        /// IPM.Note.InspectorReadFormRegion class.
        /// </summary>
        [FormRegionMessageClass(FormRegionMessageClassAttribute.Note)]
        [FormRegionMessageClass("IPM.Note.InspectorReadFormRegion")]
        [FormRegionName("Outlook2016AddIn.InspectorReadFormRegion")]
        public class SMReadInspectorFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
        {
            /// <summary>
            /// This logger is created lazily and named with a Factory prefix and an incremented
            /// counter.
            /// </summary>
            NLog.ILogger Logger => logger ?? (logger = NLog.LogManager.GetLogger($"ReadInsp_Factory_{counter++}"));

            public event Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler FormRegionInitializing;

            [DebuggerNonUserCode]
            public SMReadInspectorFactory()
            {
                // Builds the manifest once per factory and subscribes the cancellation handler
                // that IsDisplayedForItem raises.
                _Manifest = Globals.Factory.CreateFormRegionManifest();
                SMReadInspector.InitializeManifest(_Manifest, Globals.Factory);
                this.FormRegionInitializing += new Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler(this.SMReadInspectorFactory_FormRegionInitializing);
            }

            [DebuggerNonUserCode]
            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest => _Manifest;

            [DebuggerNonUserCode]
            Microsoft.Office.Tools.Outlook.IFormRegion Microsoft.Office.Tools.Outlook.IFormRegionFactory.CreateFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            {
                // Links the new region back to this factory before returning it to Outlook.
                var region = new SMReadInspector(formRegion);
                region.Factory = this;
                return region;
            }

            [DebuggerNonUserCode]
            byte[] Microsoft.Office.Tools.Outlook.IFormRegionFactory.GetFormRegionStorage(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                // No storage is supplied here; Kind reports WindowsForms, so the region comes from
                // CreateFormRegion.
                throw new NotSupportedException();
            }

            [DebuggerNonUserCode]
            bool Microsoft.Office.Tools.Outlook.IFormRegionFactory.IsDisplayedForItem(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                // With no subscribers the region is shown. Otherwise handlers receive args with
                // Cancel false, and any handler that sets Cancel hides the region.
                var handler = FormRegionInitializing;
                if (handler == null)
                    return true;

                var args = Globals.Factory.CreateFormRegionInitializingEventArgs(outlookItem, formRegionMode, formRegionSize, false);
                handler(this, args);
                return !args.Cancel;
            }

            [DebuggerNonUserCode]
            Microsoft.Office.Tools.Outlook.FormRegionKindConstants Microsoft.Office.Tools.Outlook.IFormRegionFactory.Kind => Microsoft.Office.Tools.Outlook.FormRegionKindConstants.WindowsForms;

            private void SMReadInspectorFactory_FormRegionInitializing(object sender, Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs e)
            {
                // The COM item is wrapped so it is cleaned up when the using block ends. A null
                // Resource sets Cancel and returns, so the standard form is kept.
                using (var mailItem = (e.OutlookItem as Microsoft.Office.Interop.Outlook.MailItem).WithComCleanup())
                {
                    if (mailItem.Resource == null)
                    {
                        e.Cancel = true; // Disable the form region
                        return;
                    }

                    using (var watcher = Utils.CodeDurationCalc.CreateOperationCalc("ReadInspFactory_Initializing"))
                    {
                        try
                        {
                            // Only items the add-in accepts for its pane keep the region, and the
                            // parsed link is logged.
                            if (Globals.ThisAddIn.CheckShowStealthmailPane(mailItem.Resource, out StealthLink linkInfo))
                                Logger.Info($"Initializing({linkInfo})");
                            else
                            {
                                e.Cancel = true; // Disable the form region
                                Logger.Info("Initializing(not StealtLink) : cancel");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures also cancel, so an error falls back to the standard form
                            // instead of showing the region.
                            e.Cancel = true; // Disable the form region
                            Logger.Error("Initializing(error) : " + ex.ToString());
                        }
                    }
                }
            }
        }
        #endregion

    }
}
