/*
 * Provides two helpers for header UI. The first reapplies localized resources to controls, using
 * each control's Name. The second draws a round sender icon that shows up to two initials.
 * CreateSenderIcon takes the initials from the display text and picks a fill colour from the
 * text's hash. It then picks black or white text by the colour's brightness and centres the
 * uppercased initials on a filled circle.
 */
namespace Outlook2016AddIn.Interfaces
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Text;

    using ControlsLibrary;

    using Utils;

    using SettingsManager = Utils.SettingsManager;

    /// <summary>
    /// Вспомагательный класс.
    /// </summary>
    internal static class HeaderExt
    {
        #region Constants.
        internal const int REC_RIGHT_PADDING = 10;

        internal const int REC_LEFT_PADDING = 5;

        internal const int REC_UP_PADDING = 8;

        internal const int REC_DOWN_PADDING = 8;

        internal const int REC_DIFF = 4;

        internal const int SENDER_MIN_WIDTH = 150;
        #endregion

        /// <summary>
        /// Reload controls resources.
        /// It is fast.
        /// </summary>
        internal static void ReloadControlResources(this ComponentResourceManager resources, params object[] controls)
        {
            // A null or empty argument list leaves every control unchanged.
            if (controls == null || controls.Length < 1)
            {
                return;
            }

            foreach (var control in controls)
            {
                // Each control must expose a public Name property; its value is the resource key
                // prefix that ApplyResources looks up.
                PropertyInfo name = control.GetType().GetProperty("Name");
                resources.ApplyResources(control, (string)name.GetValue(control));
            }
        }

        /// <summary>
        /// Creates circles icon by displayName with resize.
        /// </summary>
        internal static Bitmap CreateSenderIcon(Size iconSize, string displayText, float scaleFactor)
        {
            if (string.IsNullOrEmpty(displayText))
            {
                throw new ArgumentNullException(nameof(displayText), $"'{nameof(displayText)}' can not be empty");
            }

            // The fonts below use the same scaleFactor, so the circle and the text keep their
            // proportions.
            Size size = iconSize.Scaled(scaleFactor);

            var sb = new StringBuilder();
            // Splitting on period, comma or space: "Ivan Petrov" and "ivan.petrov" both give the
            // initials "IP", while "Ivan  Petrov" (two spaces) leaves an empty second part and
            // gives only "I".
            string[] sr = displayText.Split('.', ',', ' ');
            if (sr.Length > 1)
            {
                if (sr[0].Length > 0)
                {
                    sb.Append(sr[0][0]);
                }

                if (sr[1].Length > 0)
                {
                    sb.Append(sr[1][0]);
                }
            }
            else if (sr.Length > 0 && sr[0].Length > 1)
            {
                // A single word gives its first two letters, e.g. "Admin" becomes "AD" once
                // uppercased.
                sb.Append(sr[0].Substring(0, 2));
            }
            else
            {
                // Reached only for a one-character text without separators, which is used as it
                // stands.
                sb.Append(new string(displayText.Take(2).ToArray()));
            }

            // The colour is derived from the hash of the text, fully opaque, so the same name
            // gives the same colour within one process run.
            Color bgColor = Color.FromArgb(255, Color.FromArgb(displayText.GetHashCode()));
            Brush fontBrush = Brushes.White;
            Font fontH3Semibold = SettingsManager.Font_H3Semibold.Scaled(scaleFactor);

            // A channel average above 100 counts as a light background, e.g. R=G=B=120 selects
            // black, non-semibold text.
            if ((bgColor.R + bgColor.G + bgColor.B) / 3 > 100)
            {
                fontBrush = Brushes.Black;
                fontH3Semibold = SettingsManager.Font_H3.Scaled(scaleFactor);
            }

            var bitmap = new Bitmap(size.Width, size.Height);

            var solidBrush = new SolidBrush(bgColor);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // A 360-degree pie over the whole bitmap draws a filled circle, or an ellipse if
                // width and height differ.
                graphics.FillPie(solidBrush, new Rectangle(new Point(0, 0), size), 0, 360);

                string text = sb.ToString().ToUpper();
                SizeF stringMeasure = graphics.MeasureString(text, fontH3Semibold);
                SizeF offset = ((SizeF)size - stringMeasure).Scaled(0.5f);

                graphics.DrawString(text, fontH3Semibold, fontBrush, offset.ToPointF(), StringFormat.GenericDefault);
            }

            // The caller owns the returned bitmap and must dispose it.
            return bitmap;
        }
    }
}
