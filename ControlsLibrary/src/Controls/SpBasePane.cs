/*
 * A scalable user control that serves as a base for task panes, showing a title label and applying
 * theme colours and fonts. Its explicit interface members expose the task pane reference, an
 * index, and the overridable flags HoldHiddenAlive and CloseOnCancel, which default to false.
 * Subclasses restyle in OnCustomDesigner, name a control for initial focus through DefaultFocused,
 * and receive Escape as the Cancel event.
 */
#region

using System;
using System.ComponentModel;
using System.Windows.Forms;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Scalables;
using Microsoft.Office.Tools;

#endregion

namespace ControlsLibrary.Controls
{
    
    public class SpBasePane : ScScalableUserControl,
        IIndexedPane
    {
        private Label lblTitle;

        #region Title ==>      public string Title { get; set; }

        [Localizable(true)]
        [Description("Title of the custom panel")]
        public string Title
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        #endregion

        #region Events ==>     event EventHandler Cancel;
        
        public event EventHandler Cancel;

        #endregion

        #region Implementation of IPane
        
        void IPane.CustomDesigner()
        {
            // Calls from other threads are rerun synchronously on the control's thread. Drawing
            // and layout stay suspended while OnCustomDesigner runs and are resumed in finally
            // even if it throws, without forcing a layout pass.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => { ((IPane)this).CustomDesigner(); }));
                return;
            }
            try
            {
                CommonTypes.SuspendDrawing(this);
                this.SuspendLayout();
                this.OnCustomDesigner();
            }
            finally
            {
                this.ResumeLayout(false);
                CommonTypes.ResumeDrawing(this);
            }
        }

        protected virtual void OnCustomDesigner()
        {
            lblTitle.BringToFront();
            BackColor = SettingsManager.Clr_Theme_Background;
            ForeColor = SettingsManager.Clr_Theme_Text_Primary;
        }

        public virtual void SetFocusDefault()
        {
            // Does nothing while DefaultFocused returns null, which is the base default.
            var defaultFocused = DefaultFocused;
            if (defaultFocused != null)
            {
                CommonTypes.SetFocusDeferred(defaultFocused, 100);
            }
        }

        protected virtual Control DefaultFocused { get { return null; } }

        #endregion

        /// <summary>
        /// Designed width captured after InitializeComponent, 240 before scaling.
        /// </summary>
        readonly int startWidth;

        public SpBasePane()
        {
            InitializeComponent();
            lblTitle.Font = SettingsManager.Font_H2Bold;
            BackColor     = SettingsManager.Clr_Theme_Background;
            ForeColor     = SettingsManager.Clr_Theme_Text_Primary;
            Font          = SettingsManager.Font_Base;
            startWidth    = Width;
        }

        #region InitializeComponent

        private void InitializeComponent()
        {
            lblTitle = new Label();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.AutoSize    = true;
            lblTitle.BackColor   = System.Drawing.Color.Transparent;
            lblTitle.ImeMode     = System.Windows.Forms.ImeMode.NoControl;
            lblTitle.Location    = new System.Drawing.Point(5, 10);
            lblTitle.Margin      = new System.Windows.Forms.Padding(0);
            lblTitle.Name        = "lblTitle";
            lblTitle.Size        = new System.Drawing.Size(55, 19);
            lblTitle.TabIndex    = 0;
            lblTitle.Text        = "lblTitle";
            AutoScaleMode        = AutoScaleMode.None;
            this.AutoScroll      = true;
            this.Controls.Add(this.lblTitle);
            this.Margin          = new System.Windows.Forms.Padding(0);
            this.Name            = "SpBasePane";
            this.Size            = new System.Drawing.Size(240, 340);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            // Children are disposed with drawing and layout suspended, and the task pane reference
            // is dropped. The finalizer path skips this and runs only the base cleanup.
            if (disposing)
            {
                SuspendLayout();
                CommonTypes.SuspendDrawing(this);
                CommonTypes.DisposeAllControls(this);
                ((IBasePane)this).CustomTaskPane = null;
            }
            base.Dispose(disposing);
        }

        ~SpBasePane()
        {
            Dispose(false);
        }

        protected override void OnScaleFactorChanged(float prevScale)
        {
            // Scales this pane before the base handles the change.
            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
            base.OnScaleFactorChanged(prevScale);
        }

        protected override void OnResize(EventArgs e)
        {
            // A width of zero is replaced by the designed width scaled to the current ScaleFactor.
            if (Width == 0) Width = (int)Math.Round(CommonTypes.Scaled(startWidth, ScaleFactor));
            base.OnResize(e);
        }

        protected virtual void RaiseCancelEvent(EventArgs e)
        {
            if (Cancel != null)
            {
                Cancel(this, e);
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape or Cancel raises Cancel, but the key is still passed on to the base
            // processing.
            if (keyData == Keys.Cancel || keyData == Keys.Escape)
            {
                RaiseCancelEvent(EventArgs.Empty);
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        #endregion

        #region Implementation of IBasePane

        protected virtual bool HoldHiddenAlive() { return false; }
        bool IBasePane.IsDisposed { get { return IsDisposed; } }
        bool IBasePane.HoldHiddenAlive { get { return HoldHiddenAlive(); } }

        #endregion

        #region Implementation of IIndexedPane
        
        bool IIndexedPane.CloseOnCancel { get { return CloseOnCancel(); } }

        protected virtual bool CloseOnCancel() { return false; }

        #endregion
        
        #region Implementation IBasePane.CustomTaskPane

        int IIndexedPane.Index { get; set; }

        CustomTaskPane IBasePane.CustomTaskPane { get; set; }

        #endregion

    }
}
