/*
 * Extension helpers for WinForms layout and small data tasks: centring and zooming a picture
 * inside its owner, building or refreshing ScServiceDomain rows in a flow panel, and sizing their
 * text to the parent. Preferred sizes of IAutoResizable controls are cached by width, using
 * BinarySearchIndexOf over width keys that must be in ascending order and CalcMinimumSize on a
 * miss. XML helpers turn RecipientInfo and DeliveryInfos arrays into strings and back, returning
 * null on any failure. A CRC-16 over UTF-8 text and an enum description lookup complete the set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Text;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using ClientTypes;

namespace ControlsLibrary
{
    /// <summary>
    /// Event data carrying one piece of clipboard text, fixed at construction.
    /// </summary>
    public class ClipboardEventArgs : EventArgs
    {
        public ClipboardEventArgs(string clipboardText)
        {
            ClipboardText = clipboardText;
        }

        public string ClipboardText { get; }
    }

    public static class CommonExt
    {
        /// <summary>
        /// Parse errors and type mismatches propagate from here; the public wrappers catch them and
        /// return null.
        /// </summary>
        private static T DeserializeXML<T>(string xmlText) {
            var serializer = new XmlSerializer(typeof(T));
            using (var reader = new StringReader(xmlText))
                return (T)serializer.Deserialize(reader);
        }
        private static string SerializeXML<T>(T source) {
            var serializer = new XmlSerializer(typeof(T));
            using (var writer = new StringWriter()) {
                serializer.Serialize(writer, source);    
                return writer.ToString();
            }
        }
        /// <summary>
        /// Sizes the picture to its image plus its border, clamps each side to the owner's client
        /// area, switches to Zoom if either side was clamped, then centres it. Requires
        /// picture.Image to be set. Example: owner client 400x300, image 600x200, border 2: width
        /// 602 is clamped to 400 and zoomed, height is 202, Left 0, Top 49.
        /// </summary>
        public static void SetPictureToCenter(this Control owner, PictureBox picture) {
            try {
                owner.SuspendDrawing();
                bool isZoomed = false;
                // The gap between outer and client size is the border thickness; adding it lets
                // the whole image fit inside the picture's client area.
                int differenceWidth = picture.Width - picture.ClientSize.Width;
                var width = picture.Image.Width + differenceWidth;
                if (width > owner.ClientSize.Width) {
                    width = owner.ClientSize.Width;
                    isZoomed = true;
                }
                int differenceHeight = picture.Height - picture.ClientSize.Height;
                var height = picture.Image.Height + differenceHeight;
                if (height > owner.ClientSize.Height) {
                    height = owner.ClientSize.Height;
                    isZoomed = true;
                }
                if (isZoomed) {
                    picture.SizeMode = PictureBoxSizeMode.Zoom;
                } else {
                    picture.SizeMode = PictureBoxSizeMode.Normal;
                }
                picture.Width = width;
                picture.Height = height;
                picture.Left = (owner.ClientSize.Width - picture.Width) / 2;
                picture.Top = (owner.ClientSize.Height - picture.Height) / 2;
            } finally { 
                owner.ResumeDrawing(); 
            }
        }
        /// <summary>
        /// Reapplies the panel's current colours to its ScServiceDomain children; the description
        /// text takes the panel's foreground, and children of other types are left alone.
        /// </summary>
        public static void CustomDesigner(this FlowLayoutPanel flpCompanies) {
            flpCompanies.Controls.OfType<ScServiceDomain>().ToList().ForEach(p => {
                p.BackColor = flpCompanies.BackColor;
                p.ForeColor = flpCompanies.ForeColor;
                p.DescriptionColor = flpCompanies.ForeColor;
            });
        }
        /// <summary>
        /// Adds or refreshes one row per domain, matched by the name "ScServiceDomain_" plus
        /// Domain, so repeated calls reuse rows instead of duplicating them. Styling is applied
        /// only when a row is created; existing rows get only Init and new text, and rows whose
        /// domain is absent from domains stay in the panel.
        /// </summary>
        public static void UpdateUserDomains(this FlowLayoutPanel flpCompanies, string serviceId, IEnumerable<UserServiceDomain> domains, bool showLeftBorder, int leftOffset = 0, float ScaleFactor = 1f) {
            var borderColor = SettingsManager.GetProperty("Clr_DarkBorder", Color.Empty);
            var descriptionFont = SettingsManager.Font_H2Semibold.Scaled(ScaleFactor);
            var borderWidth = showLeftBorder ? 2f.Scaled(ScaleFactor) : 0f;
            // True only if the panel had no children on entry, and cleared after the first new
            // row, so only that row gets the smaller top margin.
            var isFirstItem = flpCompanies.Controls.Count == 0;
            var secondaryColor = SettingsManager.Clr_Text_Secondary;
            // With a border the top margin is 8 for the first row and 12 after it; without a
            // border it is 5 for every row.
            var padding = showLeftBorder ? new Padding(0, isFirstItem ? 8 : 12, 0, 0) : new Padding(0, 5, 0, 0);
            flpCompanies.Text = serviceId;
            foreach (var item in domains) {
                // Passing false limits the search to the panel's direct children.
                var control = flpCompanies.Controls.Find("ScServiceDomain_" + item.Domain, false).Cast<ScServiceDomain>().FirstOrDefault();
                if (control == null) {
                    control = new ScServiceDomain {
                        Name = "ScServiceDomain_" + item.Domain,
                        BackColor = flpCompanies.BackColor,
                        ForeColor = flpCompanies.ForeColor,
                        LeftOffset = leftOffset,
                        LeftBorderWidth = borderWidth,
                        LeftBorderColor = borderColor,
                        Margin = padding,
                    };
                    // Bordered rows get the scaled semibold description font; other rows use the
                    // secondary colour for main text and the panel's foreground for the
                    // description.
                    if (showLeftBorder)
                        control.DescriptionFont = descriptionFont;
                    else {
                        control.ForeColor = secondaryColor;
                        control.DescriptionColor = flpCompanies.ForeColor;
                    }
                    flpCompanies.Controls.Add(control);
                    isFirstItem = false;
                }
                control.Init(item);
                // We MUST set text after inialization, because only in that case our label
                // will take a margin from ScServiceDomain correctly
                SetControlText(control, flpCompanies.Parent, item.Description);
            }
        }
        /// <summary>
        /// Sizes the label to fit within the parent's width; height 0 in the proposed size leaves
        /// height unconstrained. When the preferred height is zero, MeasureString on the parent's
        /// Graphics is used instead. The size is rounded up, and the parent is widened to the label
        /// but never narrowed.
        /// </summary>
        public static void SetControlText(this Control label, Control parent, string text) {
            using (var g = parent.CreateGraphics()) {
                label.Text = text;
                SizeF size = label.GetPreferredSize(new Size(parent.Width, 0));
                if (size.Height == 0)
                    size = g.MeasureString(text, label.Font);
                label.Size = Size.Ceiling(size);
                if (parent.Width < label.Width) {
                    parent.Width = label.Width;
                }
            }
        }
        /// <summary>
        /// Returns the cached size for an exact width hit. On a miss it computes CalcMinimumSize
        /// and stores it unless it equals the next smaller width's entry, then drops the next
        /// larger width's entry if it equals the result, so a run of equal sizes keeps only its
        /// smallest width. Example: cache {100:A, 200:B}, width 150 yielding B stores 150:B and
        /// removes 200; yielding A stores nothing.
        /// </summary>
        internal static Size FindPreferredSize(this IAutoResizable control, Size proposedSize) {
            var widthKeys = control.PreferredSizes.Keys;
            if (widthKeys.Count > 1 && widthKeys.First() == 0) {
                // Although it is not said in official documentation,
                // all width keys with zero height are the same and do not change even 
                // if parent form is scaled up. Why?
                // Maybe because preferred size must be at least the size without client controls?
                int lastKey = widthKeys.Last();
                // If widths beyond the largest key give the same size as width 0, that size is
                // returned with no search or calculation.
                if (proposedSize.Width > lastKey && 
                        control.PreferredSizes[0] == control.PreferredSizes[lastKey])
                    return control.PreferredSizes[0];
            }
            var index = widthKeys.BinarySearchIndexOf(proposedSize.Width);
            if (index >= 0)
                return control.PreferredSizes[widthKeys[index]];
            var minimumSize = control.CalcMinimumSize(proposedSize);
            // The complement of a miss is the insertion position: the key there is the next larger
            // width (bottomIndex) and the key before it the next smaller one (topIndex);
            // int.MaxValue marks a missing neighbour.
            index = ~index;
            int topIndex = int.MaxValue;
            int bottomIndex = int.MaxValue;
            if (index < widthKeys.Count) {
                bottomIndex = widthKeys[index];
                if (index > 0)
                    topIndex = widthKeys[index - 1];
            }
            Size topValue;
            // With no smaller neighbour the computed size is always cached.
            if (control.PreferredSizes.TryGetValue(topIndex, out topValue)) {
                if (minimumSize != topValue)
                    control.PreferredSizes[proposedSize.Width] = minimumSize;
            }
            else
                control.PreferredSizes[proposedSize.Width] = minimumSize;
            Size bottomValue;
            if (control.PreferredSizes.TryGetValue(bottomIndex, out bottomValue)) {
                if (bottomValue == minimumSize && bottomIndex != topIndex)
                    control.PreferredSizes.Remove(bottomIndex);
            }
            return minimumSize;
        }
        /// <summary>
        /// Clamps the width to MaximumSize.Width only when that limit is positive, so 0 means no
        /// limit; a zero width is passed on as NaN. Example: proposed 500 with maximum 300 gives
        /// 300; with maximum 0 it stays 500.
        /// </summary>
        internal static Size CalcMinimumSize(this IAutoResizable control, Size proposedSize) {
            var proposedWidth = (float)proposedSize.Width;
            if (proposedWidth > control.MaximumSize.Width) {
                if (control.MaximumSize.Width > 0)
                    proposedWidth = control.MaximumSize.Width;
            }
            if (proposedWidth != 0)
                return control.CalcMinimumSize(proposedWidth);
            return control.CalcMinimumSize(float.NaN);
        }
        /// <summary>
        /// Returns null instead of throwing on malformed XML, so callers must check; the XML must
        /// use the array form that SerializeAccounts writes.
        /// </summary>
        public static IEnumerable<RecipientInfo> DeserializeAccounts(string xmlText) {
            try {
                return DeserializeXML<RecipientInfo[]>(xmlText);
            } catch (Exception) {
            }
            return null;
        }
        /// <summary>
        /// Returns null on any failure, including a null source, where ToArray throws.
        /// </summary>
        public static string SerializeAccounts(IEnumerable<RecipientInfo> source) {
            try {
                return SerializeXML(source.ToArray());
            } catch (Exception) {
            }
            return null;
        }
        /// <summary>
        /// Same contract as DeserializeAccounts, for the array form written by SerializeInfos.
        /// </summary>
        public static IEnumerable<DeliveryInfos> DeserializeInfos(string xmlText) {
            try {
                return DeserializeXML<DeliveryInfos[]>(xmlText);
            } catch (Exception) {
            }
            return null;
        }
        /// <summary>
        /// Returns null on any failure, including a null source.
        /// </summary>
        public static string SerializeInfos(IEnumerable<DeliveryInfos> source) {
            try {
                return SerializeXML(source.ToArray());
            } catch (Exception) {
            }
            return null;
        }
        /// <summary>
        /// MSB-first CRC-16 with polynomial 0x8005, start value 0 and no final XOR; the result lies
        /// in 0..65535, and an empty array gives 0.
        /// </summary>
        private static int CalculateCRC(byte[] data) {
            var crc = 0;
            unchecked {
                for (int i = 0; i < data.Length; ++i) {
                    // Moves the byte into the high 8 bits of the 16-bit register before its eight
                    // shift steps.
                    crc ^= (ushort)(data[i] << 8);
                    for (int j = 0; j < 8; ++j)
                        crc = ((crc & 0x8000) != 0) ? (crc << 1) ^ 0x8005 : crc << 1;
                    // Int shifts let bits pass bit 15; the mask keeps the register at 16 bits.
                    crc &= 0xffff;
                }
            }
            return crc & 0xffff;
        }
        /// <summary>
        /// Checksums the string's UTF-8 bytes.
        /// </summary>
        internal static int CalculateCRC(this string device) {
            return CalculateCRC(Encoding.UTF8.GetBytes(device));
        }
        /// <summary>
        /// Returns the member's first DescriptionAttribute text, else its name. Values with no
        /// single named member, such as combined flags or undefined numbers, find no member and
        /// fall back to ToString.
        /// </summary>
        internal static string GetDescription(this Enum enValue) {
            var info = enValue.GetType().GetMember(enValue.ToString());
            if (info != null && info.Length > 0) {
                var attributes = info[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes != null && attributes.Length > 0)
                    return ((DescriptionAttribute)attributes[0]).Description;
            }
            return enValue.ToString();
        }
        /// <summary>
        /// Binary search over a list sorted ascending by the comparer; returns a match's index or
        /// the bitwise complement of the insertion point. Example: [10,20,30] searching 25 ends
        /// with lower 2 and returns ~2, which is -3. With duplicates any matching index may be
        /// returned.
        /// </summary>
        public static int BinarySearchIndexOf<T>(this IList<T> list,
              T value, IComparer<T> comparer = null) {
            if (list == null)
                throw new ArgumentNullException("list");
            comparer = comparer ?? Comparer<T>.Default;
            var lower = 0;
            var upper = list.Count - 1;
            while (lower <= upper) {
                // Written this way so lower plus upper cannot overflow.
                var middle = lower + (upper - lower) / 2;
                var comparisonResult = comparer.Compare(value, list[middle]);
                if (comparisonResult == 0)
                    return middle;
                if (comparisonResult < 0)
                    upper = middle - 1;
                else
                    lower = middle + 1;
            }
            return ~lower;
        }
    }
}
