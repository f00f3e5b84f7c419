namespace Outlook2016AddIn
{
    using System;
    using Microsoft.Office.Tools;
    using Microsoft.Office.Tools.Outlook;
    using Microsoft.Office.Tools.Outlook.Extensions;
    using Outlook2016AddIn.Controllers;
    using Outlook = Microsoft.Office.Interop.Outlook;
    
    
    [System.ComponentModel.ToolboxItemAttribute(false)]
    partial class SMReadInspector : Microsoft.Office.Tools.Outlook.FormRegionBase
    {
        public SMReadInspector(Microsoft.Office.Interop.Outlook.FormRegion formRegion) : 
                base(Globals.Factory, formRegion)
        {
            this.InitializeComponent();
        }

        private NLog.ILogger Logger => logger ?? (logger = NLog.LogManager.GetLogger($"ReadInsp_{counter++}"));

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseControls();
                if ((components != null))
                {
                    components.Dispose();
                    components = null;
                }
			}
            
            base.Dispose(disposing);
        }
        
        private static void InitializeManifest(Microsoft.Office.Tools.Outlook.FormRegionManifest manifest, Microsoft.Office.Tools.Outlook.Factory factory)
        {
            manifest.FormRegionName = "SMReadInspector";
            manifest.FormRegionType = Microsoft.Office.Tools.Outlook.FormRegionType.Adjoining;

            manifest.ShowReadingPane = false;
            manifest.ShowInspectorCompose = false;
            manifest.Title = "Secure Email";
        }

        #region Factory Class
        
        [Microsoft.Office.Tools.Outlook.FormRegionMessageClassAttribute("IPM.Note")]
        [Microsoft.Office.Tools.Outlook.FormRegionMessageClassAttribute("IPM.Note.InspectorReadFormRegion")]
        [Microsoft.Office.Tools.Outlook.FormRegionNameAttribute("Outlook2016AddIn.InspectorReadFormRegion")]
        public partial class SMReadInspectorFactory : Microsoft.Office.Tools.Outlook.IFormRegionFactory
        {
            public event Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler FormRegionInitializing;
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public SMReadInspectorFactory()
            {
                this._Manifest = Globals.Factory.CreateFormRegionManifest();
                SMReadInspector.InitializeManifest(this._Manifest, Globals.Factory);;
                this.FormRegionInitializing += new Microsoft.Office.Tools.Outlook.FormRegionInitializingEventHandler(this.SMReadInspectorFactory_FormRegionInitializing);
            }

            private NLog.ILogger Logger => logger ?? (logger = NLog.LogManager.GetLogger($"ReadInsp_{counter++}"));
            
            private void SMReadInspectorFactory_FormRegionInitializing(object sender, Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs e)
            {
                using (var calc = Utils.CodeDurationCalc.CreateOperationCalc("ReadInspFactory_Initializing"))
                {
                    try
                    {
                        var mailItem = e.OutlookItem as Outlook.MailItem;

                        ClientTypes.StealthLink link;
                        var showPane = Globals.ThisAddIn.CheckShowPridetiaPane(mailItem, out link);
                        if (showPane)
                        {
                            link = Helpers.OutlookHelper.GetStealthLink(mailItem);
                            Logger.Info($"Factory_FormRegionInitializing({link})");
                        }
                        else
                        {
                            e.Cancel = true;
                            Logger.Info($"Factory_FormRegionInitializing(Cancel:{e.Cancel})");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Factory_FormRegionInitializing:{ex}");
                    }
                }
            }

            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            public Microsoft.Office.Tools.Outlook.FormRegionManifest Manifest
            {
                get
                {
                    return this._Manifest;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            Microsoft.Office.Tools.Outlook.IFormRegion Microsoft.Office.Tools.Outlook.IFormRegionFactory.CreateFormRegion(Microsoft.Office.Interop.Outlook.FormRegion formRegion)
            {
                SMReadInspector form = new SMReadInspector(formRegion);
                form.Factory = this;
                return form;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            byte[] Microsoft.Office.Tools.Outlook.IFormRegionFactory.GetFormRegionStorage(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                throw new System.NotSupportedException();
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            bool Microsoft.Office.Tools.Outlook.IFormRegionFactory.IsDisplayedForItem(object outlookItem, Microsoft.Office.Interop.Outlook.OlFormRegionMode formRegionMode, Microsoft.Office.Interop.Outlook.OlFormRegionSize formRegionSize)
            {
                if ((this.FormRegionInitializing != null))
                {
                    Microsoft.Office.Tools.Outlook.FormRegionInitializingEventArgs cancelArgs = Globals.Factory.CreateFormRegionInitializingEventArgs(outlookItem, formRegionMode, formRegionSize, false);
                    this.FormRegionInitializing(this, cancelArgs);
                    return !(cancelArgs.Cancel);
                }
                else
                {
                    return true;
                }
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            Microsoft.Office.Tools.Outlook.FormRegionKindConstants Microsoft.Office.Tools.Outlook.IFormRegionFactory.Kind
            {
                get
                {
                    return Microsoft.Office.Tools.Outlook.FormRegionKindConstants.WindowsForms;
                }
            }
        }
        #endregion

        private void InitializeComponent()
        {
            this.mailViewer = new Controls.ScMailViewer();
            this.securityBar = new EmailDetails.ScReadingSecurityBar();
            this.SuspendLayout();
            // 
            // mailViewer
            // 
            this.mailViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mailViewer.Location = new System.Drawing.Point(0, 39);
            this.mailViewer.Name = "mailViewer";
            this.mailViewer.Size = new System.Drawing.Size(450, 261);
            this.mailViewer.TabIndex = 0;
            // 
            // securityBar
            // 
            this.securityBar.AutoSize = true;
            this.securityBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.securityBar.Location = new System.Drawing.Point(0, 0);
            this.securityBar.Name = "securityBar";
            this.securityBar.Size = new System.Drawing.Size(450, 39);
            this.securityBar.TabIndex = 1;
            this.securityBar.Resize += new EventHandler(SecurityBar_Resize);

            // 
            // AutoScaleMode
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            // 
            // SMReadInspector
            // 
            this.Controls.Add(this.mailViewer);
            this.Controls.Add(this.securityBar);
            this.Font = Properties.Settings.Default.Font_Base;
            this.ForeColor = Properties.Settings.Default.Clr_Text_Primary;
            this.Name = "SMReadInspector";
            this.Size = new System.Drawing.Size(450, 300);
            this.FormRegionShowing += new EventHandler(this.SMReadInspector_FormRegionShowing);
            this.FormRegionClosed += new EventHandler(this.SMReadInspector_FormRegionClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region FormEventHandlers

        private void SMReadInspector_FormRegionShowing(object sender, EventArgs e)
        {
            using (var calc = Outlook2016AddIn.Utils.CodeDurationCalc.CreateOperationCalc($"ReadInsp_Showing"))
            {
                try
                {
                    InitViewController();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.ToString());
                }
            }
        }

        private void SMReadInspector_FormRegionClosed(object sender, EventArgs e)
        {
            ReleaseControls();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var factor = Globals.ThisAddIn.ScalingFactor;
            var scaleFactor = (factor.X + factor.Y) / 2;
            securityBar.ScaleFactor = scaleFactor;
            mailViewer.ScaleFactor = scaleFactor;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (securityBar != null && mailViewer != null)
                mailViewer.Top = securityBar.PreferredHeight;
        }
        #endregion

        #region EventHandler

        private void SecurityBar_Resize(object sender, EventArgs e)
        {
            if (mailViewer != null && securityBar != null)
            {
                var h = securityBar.Height;
                mailViewer.Top = h;
                mailViewer.Height = this.Height - h;
            }
        }
        #endregion

        #region Private methods

        private void InitViewController()
        {
            if (mailViewController != null)
                throw new ArgumentException(@"'mailViewController' must be empty", nameof(mailViewController));
            var mailItem = (Outlook.MailItem) OutlookItem;
            Func<object> wrapGetInspector = () => mailItem.GetInspector;
            mailViewController = new EmailViewController(wrapGetInspector, mailItem, securityBar, mailViewer);
            Globals.ThisAddIn.UpdatableList.Add(mailViewController);

            Globals.ThisAddIn.ItemWrappers.Add(this);
            mailViewController.UpdateContent();
        }

        private void ReleaseControls()
        {
            if (mailViewController != null)
            {
                Globals.ThisAddIn.UpdatableList.Remove(mailViewController);
                mailViewController.Dispose();
                mailViewController = null;
                Globals.ThisAddIn.ItemWrappers.Remove(this);
            }
        }
        #endregion
    }
}
