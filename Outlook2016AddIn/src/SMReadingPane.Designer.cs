using Microsoft.Office.Tools.Outlook;
using NLog;
using Outlook2016AddIn.ComExtensions;
using Outlook2016AddIn.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Outlook2016AddIn
{
    partial class SMReadingPane
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SMReadingPane(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            : base(Globals.Factory, formRegion)
        {
            this.InitializeComponent();

        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseControls();
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mailViewer = new Controls.ScMailViewer();
            this.securityBar = new EmailDetails.ScReadingSecurityBar();
            this.SuspendLayout();
            // 
            // mailViewer
            // 
            this.mailViewer.Dock = System.Windows.Forms.DockStyle.Fill;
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
            // SMReadingPane
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.mailViewer);
            this.Controls.Add(this.securityBar);
            this.Font = SettingsManager.Font_Base;
            this.ForeColor = SettingsManager.Clr_Text_Primary;
            this.Name = "SMReadingPane";
            this.Size = new System.Drawing.Size(450, 300);
            this.FormRegionShowing += new System.EventHandler(this.SMReadingPane_FormRegionShowing);
            this.FormRegionClosed += new System.EventHandler(this.SMReadingPane_FormRegionClosed);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            manifest.FormRegionName = "SMReadingPane";
            manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Replacement;
            manifest.ShowInspectorCompose = false;
            manifest.ShowInspectorRead = false;
            manifest.Title = "Secure Email";
        }

        partial class SMReadingPaneFactory
        {
#pragma warning disable 0109
            public event Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler FormRegionInitializing;
#pragma warning restore

            NLog.ILogger logger;
            private Microsoft.Office.Tools.Outlook.FormRegionManifest _Manifest;

            private NLog.ILogger Logger
            {
                get { return logger ?? (logger = LogManager.GetLogger(String.Format("ReadPane_Factory_{0}", SMReadingPane.counter++))); }
            }

            private void SMReadingPaneFactory_FormRegionInitializing(object sender, Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs e)
            {
                using (var wrap = (e.OutlookItem as Microsoft.Office.Interop.Outlook.MailItem).WithComCleanup())
                {
                    if (wrap.Resource == null)
                    {
                        e.Cancel = true;
                        return;
                    }

                    using (CodeDurationCalc.CreateOperationCalc("ReadPaneFactory_Initializing"))
                    {
                        ClientTypes.StealthLink link;
                        try
                        {
                            var showSecureMsg = Globals.ThisAddIn.CheckShowPridetiaPane(wrap.Resource, out link);
                            if (showSecureMsg)
                            {
                                Logger.Info(String.Format("Initializing({0})", link));
                                return;
                            }
                            e.Cancel = true;
                            Logger.Info("Initializing(not StealtLink) : cancel");
                        }
                        catch (Exception ex)
                        {
                            e.Cancel = true;
                            Logger.Error("Initializing(error) : " + ex);
                        }
                    }
                }
            }

            [DebuggerNonUserCode()]
            public SMReadingPaneFactory() : base()
            {
                this._Manifest = Globals.Factory.CreateFormRegionManifest();
                SMReadingPane.InitializeManifest(this._Manifest, Globals.Factory);
                this.FormRegionInitializing += new Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler(this.SMReadingPaneFactory_FormRegionInitializing);
            }

            [DebuggerNonUserCode()]
            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest
            {
                get
                {
                    return this._Manifest;
                }
            }

            [DebuggerNonUserCode()]
            Microsoft.Office.Tools.Outlook.IFormRegion Microsoft.Office.Tools.Outlook.IFormRegionFactory.CreateFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            {
                SMReadingPane form = new SMReadingPane(formRegion);
                form.Factory = this;
                return form;
            }

            [DebuggerNonUserCode()]
            byte[] Microsoft.Office.Tools.Outlook.IFormRegionFactory.GetFormRegionStorage(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                throw new System.NotSupportedException();
            }

            [DebuggerNonUserCode()]
            bool Microsoft.Office.Tools.Outlook.IFormRegionFactory.IsDisplayedForItem(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                if (this.FormRegionInitializing != null)
                {
                    Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs cancelArgs = Globals.Factory.CreateFormRegionInitializingEventArgs(outlookItem, formRegionMode, formRegionSize, false);
                    this.FormRegionInitializing(this, cancelArgs);
                    return !cancelArgs.Cancel;
                }
                else
                {
                    return true;
                }
            }

            [DebuggerNonUserCode()]
            Microsoft.Office.Tools.Outlook.FormRegionKindConstants Microsoft.Office.Tools.Outlook.IFormRegionFactory.Kind
            {
                get
                {
                    return Microsoft.Office.Tools.Outlook.FormRegionKindConstants.WindowsForms;
                }
            }
        }

        #endregion

        internal Controls.ScMailViewer mailViewer;
        internal EmailDetails.ScReadingSecurityBar securityBar;

        /// <summary>
        /// The COM registered factory for SMReadingPane.
        /// </summary>
        [FormRegionMessageClass("IPM.Note.ReadingPaneFormRegion")]
        [FormRegionMessageClass(FormRegionMessageClassAttribute.Note)]
        [FormRegionName("Outlook2016AddIn.ReadingPaneFormRegion")]
        public partial class SMReadingPaneFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
        {
        }
    }
}
