namespace Outlook2016AddIn.PaneControls
{
    partial class SpSettings
    {              
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tlpControlsPanel;
        private System.Windows.Forms.Label lblContentTitle;
        private System.Windows.Forms.Label lblConnectionTitle;
        private System.Windows.Forms.Label lblSecurityModeTitle;
        private System.Windows.Forms.Label lblAutodownloadTitle;
        private System.Windows.Forms.Label lblLocalizationTitle;
        private ControlsLibrary.Controls.SwcCheckBox chkShowContentInstantly;
        private System.Windows.Forms.Label lblCloseReason;
        private ControlsLibrary.Controls.SwpComboBox cbxIdleDuration;
        private ControlsLibrary.Controls.SwpComboBox cbxLocalization;
        private System.Windows.Forms.Label lblAutodownloadReason;
        private System.Windows.Forms.Panel pnlSecurityMode;
        private System.Windows.Forms.Panel pnlAutodownload;
        private System.Windows.Forms.Label lblCrashReporterTitle;
        private ControlsLibrary.Controls.SwcCheckBox chkCrashReportGenerate;
        private ControlsLibrary.Controls.SwcCheckBox chkCrashReportSendAuto;
        private ControlsLibrary.Controls.SwpRadioButton rbtSecure;
        private ControlsLibrary.Controls.SwpRadioButton rbtUnprotected;
        private ControlsLibrary.Controls.SwpRadioButton rbtLimitAlways;
        private ControlsLibrary.Controls.SwpRadioButton rbtLimit5Mb;
        private ControlsLibrary.Controls.SwpRadioButton rbtLimit20Mb;
        private ControlsLibrary.Controls.SwpRadioButton rbtLimitManual;
        private System.Windows.Forms.Label lblTempPathTitle;
        private System.Windows.Forms.Label lblTempPath;
        private System.Windows.Forms.Panel pnlTempControls;
        private ControlsLibrary.Controls.SwpRegularButton btnTempBrowse;
        private ControlsLibrary.Controls.SwpRegularButton btnReset;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SpSettings));
            this.cbxLocalization = new ControlsLibrary.Controls.SwpComboBox();
            this.cbxIdleDuration = new ControlsLibrary.Controls.SwpComboBox();
            this.lblCloseReason = new System.Windows.Forms.Label();
            this.chkShowContentInstantly = new ControlsLibrary.Controls.SwcCheckBox(this.components);
            this.rbtSecure = new ControlsLibrary.Controls.SwpRadioButton(this.components);
            this.rbtUnprotected = new ControlsLibrary.Controls.SwpRadioButton(this.components);
            this.rbtLimitAlways = new ControlsLibrary.Controls.SwpRadioButton(this.components);
            this.rbtLimit5Mb = new ControlsLibrary.Controls.SwpRadioButton(this.components);
            this.rbtLimit20Mb = new ControlsLibrary.Controls.SwpRadioButton(this.components);
            this.rbtLimitManual = new ControlsLibrary.Controls.SwpRadioButton(this.components);
            this.lblAutodownloadReason = new System.Windows.Forms.Label();
            this.tlpControlsPanel = new System.Windows.Forms.TableLayoutPanel();
            this.lblContentTitle = new System.Windows.Forms.Label();
            this.lblConnectionTitle = new System.Windows.Forms.Label();
            this.lblSecurityModeTitle = new System.Windows.Forms.Label();
            this.pnlSecurityMode = new System.Windows.Forms.Panel();
            this.lblAutodownloadTitle = new System.Windows.Forms.Label();
            this.pnlAutodownload = new System.Windows.Forms.Panel();
            this.lblLocalizationTitle = new System.Windows.Forms.Label();
            this.lblTempPathTitle = new System.Windows.Forms.Label();
            this.lblTempPath = new System.Windows.Forms.Label();
            this.pnlTempControls = new System.Windows.Forms.Panel();
            this.btnTempBrowse = new ControlsLibrary.Controls.SwpRegularButton(this.components);
            this.btnReset = new ControlsLibrary.Controls.SwpRegularButton(this.components);
            this.lblCrashReporterTitle = new System.Windows.Forms.Label();
            this.chkCrashReportGenerate = new ControlsLibrary.Controls.SwcCheckBox(this.components);
            this.chkCrashReportSendAuto = new ControlsLibrary.Controls.SwcCheckBox(this.components);
            this.tlpControlsPanel.SuspendLayout();
            this.pnlSecurityMode.SuspendLayout();
            this.pnlAutodownload.SuspendLayout();
            this.pnlTempControls.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbxLocalization
            // 
            this.cbxLocalization.BorderColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.cbxLocalization, "cbxLocalization");
            this.cbxLocalization.Name = "cbxLocalization";
            this.cbxLocalization.SelectedIndexChanged += new System.EventHandler(this.cbxLocalization_SelectedIndexChanged);
            // 
            // cbxIdleDuration
            // 
            this.cbxIdleDuration.BorderColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.cbxIdleDuration, "cbxIdleDuration");
            this.cbxIdleDuration.Name = "cbxIdleDuration";
            this.cbxIdleDuration.SelectedIndexChanged += new System.EventHandler(this.cbxIdleDuration_SelectedIndexChanged);
            // 
            // lblCloseReason
            // 
            resources.ApplyResources(this.lblCloseReason, "lblCloseReason");
            this.lblCloseReason.Name = "lblCloseReason";
            // 
            // chkShowContentInstantly
            // 
            resources.ApplyResources(this.chkShowContentInstantly, "chkShowContentInstantly");
            this.chkShowContentInstantly.Name = "chkShowContentInstantly";
            this.chkShowContentInstantly.UseVisualStyleBackColor = false;
            this.chkShowContentInstantly.CheckedChanged += new System.EventHandler(this.chkShowContentInstantly_CheckedChanged);
            // 
            // rbtSecure
            // 
            resources.ApplyResources(this.rbtSecure, "rbtSecure");
            this.rbtSecure.Name = "rbtSecure";
            this.rbtSecure.TabStop = true;
            this.rbtSecure.CheckedChanged += new System.EventHandler(this.SecurityMode_Changed);
            // 
            // rbtUnprotected
            // 
            resources.ApplyResources(this.rbtUnprotected, "rbtUnprotected");
            this.rbtUnprotected.Name = "rbtUnprotected";
            this.rbtUnprotected.TabStop = true;
            this.rbtUnprotected.CheckedChanged += new System.EventHandler(this.SecurityMode_Changed);
            // 
            // rbtLimitAlways
            // 
            resources.ApplyResources(this.rbtLimitAlways, "rbtLimitAlways");
            this.rbtLimitAlways.Name = "rbtLimitAlways";
            this.rbtLimitAlways.TabStop = true;
            this.rbtLimitAlways.CheckedChanged += new System.EventHandler(this.Autodownload_Changed);
            // 
            // rbtLimit5Mb
            // 
            resources.ApplyResources(this.rbtLimit5Mb, "rbtLimit5Mb");
            this.rbtLimit5Mb.Name = "rbtLimit5Mb";
            this.rbtLimit5Mb.TabStop = true;
            this.rbtLimit5Mb.CheckedChanged += new System.EventHandler(this.Autodownload_Changed);
            // 
            // rbtLimit20Mb
            // 
            resources.ApplyResources(this.rbtLimit20Mb, "rbtLimit20Mb");
            this.rbtLimit20Mb.Name = "rbtLimit20Mb";
            this.rbtLimit20Mb.TabStop = true;
            this.rbtLimit20Mb.CheckedChanged += new System.EventHandler(this.Autodownload_Changed);
            // 
            // rbtLimitManual
            // 
            resources.ApplyResources(this.rbtLimitManual, "rbtLimitManual");
            this.rbtLimitManual.Name = "rbtLimitManual";
            this.rbtLimitManual.TabStop = true;
            this.rbtLimitManual.CheckedChanged += new System.EventHandler(this.Autodownload_Changed);
            // 
            // lblAutodownloadReason
            // 
            resources.ApplyResources(this.lblAutodownloadReason, "lblAutodownloadReason");
            this.lblAutodownloadReason.Name = "lblAutodownloadReason";
            // 
            // tlpControlsPanel
            // 
            resources.ApplyResources(this.tlpControlsPanel, "tlpControlsPanel");
            this.tlpControlsPanel.Controls.Add(this.lblContentTitle, 0, 0);
            this.tlpControlsPanel.Controls.Add(this.chkShowContentInstantly, 0, 1);
            this.tlpControlsPanel.Controls.Add(this.lblConnectionTitle, 0, 2);
            this.tlpControlsPanel.Controls.Add(this.lblCloseReason, 0, 3);
            this.tlpControlsPanel.Controls.Add(this.cbxIdleDuration, 0, 4);
            this.tlpControlsPanel.Controls.Add(this.lblSecurityModeTitle, 0, 5);
            this.tlpControlsPanel.Controls.Add(this.pnlSecurityMode, 0, 6);
            this.tlpControlsPanel.Controls.Add(this.lblAutodownloadTitle, 0, 7);
            this.tlpControlsPanel.Controls.Add(this.lblAutodownloadReason, 0, 8);
            this.tlpControlsPanel.Controls.Add(this.pnlAutodownload, 0, 9);
            this.tlpControlsPanel.Controls.Add(this.lblLocalizationTitle, 0, 10);
            this.tlpControlsPanel.Controls.Add(this.cbxLocalization, 0, 11);
            this.tlpControlsPanel.Controls.Add(this.lblTempPathTitle, 0, 12);
            this.tlpControlsPanel.Controls.Add(this.lblTempPath, 0, 13);
            this.tlpControlsPanel.Controls.Add(this.pnlTempControls, 0, 14);
            this.tlpControlsPanel.Controls.Add(this.lblCrashReporterTitle, 0, 15);
            this.tlpControlsPanel.Controls.Add(this.chkCrashReportGenerate, 0, 16);
            this.tlpControlsPanel.Controls.Add(this.chkCrashReportSendAuto, 0, 17);
            this.tlpControlsPanel.Name = "tlpControlsPanel";
            // 
            // lblContentTitle
            // 
            resources.ApplyResources(this.lblContentTitle, "lblContentTitle");
            this.lblContentTitle.Name = "lblContentTitle";
            // 
            // lblConnectionTitle
            // 
            resources.ApplyResources(this.lblConnectionTitle, "lblConnectionTitle");
            this.lblConnectionTitle.Name = "lblConnectionTitle";
            // 
            // lblSecurityModeTitle
            // 
            resources.ApplyResources(this.lblSecurityModeTitle, "lblSecurityModeTitle");
            this.lblSecurityModeTitle.Name = "lblSecurityModeTitle";
            // 
            // pnlSecurityMode
            // 
            resources.ApplyResources(this.pnlSecurityMode, "pnlSecurityMode");
            this.pnlSecurityMode.Controls.Add(this.rbtSecure);
            this.pnlSecurityMode.Controls.Add(this.rbtUnprotected);
            this.pnlSecurityMode.Name = "pnlSecurityMode";
            // 
            // lblAutodownloadTitle
            // 
            resources.ApplyResources(this.lblAutodownloadTitle, "lblAutodownloadTitle");
            this.lblAutodownloadTitle.Name = "lblAutodownloadTitle";
            // 
            // pnlAutodownload
            // 
            resources.ApplyResources(this.pnlAutodownload, "pnlAutodownload");
            this.pnlAutodownload.Controls.Add(this.rbtLimitAlways);
            this.pnlAutodownload.Controls.Add(this.rbtLimit5Mb);
            this.pnlAutodownload.Controls.Add(this.rbtLimit20Mb);
            this.pnlAutodownload.Controls.Add(this.rbtLimitManual);
            this.pnlAutodownload.Name = "pnlAutodownload";
            // 
            // lblLocalizationTitle
            // 
            resources.ApplyResources(this.lblLocalizationTitle, "lblLocalizationTitle");
            this.lblLocalizationTitle.Name = "lblLocalizationTitle";
            // 
            // lblTempPathTitle
            // 
            resources.ApplyResources(this.lblTempPathTitle, "lblTempPathTitle");
            this.lblTempPathTitle.Name = "lblTempPathTitle";
            // 
            // lblTempPath
            // 
            resources.ApplyResources(this.lblTempPath, "lblTempPath");
            this.lblTempPath.Name = "lblTempPath";
            // 
            // pnlTempControls
            // 
            resources.ApplyResources(this.pnlTempControls, "pnlTempControls");
            this.pnlTempControls.Controls.Add(this.btnTempBrowse);
            this.pnlTempControls.Controls.Add(this.btnReset);
            this.pnlTempControls.Name = "pnlTempControls";
            // 
            // btnTempBrowse
            // 
            resources.ApplyResources(this.btnTempBrowse, "btnTempBrowse");
            this.btnTempBrowse.Name = "btnTempBrowse";
            this.btnTempBrowse.UseVisualStyleBackColor = true;
            this.btnTempBrowse.Click += new System.EventHandler(this.btnTempBrowse_Click);
            // 
            // btnReset
            // 
            resources.ApplyResources(this.btnReset, "btnReset");
            this.btnReset.Name = "btnReset";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // lblCrashReporterTitle
            // 
            resources.ApplyResources(this.lblCrashReporterTitle, "lblCrashReporterTitle");
            this.lblCrashReporterTitle.Name = "lblCrashReporterTitle";
            // 
            // chkCrashReportGenerate
            // 
            resources.ApplyResources(this.chkCrashReportGenerate, "chkCrashReportGenerate");
            this.chkCrashReportGenerate.Name = "chkCrashReportGenerate";
            this.chkCrashReportGenerate.UseVisualStyleBackColor = false;
            this.chkCrashReportGenerate.CheckedChanged += new System.EventHandler(this.crashReporterGenerateReports_CheckedChanged);
            // 
            // chkCrashReportSendAuto
            // 
            resources.ApplyResources(this.chkCrashReportSendAuto, "chkCrashReportSendAuto");
            this.chkCrashReportSendAuto.Name = "chkCrashReportSendAuto";
            this.chkCrashReportSendAuto.UseVisualStyleBackColor = false;
            this.chkCrashReportSendAuto.CheckedChanged += new System.EventHandler(this.crashReporterSendAutomatically_CheckedChanged);
            // 
            // SpSettings
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tlpControlsPanel);
            this.Name = "SpSettings";
            this.Controls.SetChildIndex(this.tlpControlsPanel, 0);
            this.tlpControlsPanel.ResumeLayout(false);
            this.tlpControlsPanel.PerformLayout();
            this.pnlSecurityMode.ResumeLayout(false);
            this.pnlSecurityMode.PerformLayout();
            this.pnlAutodownload.ResumeLayout(false);
            this.pnlAutodownload.PerformLayout();
            this.pnlTempControls.ResumeLayout(false);
            this.pnlTempControls.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
