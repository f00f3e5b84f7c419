namespace Outlook2016AddIn.PaneControls
{
    partial class SpDetailsStrip
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region needed by Designer
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager( typeof( SpDetailsStrip ) );
            this.chkReply = new global::ControlsLibrary.Controls.SwcCheckBox( this.components );
            this.chkForward = new global::ControlsLibrary.Controls.SwcCheckBox( this.components );
            this.chkCopy = new global::ControlsLibrary.Controls.SwcCheckBox( this.components );
            this.lblRecallTitle = new global::ControlsLibrary.Controls.SwcTitle( this.components );
            this.btnRecall = new ControlsLibrary.Controls.SwpAccentButton();
            this.lblScheduledRecallTitle = new global::ControlsLibrary.Controls.SwcTitle( this.components );
            this.lblScheduledRecallInfo = new global::System.Windows.Forms.Label();
            this.btnCalendar = new global::System.Windows.Forms.Button();
            this.ilstCalendarImages = new global::System.Windows.Forms.ImageList( this.components );
            this.dtpDate = new global::System.Windows.Forms.DateTimePicker();
            this.dtpTime = new global::System.Windows.Forms.DateTimePicker();
            this.btnSetRecallDate = new global::ControlsLibrary.Controls.SwpRegularButton( this.components );
            this.lblTrackingTitle = new global::ControlsLibrary.Controls.SwcTitle( this.components );
            this.swpTrackingControl1 = new global::ControlsLibrary.Controls.SwpTrackingControl();
            this.tlpMain = new global::System.Windows.Forms.TableLayoutPanel();
            this.pnlHeader = new global::System.Windows.Forms.Panel();
            this.lblHeader = new global::System.Windows.Forms.Label();
            this.picHeader = new global::System.Windows.Forms.PictureBox();
            this.lblServicesTitle = new global::ControlsLibrary.Controls.SwcTitle( this.components );
            this.flpServices = new global::System.Windows.Forms.FlowLayoutPanel();
            this.btnAddAccount = new global::ControlsLibrary.Controls.SwpRegularButton( this.components );
            this.lblRestrictionsTitle = new global::ControlsLibrary.Controls.SwcTitle( this.components );
            this.pnlScheduleRecallDate = new global::System.Windows.Forms.TableLayoutPanel();
            this.tlpMain.SuspendLayout();
            this.pnlHeader.SuspendLayout();
            ( (global::System.ComponentModel.ISupportInitialize)( this.picHeader ) ).BeginInit();
            this.pnlScheduleRecallDate.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkReply
            // 
            this.chkReply.Checked = true;
            resources.ApplyResources( this.chkReply, "chkReply" );
            this.chkReply.Name = "chkReply";
            this.chkReply.UseVisualStyleBackColor = false;
            // 
            // chkForward
            // 
            this.chkForward.Checked = true;
            resources.ApplyResources( this.chkForward, "chkForward" );
            this.chkForward.Name = "chkForward";
            this.chkForward.UseVisualStyleBackColor = false;
            // 
            // chkCopy
            // 
            this.chkCopy.Checked = true;
            resources.ApplyResources( this.chkCopy, "chkCopy" );
            this.chkCopy.Name = "chkCopy";
            this.chkCopy.UseVisualStyleBackColor = false;
            // 
            // lblRecallTitle
            // 
            resources.ApplyResources( this.lblRecallTitle, "lblRecallTitle" );
            this.lblRecallTitle.Name = "lblRecallTitle";
            // 
            // btnRecall
            // 
            resources.ApplyResources( this.btnRecall, "btnRecall" );
            this.btnRecall.Name = "btnRecall";
            this.btnRecall.UseVisualStyleBackColor = true;
            // 
            // lblScheduledRecallTitle
            // 
            resources.ApplyResources( this.lblScheduledRecallTitle, "lblScheduledRecallTitle" );
            this.lblScheduledRecallTitle.Name = "lblScheduledRecallTitle";
            // 
            // lblScheduledRecallInfo
            // 
            resources.ApplyResources( this.lblScheduledRecallInfo, "lblScheduledRecallInfo" );
            this.lblScheduledRecallInfo.Name = "lblScheduledRecallInfo";
            // 
            // btnCalendar
            // 
            resources.ApplyResources( this.btnCalendar, "btnCalendar" );
            this.btnCalendar.FlatAppearance.BorderColor = global::System.Drawing.SystemColors.GrayText;
            this.btnCalendar.ImageList = this.ilstCalendarImages;
            this.btnCalendar.Name = "btnCalendar";
            this.btnCalendar.UseVisualStyleBackColor = true;
            // 
            // ilstCalendarImages
            // 
            this.ilstCalendarImages.ImageStream = ( (global::System.Windows.Forms.ImageListStreamer)( resources.GetObject( "ilstCalendarImages.ImageStream" ) ) );
            this.ilstCalendarImages.TransparentColor = global::System.Drawing.Color.Transparent;
            this.ilstCalendarImages.Images.SetKeyName( 0, "calendar_enabled" );
            this.ilstCalendarImages.Images.SetKeyName( 1, "calendar_disabled" );
            // 
            // dtpDate
            // 
            resources.ApplyResources( this.dtpDate, "dtpDate" );
            this.dtpDate.Format = global::System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpDate.Name = "dtpDate";
            this.dtpDate.ShowUpDown = true;
            // 
            // dtpTime
            // 
            resources.ApplyResources( this.dtpTime, "dtpTime" );
            this.dtpTime.Format = global::System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpTime.Name = "dtpTime";
            this.dtpTime.ShowUpDown = true;
            // 
            // btnSetRecallDate
            // 
            resources.ApplyResources( this.btnSetRecallDate, "btnSetRecallDate" );
            this.btnSetRecallDate.Name = "btnSetRecallDate";
            this.btnSetRecallDate.UseVisualStyleBackColor = true;
            // 
            // lblTrackingTitle
            // 
            resources.ApplyResources( this.lblTrackingTitle, "lblTrackingTitle" );
            this.lblTrackingTitle.Name = "lblTrackingTitle";
            // 
            // swpTrackingControl1
            // 
            resources.ApplyResources( this.swpTrackingControl1, "swpTrackingControl1" );
            this.swpTrackingControl1.Name = "swpTrackingControl1";
            // 
            // tlpMain
            // 
            resources.ApplyResources( this.tlpMain, "tlpMain" );
            this.tlpMain.Controls.Add( this.pnlHeader, 0, 0 );
            this.tlpMain.Controls.Add( this.lblServicesTitle, 0, 1 );
            this.tlpMain.Controls.Add( this.flpServices, 0, 2 );
            this.tlpMain.Controls.Add( this.btnAddAccount, 0, 3 );
            this.tlpMain.Controls.Add( this.lblRestrictionsTitle, 0, 4 );
            this.tlpMain.Controls.Add( this.chkReply, 0, 5 );
            this.tlpMain.Controls.Add( this.chkForward, 0, 6 );
            this.tlpMain.Controls.Add( this.chkCopy, 0, 7 );
            this.tlpMain.Controls.Add( this.lblRecallTitle, 0, 8 );
            this.tlpMain.Controls.Add( this.btnRecall, 0, 9 );
            this.tlpMain.Controls.Add( this.lblScheduledRecallTitle, 0, 10 );
            this.tlpMain.Controls.Add( this.lblScheduledRecallInfo, 0, 11 );
            this.tlpMain.Controls.Add( this.pnlScheduleRecallDate, 0, 12 );
            this.tlpMain.Controls.Add( this.btnSetRecallDate, 0, 13 );
            this.tlpMain.Controls.Add( this.lblTrackingTitle, 0, 14 );
            this.tlpMain.Controls.Add( this.swpTrackingControl1, 0, 15 );
            this.tlpMain.Name = "tlpMain";
            // 
            // pnlHeader
            // 
            resources.ApplyResources( this.pnlHeader, "pnlHeader" );
            this.pnlHeader.Controls.Add( this.lblHeader );
            this.pnlHeader.Controls.Add( this.picHeader );
            this.pnlHeader.Name = "pnlHeader";
            // 
            // lblHeader
            // 
            this.lblHeader.BackColor = global::System.Drawing.Color.Transparent;
            resources.ApplyResources( this.lblHeader, "lblHeader" );
            this.lblHeader.Name = "lblHeader";
            // 
            // picHeader
            // 
            this.picHeader.BackColor = global::System.Drawing.Color.Transparent;
            this.picHeader.BackgroundImage = global::Outlook2016AddIn.Properties.Resources.secure_icon;
            resources.ApplyResources( this.picHeader, "picHeader" );
            this.picHeader.Name = "picHeader";
            this.picHeader.TabStop = false;
            // 
            // lblServicesTitle
            // 
            resources.ApplyResources( this.lblServicesTitle, "lblServicesTitle" );
            this.lblServicesTitle.Name = "lblServicesTitle";
            // 
            // flpServices
            // 
            resources.ApplyResources( this.flpServices, "flpServices" );
            this.flpServices.Name = "flpServices";
            // 
            // btnAddAccount
            // 
            resources.ApplyResources( this.btnAddAccount, "btnAddAccount" );
            this.btnAddAccount.Name = "btnAddAccount";
            this.btnAddAccount.UseVisualStyleBackColor = true;
            this.btnAddAccount.Click += new global::System.EventHandler( this.btnAddAccount_Click );
            // 
            // lblRestrictionsTitle
            // 
            resources.ApplyResources( this.lblRestrictionsTitle, "lblRestrictionsTitle" );
            this.lblRestrictionsTitle.Name = "lblRestrictionsTitle";
            // 
            // pnlScheduleRecallDate
            // 
            resources.ApplyResources( this.pnlScheduleRecallDate, "pnlScheduleRecallDate" );
            this.pnlScheduleRecallDate.Controls.Add( this.btnCalendar );
            this.pnlScheduleRecallDate.Controls.Add( this.dtpDate );
            this.pnlScheduleRecallDate.Controls.Add( this.dtpTime );
            this.pnlScheduleRecallDate.Name = "pnlScheduleRecallDate";
            // 
            // SpDetailsStrip
            // 
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources( this, "$this" );
            this.Controls.Add( this.tlpMain );
            this.Name = "SpDetailsStrip";
            this.Controls.SetChildIndex( this.tlpMain, 0 );
            this.tlpMain.ResumeLayout( false );
            this.tlpMain.PerformLayout();
            this.pnlHeader.ResumeLayout( false );
            ( (global::System.ComponentModel.ISupportInitialize)( this.picHeader ) ).EndInit();
            this.pnlScheduleRecallDate.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion

        private global::ControlsLibrary.Controls.SwcCheckBox chkReply;
        private global::ControlsLibrary.Controls.SwcCheckBox chkForward;
        private global::ControlsLibrary.Controls.SwcCheckBox chkCopy;
        private global::ControlsLibrary.Controls.SwcTitle lblRecallTitle;
        private global::ControlsLibrary.Controls.SwpAccentButton btnRecall;
        private global::ControlsLibrary.Controls.SwcTitle lblScheduledRecallTitle;
        private global::System.Windows.Forms.Label lblScheduledRecallInfo;
        private global::System.Windows.Forms.Button btnCalendar;
        private global::System.Windows.Forms.DateTimePicker dtpDate;
        private global::System.Windows.Forms.DateTimePicker dtpTime;
        private global::ControlsLibrary.Controls.SwpRegularButton btnSetRecallDate;
        private global::ControlsLibrary.Controls.SwcTitle lblTrackingTitle;
        private global::ControlsLibrary.Controls.SwpTrackingControl swpTrackingControl1;
        private global::System.Windows.Forms.TableLayoutPanel tlpMain;
        private global::System.Windows.Forms.FlowLayoutPanel flpServices;
        private global::ControlsLibrary.Controls.SwpRegularButton btnAddAccount;
        private global::ControlsLibrary.Controls.SwcTitle lblServicesTitle;
        private global::ControlsLibrary.Controls.SwcTitle lblRestrictionsTitle;
        private global::System.Windows.Forms.TableLayoutPanel pnlScheduleRecallDate;
        private global::System.Windows.Forms.ImageList ilstCalendarImages;
        private global::System.Windows.Forms.Panel pnlHeader;
        private global::System.Windows.Forms.PictureBox picHeader;
        private global::System.Windows.Forms.Label lblHeader;
    }
}
