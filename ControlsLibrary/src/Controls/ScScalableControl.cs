/*
 * A user control that stores a float scale factor, starting at 1, and calls a virtual hook with
 * the old value whenever the factor changes. Subclasses override the hook to rescale themselves
 * and may list their scalable children.
 */
using ControlsLibrary.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ControlsLibrary.Controls
{
    public class ScScalableControl : UserControl, IScalable
    {
        private float scaleFactor = 1;

        public ScScalableControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // ScScalableControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Name = "ScScalableControl";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Hidden from the property grid and from designer-generated code.
        /// </summary>
        [DefaultValue(typeof(float), "1"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        public float ScaleFactor
        {
            get { return this.scaleFactor; }
            set
            {
                // Setting the same value again does not call the hook.
                if (this.scaleFactor != value)
                {
                    float prevScale = this.scaleFactor;
                    // The field is updated before the hook runs, so an override sees the new
                    // ScaleFactor alongside prevScale, such as 1.5 and 1.
                    this.scaleFactor = value;
                    OnScaleFactorChanged(prevScale);
                }
            }
        }

        public virtual void OnScaleFactorChanged(float prevScale)
        {
        }

        public virtual IEnumerable<Control> GetScalableChilds()
        {
            // Returns null rather than an empty sequence, so callers must check for null.
            return null;
        }
    }
}
