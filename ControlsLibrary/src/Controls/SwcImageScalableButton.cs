/*
 * Scales a button's font and image when ScaleFactor changes. The font is scaled by the ratio of
 * new to old factor, so successive changes compound to the new factor, while the image is rebuilt
 * each time from the first non-null image seen at a change, so repeated resizing does not stack
 * resampling.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ControlsLibrary.Interfaces;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Button whose image and font follow ScaleFactor; the image is rescaled from the one it had at
    /// the first change of scale.
    /// </summary>
    public class SwcImageScalableButton : Button, IScalable
    {
        private float scaleFactor = 1;
        private Image originImage;

        [Browsable(false),
         DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
         DefaultValue(typeof(float), "1")]
        public float ScaleFactor
        {
            get { return scaleFactor; }
            set
            {
                // Equal values return early, so the ratio below is never taken for an unchanged
                // factor.
                if (scaleFactor != value)
                {
                    float prevScale = scaleFactor;
                    scaleFactor = value;
                    OnScaleFactorChanged(prevScale);
                }
            }
        }

        protected virtual void OnScaleFactorChanged(float prevScale)
        {
            // Example: 1 to 1.5 scales the font by 1.5, then 1.5 to 2 by about 1.33, giving 2
            // overall.
            Font = Font.Scaled(scaleFactor / prevScale);
            originImage = originImage ?? Image;
            if (originImage != null)
                Image = originImage.GetScaled(((SizeF)originImage.Size).Scaled(scaleFactor));
        }

        public IEnumerable<Control> GetScalableChilds()
        {
            return null;
        }
    }
}
