namespace Outlook2016AddIn.EmailDetails
{
    partial class StbTracking
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !IsDisposed)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }

                ReleaseController();

                this.trackingControl.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StbTracking));
            this.trackingControl = new ControlsLibrary.Controls.SwpTrackingControl();
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.lblErrorText = new System.Windows.Forms.Label();
            this.tlpMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // trackingControl
            // 
            resources.ApplyResources(this.trackingControl, "trackingControl");
            this.trackingControl.Name = "trackingControl";
            this.trackingControl.ContentSizeChanged += new System.EventHandler(this.trackingControl_ContentSizeChanged);
            // 
            // tlpMain
            // 
            resources.ApplyResources(this.tlpMain, "tlpMain");
            this.tlpMain.Controls.Add(this.lblErrorText, 0, 0);
            this.tlpMain.Controls.Add(this.trackingControl, 0, 1);
            this.tlpMain.Name = "tlpMain";
            // 
            // lblErrorText
            // 
            resources.ApplyResources(this.lblErrorText, "lblErrorText");
            this.lblErrorText.Name = "lblErrorText";
            // 
            // StbTracking
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpMain);
            this.Name = "StbTracking";
            this.tlpMain.ResumeLayout(false);
            this.tlpMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private ControlsLibrary.Controls.SwpTrackingControl trackingControl;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private System.Windows.Forms.Label lblErrorText;
    }
}
