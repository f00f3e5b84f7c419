/*
 * Provides the shared helpers for the controls: drawing and measuring at a scale factor, rescaling
 * forms and containers, pausing window redraw, deferring UI calls, shortening text to fit,
 * building phone masks and parsing settings strings. Scaling works in two steps. Each container
 * first records the font size and bounds of its plain child controls. It then calls WinForms Scale
 * with the ratio of the new factor to the previous one and patches only the values that Scale left
 * unchanged. Children that implement IScalable are not patched; they receive the new absolute
 * factor after the container is done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ClientTypes;
using ControlsLibrary.Interfaces;
using ControlsLibrary.Utils;

namespace ControlsLibrary
{
    public static class CommonTypes
    {
        /// <summary>
        /// Win32 redraw flag message, sent with false to stop the window repainting and with true
        /// to allow it again.
        /// </summary>
        const uint WM_SETREDRAW = 0x000B;

        /// <summary>
        /// Declared with a bool wParam and a string lParam so the redraw calls can pass the flag
        /// directly and a null lParam.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        internal static extern int SendMessage(IntPtr hWnd, uint wMsg, bool wParam, string lParam);

        #region Scale

        /// <summary>
        /// The pen width and both end points are multiplied by the same factor, so the line keeps
        /// its shape at any scale.
        /// </summary>
        internal static void DrawLine(Graphics graphics, PointF start, PointF end, float width, Color color, float scale)
        {
            using (var pen = new Pen(color, Scaled(width, scale)))
                graphics.DrawLine(pen, Scaled(start, scale), Scaled(end, scale));
        }

        /// <summary>
        /// The scale argument is not applied here; the rectangle is expected to be scaled already.
        /// A resized copy of the image is drawn at the rectangle's rounded location and disposed at
        /// once, and the rectangle is returned unchanged.
        /// </summary>
        internal static RectangleF DrawImage(Graphics graphics, RectangleF scaledRect, Image origin, float scale, InterpolationMode mode = InterpolationMode.HighQualityBicubic)
        {
            using (var scaledImage = GetScaled(origin, scaledRect.Size, mode))
                graphics.DrawImage(scaledImage, Point.Round(scaledRect.Location));
            return scaledRect;
        }

        /// <summary>
        /// Returns the area inside the border. With a border of 2 at scale 1.5, each side is 3
        /// pixels, so a 100x40 rectangle becomes 94x34, offset by 3 on both axes.
        /// </summary>
        internal static Rectangle DrawBorder(Graphics graphics, Rectangle rect, Color borderColor, int borderSize, ButtonBorderStyle borderStyle, float scale)
        {
            var borderRealSize = (int)Math.Round(Scaled(borderSize, scale));
            ControlPaint.DrawBorder(graphics, rect,
                borderColor, borderRealSize, borderStyle,
                borderColor, borderRealSize, borderStyle,
                borderColor, borderRealSize, borderStyle,
                borderColor, borderRealSize, borderStyle);
            rect.Inflate(-borderRealSize, -borderRealSize);
            return rect;
        }

        /// <summary>
        /// The text wraps at the rectangle's width, and the measured height replaces the
        /// rectangle's own height. The result is rounded outward, which lets a caller stack the
        /// next element right below it.
        /// </summary>
        internal static Rectangle DrawText(Graphics g, string text, Font font, Brush brush, RectangleF rect, float scale)
        {
            var measuredText = GetMeasure(g, text, font, scale, rect.Width);
            var measuredRect = new RectangleF(rect.Location, measuredText);
            var fontSize = Scaled(font.Size, scale);
            using (var scaledFont = new Font(font.FontFamily, fontSize, font.Style, font.Unit))
                g.DrawString(text, scaledFont, brush, measuredRect);

            return Rectangle.Ceiling(measuredRect);
        }

        /// <summary>
        /// A fresh 1x1 size on each read, meaning no scaling.
        /// </summary>
        public static SizeF OriginalScaleFactor { get { return new SizeF(1, 1); } }

        /// <summary>
        /// A positive width makes the measure wrap at that width, floored to whole units; zero or
        /// less measures the text as one unwrapped line. The scaled font is disposed after
        /// measuring.
        /// </summary>
        internal static SizeF GetMeasure(Graphics g, string text, Font font, float scale, float width = 0)
        {
            var fontSize = Scaled(font.Size, scale);
            using (var scaledFont = new Font(font.FontFamily, fontSize, font.Style, font.Unit))
                return width > 0
                    ? g.MeasureString(text, scaledFont, (int)Math.Floor(width))
                    : g.MeasureString(text, scaledFont);
        }

        /// <summary>
        /// Averages the X and Y values of one point.
        /// </summary>
        public static float Middle(this PointF original)
        {
            return (original.X + original.Y) / 2;
        }

        public static float Scaled(this float original, float scale)
        {
            return original*scale;
        }

        public static float Unscaled(float scaled, float scale)
        {
            return scaled/scale;
        }

        /// <summary>
        /// Rounds up, so 10 at scale 1.25 (12.5) gives 13.
        /// </summary>
        public static int CeilingScaled(float original, float scale)
        {
            return (int)Math.Ceiling(Scaled(original, scale));
        }

        public static SizeF Scaled(this SizeF size, float scale)
        {
            return new SizeF(Scaled(size.Width, scale), Scaled(size.Height, scale));
        }

        public static SizeF Unscaled(this SizeF size, float scale)
        {
            return new SizeF(Unscaled(size.Width, scale), Unscaled(size.Height, scale));
        }

        /// <summary>
        /// Goes through SizeF and then ToSize, which truncates. A 15x15 size at scale 1.5 (22.5)
        /// gives 22x22.
        /// </summary>
        public static Size Scaled(this Size size, float scale)
        {
            return Scaled((SizeF)size, scale).ToSize();
        }

        /// <summary>
        /// The caller owns and must dispose the returned bitmap. If the size rounds to the image's
        /// current size, a plain copy is returned without resampling. Otherwise the image is
        /// redrawn into a new bitmap of the rounded size with the given interpolation.
        /// </summary>
        public static Bitmap GetScaled(this Image origImage, SizeF size, InterpolationMode mode = InterpolationMode.Bicubic)
        {
            Bitmap scaledImage = null;
            var roundedSize = Size.Round(size);
            if (origImage.Size == roundedSize)
            {
                scaledImage = new Bitmap(origImage);
                return scaledImage;
            }

            scaledImage = new Bitmap(roundedSize.Width, roundedSize.Height);
            using (var scaledGraph = Graphics.FromImage(scaledImage))
            {
                scaledGraph.InterpolationMode = mode;
                scaledGraph.DrawImage(origImage, 0, 0, roundedSize.Width, roundedSize.Height);
            }

            return scaledImage;
        }

        internal static PointF Scaled(this PointF point, float scale)
        {
            return new PointF(point.X*scale, point.Y*scale);
        }

        /// <summary>
        /// Shrinks by the scaled padding without rounding, so fractional edges are kept. Padding 4
        /// on each side at scale 1.5 moves the location by 6,6 and takes 12 from the width and the
        /// height.
        /// </summary>
        internal static RectangleF DeflateScaled(RectangleF rect, Padding padding, float scale)
        {
            var leftTop = padding.ScaledLeftTop(scale);
            var rightBottom = padding.ScaledRightBottom(scale);
            return new RectangleF(rect.Location + leftTop, rect.Size - leftTop - rightBottom);
        }

        /// <summary>
        /// Each side is rounded up separately, so a padding of 3 at scale 1.5 (4.5) becomes 5.
        /// </summary>
        internal static Padding Scaled(this Padding padding, float scale)
        {
            var left = CeilingScaled(padding.Left, scale);
            var top = CeilingScaled(padding.Top, scale);
            var right = CeilingScaled(padding.Right, scale);
            var bottom = CeilingScaled(padding.Bottom, scale);
            return new Padding(left, top, right, bottom);
        }

        internal static SizeF ScaledLeftTop(this Padding padding, float scale)
        {
            return new SizeF(padding.Left*scale, padding.Top*scale);
        }

        internal static SizeF ScaledRightBottom(this Padding padding, float scale)
        {
            return new SizeF(padding.Right*scale, padding.Bottom*scale);
        }

        /// <summary>
        /// Both font converters return a new Font that the caller must dispose; the source font is
        /// not changed.
        /// </summary>
        public static Font Unscaled(this Font scaledFont, float scale)
        {
            var orSize = Unscaled(scaledFont.Size, scale);
            return new Font(scaledFont.FontFamily, orSize, scaledFont.Style, scaledFont.Unit);
        }

        public static Font Scaled(this Font baseFont, float scale)
        {
            var sfSize = Scaled(baseFont.Size, scale);
            return new Font(baseFont.FontFamily, sfSize, baseFont.Style, baseFont.Unit);
        }

        /// <summary>
        /// A value is changed only while it still equals the recorded original. Anything that
        /// control.Scale or anchoring has already moved is left as it is, which keeps it from being
        /// scaled twice. A location of Point.Empty is never moved, because zero scales to zero.
        /// Auto-sized controls keep their size, and only fonts still at the recorded size are
        /// replaced. The trace uses the control's own logger, or else its parent's.
        /// </summary>
        public static void SetScaled(Control control, float originFont, Rectangle originBounds, float scale)
        {
            if (control.Location != Point.Empty && control.Location == originBounds.Location)
                control.Location = Point.Round(((PointF)originBounds.Location).Scaled(scale));
            if (!control.AutoSize && control.Size == originBounds.Size)
                control.Size = Size.Round(originBounds.Size.Scaled(scale));
            if (control.Font != null && control.Font.Size == originFont)
                control.Font = Scaled(control.Font, scale);

            var logger = (control as ILoggable)?.Logger;
            if (logger == null && control.Parent != null)
                logger = (control.Parent as ILoggable)?.Logger;
            logger?.Trace($"ScaleControl('{control.Name}'{originBounds}, fontSize:{originFont}) => scale:{scale:#0.0} => Scaled({control.Bounds}, '{control.Font.AsString()}')");
        }

        /// <summary>
        /// Takes the ratio between the two factors. Going from 1.5 to 2.0 scales by 1.333. Equal
        /// factors return early.
        /// </summary>
        public static void SetScaled(ContainerControl control, float newScale, float prevScale)
        {
            if (newScale == prevScale)
                return;
            var scale = newScale/prevScale;

            // Plain controls are keyed in a dictionary so a control reached from several sources
            // is recorded only once. IScalable ones are collected for the final step.
            var scalables = new List<IScalable>();
            var originChilds = new Dictionary<Control, Tuple<float, Rectangle>>();

            var scalableControl = control as IScalable;
            // The control's own list of scalable children, when it offers one, is the first of
            // three sources.
            var childControls = scalableControl?.GetScalableChilds()?.ToList();

            childControls?.ForEach(child =>
            {
                var scalable = child as IScalable;
                if (scalable != null)
                    scalables.Add(scalable);
                else
                {
                    if (!originChilds.ContainsKey(child))
                        originChilds.Add(child, Tuple.Create(child.Font.Size, child.Bounds));
                }
            });

            // The second source is the designer container's components; non-control components are
            // ignored unless they are IScalable.
            control.Container?.Components?.OfType<IComponent>().ToList().ForEach(c =>
            {
                var cc = c as Control;
                var sc = c as IScalable;
                if (sc != null)
                    scalables.Add(sc);
                else
                {
                    if (cc != null && !originChilds.ContainsKey(cc))
                        originChilds.Add(cc, Tuple.Create(cc.Font.Size, cc.Bounds));
                }
            });

            control.Controls.OfType<Control>().ToList().ForEach(child =>
            {
                var scalable = child as IScalable;
                if (scalable != null)
                    scalables.Add(scalable);
                else
                {
                    if (!originChilds.ContainsKey(child))
                        originChilds.Add(child, Tuple.Create(child.Font.Size, child.Bounds));
                }
            });

            // The originals must be captured before Scale runs, because Scale changes them and the
            // later comparisons rely on the old values.
            var originBounds = control.Bounds;
            var originFont = control.Font.Size;
            control.Scale(new SizeF(scale, scale));
            SetScaled(control, originFont, originBounds, scale);

            originChilds.ToList().ForEach(fs =>
            {
                SetScaled(fs.Key, fs.Value.Item1, fs.Value.Item2, scale);
            });

            // Scalables get the absolute new factor, not the ratio. They are assumed to rescale
            // themselves from it.
            scalables.ForEach(s =>
            {
                s.ScaleFactor = newScale;
            });
        }

        /// <summary>
        /// AutoScaleMode is switched off before the equality check, so even a call with equal
        /// factors stops automatic scaling. Otherwise WinForms could rescale the form again on top
        /// of this.
        /// </summary>
        public static void SetScaled(this Form form, float newScale, float prevScale)
        {
            if (form == null)
                throw new ArgumentNullException();
            form.AutoScaleMode = AutoScaleMode.None;
            if (newScale == prevScale)
                return;
            var scale = newScale/prevScale;

            var scalables = new List<IScalable>();
            var originChilds = new Dictionary<Control, Tuple<float, Rectangle>>();

            form.Container?.Components?.OfType<IComponent>().ToList().ForEach(c =>
            {
                var cc = c as Control;
                if (cc != null)
                    originChilds.Add(cc, Tuple.Create(cc.Font.Size, cc.Bounds));
                var sc = c as IScalable;
                if (sc != null)
                    scalables.Add(sc);
            });

            form.Controls.OfType<Control>().ToList().ForEach(child =>
            {
                originChilds.Add(child, Tuple.Create(child.Font.Size, child.Bounds));
                var scalable = child as IScalable;
                if (scalable != null)
                    scalables.Add(scalable);
            });

            // The form's origin is recorded as Point.Empty. That makes the location test in the
            // per-control overload fail, so the form is never moved, only resized.
            var originBounds = new Rectangle(Point.Empty, form.Size);
            var originFont = form.Font.Size;
            form.Scale(new SizeF(scale, scale));
            SetScaled(form, originFont, originBounds, scale);

            originChilds.ToList().ForEach(fs =>
            {
                SetScaled(fs.Key, fs.Value.Item1, fs.Value.Item2, scale);
            });

            scalables.ForEach(s =>
            {
                s.ScaleFactor = newScale;
            });
        }

        static string AsString(this Font font)
        {
            return $"{font.FontFamily.Name}, {font.Size}, {font.Unit}";
        }
        #endregion

        #region Controls

        /// <summary>
        /// A hidden control is not suspended by the Control overload, but the Control overload of
        /// ResumeDrawing still re-enables it. Pairing the two calls is therefore harmless.
        /// </summary>
        public static void SuspendDrawing(this IWin32Window target)
        {
            SendMessage(target.Handle, WM_SETREDRAW, false, null);
        }

        public static void SuspendDrawing(this Control target)
        {
            if (target.Visible)
            {
                ((IWin32Window)target).SuspendDrawing();
            }
        }

        public static void ResumeDrawing(this IWin32Window target)
        {
            SendMessage(target.Handle, WM_SETREDRAW, true, null);
        }

        /// <summary>
        /// After redraw is re-enabled, the control and all its children are invalidated, and Update
        /// paints them at once. This stops stale content left over from the suspended period.
        /// Exceptions are swallowed, so a control torn down mid-call does not break the caller.
        /// </summary>
        public static void ResumeDrawing(this Control target)
        {
            if (target.IsDisposed)
                return;
            try
            {
                ((IWin32Window)target).ResumeDrawing();
                target.Invalidate(true);
                target.Update();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks up Parent links to the topmost control, usually the form; a control without a
        /// parent returns itself.
        /// </summary>
        public static Control FindRootOwner(this Control target)
        {
            Control rootOwner = target;
            while (rootOwner.Parent != null)
                rootOwner = rootOwner.Parent;
            return rootOwner;
        }

        /// <summary>
        /// The finally block restores drawing and the previous cursor even when the action throws.
        /// Without it the whole window could stay frozen.
        /// </summary>
        public static void RunRootSuspendedWithWaitCursor(this Control target, Action action)
        {
            Control rootOwner = target.FindRootOwner();
            var prevCursor = rootOwner.Cursor;

            try
            {
                rootOwner.Cursor = Cursors.WaitCursor;
                rootOwner.SuspendDrawing();
                action();
            }
            finally
            {
                rootOwner.ResumeDrawing();
                rootOwner.Cursor = prevCursor;
            }
        }

        /// <summary>
        /// Tries to focus at once. If the control is already focused or cannot take focus yet, one
        /// more attempt is scheduled after the interval, in milliseconds.
        /// </summary>
        public static void SetFocusDeferred(this Control control, int interval)
        {
            Func<bool> trySetFocus = () =>
            {
                if (!control.Focused && control.CanFocus)
                {
                    control.Focus();
                    return true;
                }
                return false;
            };
            if (!trySetFocus())
                control.DeferredInvoke(() => { trySetFocus(); }, interval);
        }

        public static bool DeferredInvoke(this Control control, Action action, int interval = 200)
        {
            return control.DeferredInvoke(null, action, interval);
        }

        /// <summary>
        /// Called from a worker thread, it re-enters itself on the UI thread through a blocking
        /// Invoke and returns false, since the inner result is not passed back. On the UI thread it
        /// returns whatever DeferredInvoker.Start reports. A disposed control gets false and
        /// nothing is scheduled.
        /// </summary>
        public static bool DeferredInvoke(this Control control, IContainer components, Action action, int interval = 200)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            if (control.IsDisposed)
                return false;
            if (control.InvokeRequired)
            {
                control.Invoke(new MethodInvoker(() => { control.DeferredInvoke(action, interval); }));
                return false;
            }
            else
                return DeferredInvoker.Start(components, control, action, interval);
        }

        /// <summary>
        /// Cancellation is looked up by the control's window handle.
        /// </summary>
        public static bool CancelDeferredInvoke(this Control control, IContainer components)
        {
            return DeferredInvoker.Cancel(control.Handle);
        }

        /// <summary>
        /// Depth-first: grandchildren are disposed before their parent. The list is copied first
        /// because disposing a child removes it from the Controls collection being iterated. The
        /// control itself is not disposed.
        /// </summary>
        public static void DisposeAllControls(this Control control)
        {
            foreach (var childControl in control.Controls.Cast<Control>().ToList())
            {
                childControl.DisposeAllControls();
                var disposable = childControl as IDisposable;
                if (disposable == null)
                    continue;
                try
                {
                    disposable.Dispose();
                }
                catch (InvalidOperationException) { }
            }
        }

        /// <summary>
        /// Reads from the DataSource when it is a list, and otherwise from Items. An index out of
        /// range gives null. With a DisplayMember set, that property is read by reflection from the
        /// item; otherwise the item's ToString is used.
        /// </summary>
        public static string GetDisplayValue(this ComboBox comboBox, int index)
        {
            string result = null;
            var items = (comboBox.DataSource as System.Collections.IList) ?? comboBox.Items;
            if (items == null || index < 0 || index >= items.Count)
                return null;
            var item = items[index];
            if (!string.IsNullOrEmpty(comboBox.DisplayMember))
                result = item.GetType().GetProperty(comboBox.DisplayMember).GetValue(item)?.ToString();
            else
                result = item?.ToString();
            return result;
        }

        /// <summary>
        /// Trims the text to fit the rectangle's width, adding an ellipsis. A first guess comes
        /// from the average character width: 20 characters measuring 200 in a width of 100 give 10
        /// characters. The guess is then shortened one character at a time until it fits, or
        /// lengthened until it no longer fits, in which case the last shorter candidate is kept.
        /// Text that already fits is returned unchanged.
        /// </summary>
        public static string DefinePreferredText(this Graphics graphics, Font font, string sourceText, Rectangle destRect)
        {
            string result = sourceText;
            var strSize = graphics.MeasureString(result, font);
            if (strSize.Width > destRect.Width)
            {
                int virtSize = (int)(destRect.Width / (strSize.Width / result.Length));
                result = sourceText.Substring(0, virtSize) + "...";

                strSize = graphics.MeasureString(result, font);
                if (strSize.Width > destRect.Width)
                {
                    while (strSize.Width > destRect.Width && virtSize > 0)
                    {
                        virtSize--;
                        result = sourceText.Substring(0, virtSize) + "...";
                        strSize = graphics.MeasureString(result, font);
                    }
                }
                else
                {
                    string prevResult = result;
                    while (strSize.Width < destRect.Width)
                    {
                        virtSize++;
                        prevResult = result;
                        result = sourceText.Substring(0, virtSize) + "...";
                        strSize = graphics.MeasureString(result, font);
                    }
                    result = prevResult;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// The phone code and a zero-filled tail together make 12 characters, and a leading plus is
        /// added when missing. Each '0' or '9' in the code is escaped with a backslash, since those
        /// are digit placeholders in masked-text syntax. "+49" becomes "+4\9 000000000"; "7"
        /// becomes "+7 00000000000".
        /// </summary>
        internal static string BuildDefaultPhoneMask(string phoneCode)
        {
            var numberLength = 12 - phoneCode.Length;
            var format = string.Format("{{0}} {{1,{0}:D{1}}}", numberLength, numberLength);
            if (!phoneCode.StartsWith("+"))
                format = "+" + format;
            string phoneNumber = String.Empty;
            foreach (var ch in phoneCode)
            {
                if (ch == '0' || ch == '9')
                    phoneNumber = phoneNumber + '\\';
                phoneNumber = phoneNumber + ch;
            }
            return string.Format(format, phoneNumber, 0);
        }

        /// <summary>
        /// Returns null for a null or empty name instead of the invariant culture.
        /// </summary>
        public static CultureInfo ParseCulture(string cultureName)
        {
            return !string.IsNullOrEmpty(cultureName) ? CultureInfo.GetCultureInfo(cultureName) : null;
        }

        /// <summary>
        /// A null input is converted as an empty string, and any result that is not a Color gives
        /// Color.Empty.
        /// </summary>
        public static Color ParseColor(string src)
        {
            return (new ColorConverter().ConvertFromInvariantString(src ?? String.Empty) as Color?) ?? Color.Empty;
        }

        public static Font ParseFont(string src)
        {
            return new FontConverter().ConvertFromInvariantString(src) as Font;
        }

        /// <summary>
        /// PaddingConverter splits on the current culture's list separator. A comma-written value
        /// like "1,2,3,4" therefore becomes "1;2;3;4" under a culture that uses semicolons.
        /// </summary>
        internal static Padding ParsePadding(this string src)
        {
            return (Padding)new PaddingConverter().ConvertFromString(ConvertListSeparatorToCurrentCulture(src));
        }

        static string ConvertListSeparatorToCurrentCulture(string src)
        {
            string sep = Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
            return sep != "," ? src.Replace(",", sep) : src;
        }
    }

    /// <summary>
    /// A country's phone entry: dialing code, display name, flag id and the mask used for input.
    /// </summary>
    public class CountryPhoneCode:ICountryPhoneCode
    {
        public string CountryCode { get; set; }
        public string PhoneCode { get; set; }
        public string Country { get; set; }
        public string FlagId { get; set; }
        public string PhoneMask { get; set; }

        /// <summary>
        /// Merges localized entries into the default list, matching on CountryCode. Only non-empty
        /// localized fields overwrite the matching default entry in place. Unmatched localized
        /// entries are appended as the same instances. defCol is changed and locCol is not.
        /// </summary>
        public static void MoveFunction(List<CountryPhoneCode> defCol, List<CountryPhoneCode> locCol)
        {
            foreach (var lc in locCol)
            {
                var dc = defCol.FirstOrDefault(d => d.CountryCode == lc.CountryCode);
                if (dc != null)
                {
                    if (!String.IsNullOrEmpty(lc.Country))
                        dc.Country = lc.Country;
                    if (!String.IsNullOrEmpty(lc.FlagId))
                        dc.FlagId = lc.FlagId;
                    if (!String.IsNullOrEmpty(lc.PhoneCode))
                        dc.PhoneCode = lc.PhoneCode;
                    if (!String.IsNullOrEmpty(lc.PhoneMask))
                        dc.PhoneMask = lc.PhoneMask;
                }
                else
                {
                    defCol.Add(lc);
                }
            }
        }
    }
}
