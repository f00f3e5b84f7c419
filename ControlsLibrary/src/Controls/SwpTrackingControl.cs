/*
 * Shows one box per recipient address with the tracking state of a sent email and its attachments.
 * A collapsed box has a status icon, a date and seen icons; an expanded one lists each resource
 * and, optionally, a timeline of delivery events. Recipient and delivery lists come in through
 * public members and are merged into ReceiverBox objects keyed by address. Most data changes go
 * through UpdateSource, which marks the receivers dirty, restacks the boxes with fresh heights,
 * recomputes ContentSize and repaints. Layout is kept in unscaled units and multiplied by
 * ScaleFactor only when drawing, hit testing or reporting ContentSize. With CreateChildHandles
 * set, text and icons become child Label and PictureBox controls placed during paint instead of
 * being drawn on the surface.
 */
using ControlsLibrary.ControlBoxes;
using ControlsLibrary.Scalables;
using ClientTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using ResourceStatusEnum = ControlsLibrary.ControlBoxes.ResourceStatusEnum;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Boxes are stacked vertically, one per address, and painted in the order ReceiverBoxes yields
    /// them.
    /// </summary>
    public class SwpTrackingControl : ScScalableUserControl
    {
        #region Private constants
        /// <summary>
        /// These strings serve twice: they are parsed into the field defaults below, and they feed
        /// the DefaultValue attributes on the matching properties. Changing one keeps the designer
        /// default and the runtime default in step.
        /// </summary>
        private const string DEFVAL_RECEIVER_PADDING = "5, 4, 8, 4";
        private const string DEFVAL_RECEIVER_MARGING = "2, 8, 2, 8";
        private const string DEFVAL_TITLE_FONT = "Segoe UI, 14px, style=Bold";
        private const string DEFVAL_SUBTITLE_FONT = "Segoe UI, 12px, style=Bold";
        /// <summary>
        /// All sizes here are in unscaled layout units. Drawing and hit testing multiply them by
        /// ScaleFactor through the ScaledF helpers, so an IMAGE_SIZE of 24 covers 36 pixels at a
        /// factor of 1.5.
        /// </summary>
        private const int FRAME_WIDTH = 1;
        private const int SIDE_WIDTH = 2;
        private const int ITEM_SPACING = 6;
        private const int ICON_OVERLAY = 3;
        private const int SEEN_SPACING = 4;
        private const int ARROW_SIZE = 16;
        private const int IMAGE_SIZE = 24;
        private const int ICON_SIZE = 16;
        /// <summary>
        /// The negative height pulls each following text line up by 3 units. It is added, not
        /// subtracted, in both CalcBoxHeight and the draw methods, so the two stay in agreement.
        /// </summary>
        private static readonly SizeF addressOffset = new SizeF(1, -3);
        private static readonly SizeF statusOffset = new SizeF(4, 1);
        private static readonly Color frameColor = CommonTypes.ParseColor("#FFD2D2D2");
        private static readonly Color sideColor = CommonTypes.ParseColor("#FF999999");
        /// <summary>
        /// Keyed by whether ScaleFactor is exactly 1.0 and by an icon name. At 1.0 the 1x bitmaps
        /// are used; at any other factor the other set is used, and DrawIcon then resizes it to the
        /// scaled rectangle. A name missing from this table throws KeyNotFoundException at lookup,
        /// because callers index the table directly.
        /// </summary>
        private static readonly Dictionary<Tuple<bool, string>, Image> icons = new Dictionary<Tuple<bool, string>, Image> {
            { Tuple.Create(true, "angle_up"), Properties.Resources._1x_angle_up },
            { Tuple.Create(true, "angle_down"), Properties.Resources._1x_angle_down },
            { Tuple.Create(true, "arrow_up"), Properties.Resources._1x_arrow_up },
            { Tuple.Create(true, "arrow_down"), Properties.Resources._1x_arrow_down },
            { Tuple.Create(true, "status_delivered"), Properties.Resources._1x_status_delivered },
            { Tuple.Create(true, "status_denied"), Properties.Resources._1x_status_denied },
            { Tuple.Create(true, "status_seen"), Properties.Resources._1x_status_seen },
            { Tuple.Create(true, "status_sent"), Properties.Resources._1x_status_sent },
            { Tuple.Create(true, "seen_by_pc"), Properties.Resources._1x_seen_by_pc },
            { Tuple.Create(true, "seen_by_phone"), Properties.Resources._1x_seen_by_phone },
            { Tuple.Create(true, "screenshot"), Properties.Resources._1x_seen_screenshot },
            { Tuple.Create(true, "screenshot_blocked"), Properties.Resources._1x_seen_screenshot_blocked },

            { Tuple.Create(false, "angle_up"), Properties.Resources.angle_up },
            { Tuple.Create(false, "angle_down"), Properties.Resources.angle_down },
            { Tuple.Create(false, "arrow_up"), Properties.Resources.arrow_up },
            { Tuple.Create(false, "arrow_down"), Properties.Resources.arrow_down },
            { Tuple.Create(false, "status_delivered"), Properties.Resources.status_delivered },
            { Tuple.Create(false, "status_denied"), Properties.Resources.status_denied },
            { Tuple.Create(false, "status_seen"), Properties.Resources.status_seen },
            { Tuple.Create(false, "status_sent"), Properties.Resources.status_sent },
            { Tuple.Create(false, "seen_by_pc"), Properties.Resources.seen_by_pc },
            { Tuple.Create(false, "seen_by_phone"), Properties.Resources.seen_by_phone },
            { Tuple.Create(false, "screenshot"), Properties.Resources.seen_screenshot },
            { Tuple.Create(false, "screenshot_blocked"), Properties.Resources.seen_screenshot_blocked }
        };
        #endregion
        #region Private fields
        /// <summary>
        /// Per-instance copies of the parsed defaults. The property setters replace them and mark
        /// the child controls dirty so that the next paint re-lays out the text.
        /// </summary>
        private Font titleFont = CommonTypes.ParseFont(DEFVAL_TITLE_FONT);
        private Font subtitleFont = CommonTypes.ParseFont(DEFVAL_SUBTITLE_FONT);
        private Padding receiverPadding = CommonTypes.ParsePadding(DEFVAL_RECEIVER_PADDING);
        private Padding receiverMarging = CommonTypes.ParsePadding(DEFVAL_RECEIVER_MARGING);
        /// <summary>
        /// Static, so the Index values given to resources and timeline entries keep rising across
        /// every instance of this control and across every rebuild of the boxes.
        /// </summary>
        private static long resourceCounter = 0;
        private static long timelineCounter = 0;
        /// <summary>
        /// While set, AddRecipients, AddDeliveries and CollapseAll store their data but skip
        /// UpdateSource. ResumeUpdates clears the flag and runs one refresh.
        /// </summary>
        private bool isUpdateSuspended = false;
        /// <summary>
        /// Selects the rendering mode. When false, text and icons are painted directly. When true,
        /// they are placed as named child controls that DrawText and DrawIcon create on first use
        /// and reposition while controlsIsDirty is set.
        /// </summary>
        private bool createChildHandles = false;
        private bool showDesignLines = false;
        private bool showTimeline = false;
        private List<DeliveryInfos> deliveryInfos = null;
        private List<RecipientInfo> recipientInfos = null;
        /// <summary>
        /// Set by DirtyControls and cleared at the end of OnPaint. Child controls are hidden and
        /// repositioned only during a paint that sees this flag, which keeps clean repaints from
        /// moving them again.
        /// </summary>
        private bool controlsIsDirty = false;
        /// <summary>
        /// Forces the next read of ReceiverBoxes to rebuild the boxes from recipientInfos and
        /// deliveryInfos.
        /// </summary>
        private bool receiversIsDirty = false;
        private IEnumerable<ReceiverBox> receiverBoxes = null;
        private ThemeEnum theme = ThemeEnum.Light;
        /// <summary>
        /// Captured in ScaleControl when the original scale factor is applied. GetUnscaledFont uses
        /// it to undo later font scaling.
        /// </summary>
        private Font origFont;
        private Rectangle origBounds;
        /// <summary>
        /// Set by OnMouseMove when it switches to the hand cursor. OnMouseClick ignores clicks
        /// unless this flag is set.
        /// </summary>
        private bool isHandCursor;
        private IContainer components = null;
        #endregion
        #region Private properties
        /// <summary>
        /// Rebuilds lazily. Any read after receiversIsDirty has been set runs UpdateReceiverBoxes
        /// first. That includes the reads inside layout, painting and mouse handling, so every
        /// caller sees merged data.
        /// </summary>
        private IEnumerable<ReceiverBox> ReceiverBoxes
        {
            get
            {
                if (receiverBoxes == null || receiversIsDirty)
                {
                    UpdateReceiverBoxes();
                }
                return receiverBoxes;
            }
        }
        #endregion
        #region Public events
        /// <summary>
        /// Raised by RecalcContentSize only when the scaled content size actually differs from the
        /// previous value.
        /// </summary>
        public event EventHandler ContentSizeChanged;
        #endregion
        #region Public properties
        /// <summary>
        /// Assigning replaces the whole recipient list with a copy and refreshes at once, even
        /// while updates are suspended. AddRecipients appends instead.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<RecipientInfo> RecipientInfos
        {
            get { return recipientInfos; }
            set
            {
                recipientInfos = value == null ? null : new List<RecipientInfo>(value);
                UpdateSource(true);
            }
        }

        /// <summary>
        /// The setter does not replace anything. It merges through AddDeliveries, so assigning null
        /// keeps the current deliveries, and a second assignment adds to the first.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<DeliveryInfos> DeliveryInfos
        {
            get { return deliveryInfos; }
            set
            {
                AddDeliveries(value);
            }
        }

        /// <summary>
        /// Turning the timeline off removes its child controls and Load More buttons, then restacks
        /// the boxes with fresh heights without rebuilding them. Turning it on goes through
        /// UpdateSource, because heights must grow to make room for the timeline header and
        /// entries.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowTimeline
        {
            get { return showTimeline; }
            set
            {
                if (showTimeline != value)
                {
                    showTimeline = value;
                    if (!showTimeline)
                    {
                        foreach (var box in ReceiverBoxes)
                        {
                            if (CreateChildHandles)
                            {
                                TryRemoveControl(box.GetTimelineKey(false));
                                TryRemoveControl(((string)box.Address).GetTimelineLabel());
                                if (box.IsTimelineExpanded)
                                {
                                    box.TimelineInfos.ForEach(info =>
                                    {
                                        TryRemoveControl(info.GetStatusKey());
                                        TryRemoveControl(info.GetStatusValue());
                                        TryRemoveControl(info.GetNameLabel());
                                        TryRemoveControl(info.GetDateValue());

                                        TryRemoveControl(info.GetLocationLabel());
                                        TryRemoveControl(info.GetDeviceLabel());
                                    });
                                }
                            }

                            // The Load More button is a real child control in both rendering
                            // modes, so it is removed whether or not CreateChildHandles is set.
                            var name = ((string)box.Address).GetLoadMoreBtn();
                            RemoveMoreTimelineButton(name);
                        }
                        RecalcBoxPositions(true);
                        RecalcContentSize();
                    }
                    else
                    {
                        UpdateSource(true);
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Switching on refreshes without recomputing heights, and the child controls appear on the
        /// next paint. Switching off discards every child control at once.
        /// </summary>
        [DefaultValue(false)]
        public bool CreateChildHandles
        {
            get { return createChildHandles; }
            set
            {
                if (createChildHandles != value)
                {
                    createChildHandles = value;
                    if (createChildHandles)
                    {
                        UpdateSource(false);
                    }
                    else
                    {
                        ClearControls();
                    }
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Besides the rulers, design lines make DrawText and DrawIcon outline their target and
        /// fitted rectangles.
        /// </summary>
        [DefaultValue(false)]
        public bool ShowDesignLines
        {
            get { return showDesignLines; }
            set
            {
                if (showDesignLines != value)
                {
                    showDesignLines = value;
                    DirtyControls();
                }
            }
        }

        /// <summary>
        /// Restacks the boxes with the new margins but keeps their current heights.
        /// </summary>
        [DefaultValue(typeof(Padding), DEFVAL_RECEIVER_MARGING)]
        public Padding ReceiverMarging
        {
            get { return receiverMarging; }
            set
            {
                receiverMarging = value;
                RecalcBoxPositions();
                DirtyControls();
            }
        }

        /// <summary>
        /// Padding feeds every height computation, so the boxes are restacked with heights
        /// recalculated, unlike the margin setter.
        /// </summary>
        [DefaultValue(typeof(Padding), DEFVAL_RECEIVER_PADDING)]
        public Padding ReceiverPadding
        {
            get { return receiverPadding; }
            set
            {
                if (receiverPadding != value)
                {
                    receiverPadding = value;
                    RecalcBoxPositions(true);
                    DirtyControls();
                }
            }
        }

        /// <summary>
        /// Only marks the children dirty. Box heights measured with the old font stay as they are
        /// until something else recomputes them.
        /// </summary>
        [DefaultValue(typeof(Font), DEFVAL_TITLE_FONT)]
        public Font TitleFont
        {
            get { return titleFont; }
            set
            {
                titleFont = value;
                DirtyControls();
            }
        }

        [DefaultValue(typeof(Font), DEFVAL_SUBTITLE_FONT)]
        public Font SubtitleFont
        {
            get { return subtitleFont; }
            set
            {
                subtitleFont = value;
                DirtyControls();
            }
        }

        [Localizable(true)]
        public string EmailTitle { get; set; } = "Email content";
        [Localizable(true)]
        public string ScreenshotTitle { get; set; } = "Screenshot";
        [Localizable(true)]
        public string ScreenshotPreventedTitle { get; set; } = "Screenshot prevented";
        [Localizable(true)]
        public string TimelineTitle { get; set; } = "Timeline";
        [Localizable(true)]
        public string LoadMoreTitle { get; set; } = "Load More";
        /// <summary>
        /// Number of timeline entries shown before a box needs a Load More button. CalcBoxHeight
        /// and DrawTimeline both read it, so it must not change between layout and paint.
        /// </summary>
        [DefaultValue(4)]
        public int TimelinePageSize { get; set; } = 4;

        /// <summary>
        /// The scaled pixel size needed to show all boxes plus their right and bottom margins. It
        /// is set only by RecalcContentSize.
        /// </summary>
        public Size ContentSize { get; private set; }

        /// <summary>
        /// Only stores the value and repaints. Colors in OnPaint come from SettingsManager, not
        /// from this field.
        /// </summary>
        [DefaultValue(typeof(ThemeEnum), "Light")]
        public ThemeEnum Theme
        {
            get { return theme; }
            set
            {
                if (theme != value)
                {
                    theme = value;
                    Invalidate();
                }
            }
        }
        #endregion
        #region Ctor, init and static
        /// <summary>
        /// Double buffering avoids flicker, because OnPaint redraws every box in full on each
        /// paint.
        /// </summary>
        public SwpTrackingControl()
        {
            InitializeComponent();
            DoubleBuffered = true;
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Appends to the existing list, creating it on first use. No merging happens here;
        /// duplicate addresses are folded later, when the boxes are keyed by address.
        /// </summary>
        public void AddRecipients(IEnumerable<RecipientInfo> recipientList)
        {
            if (recipientInfos == null) recipientInfos = new List<RecipientInfo>();
            recipientInfos.AddRange(recipientList);
            if (!isUpdateSuspended) UpdateSource();
        }
        /// <summary>
        /// Merges deliveries by Link. A new link is appended, and so is one whose existing entry is
        /// empty. An existing non-empty entry must match in Name and Type, or ArgumentException is
        /// thrown; otherwise the new infos are folded into it with AddInfos.
        /// </summary>
        public void AddDeliveries(IEnumerable<DeliveryInfos> deliveryList)
        {
            if (deliveryInfos == null) deliveryInfos = new List<DeliveryInfos>();
            if (deliveryList != null && deliveryList.Any())
            {
                foreach (var newdel in deliveryList)
                {
                    // A throw part way through the loop leaves the deliveries already merged in
                    // place, and UpdateSource is not reached.
                    var del = deliveryInfos.FirstOrDefault(d => d.Link == newdel.Link);
                    if (del == null || del.IsEmpty)
                    {
                        deliveryInfos.Add(newdel);
                    }
                    else
                    {
                        if (del.Name != newdel.Name)
                            throw new ArgumentException();
                        if (del.Type != newdel.Type)
                            throw new ArgumentException();

                        del.AddInfos(newdel.Infos);
                    }
                }
            }
            if (!isUpdateSuspended) UpdateSource();
        }
        /// <summary>
        /// Saves the caller's suspend state and restores it afterwards, so a CollapseAll inside a
        /// SuspendUpdates block does not resume updates by accident.
        /// </summary>
        public void CollapseAll()
        {
            bool collapse = isUpdateSuspended;
            isUpdateSuspended = true;
            foreach (var box in ReceiverBoxes)
            {
                box.IsExpanded = false;
                box.IsTimelineExpanded = false;
            }
            isUpdateSuspended = collapse;
            if (!isUpdateSuspended) UpdateSource();
        }
        /// <summary>
        /// Drops the Load More buttons while the old boxes can still supply their names, because
        /// setting receiverBoxes to null loses them. UpdateSource then runs even when updates are
        /// suspended, which leaves an empty control with ContentSize equal to the bare margins.
        /// </summary>
        public void Clear()
        {
            recipientInfos = null;
            deliveryInfos = null;
            if (receiverBoxes != null)
            {
                foreach (var box in receiverBoxes)
                {
                    RemoveMoreTimelineButton(((string)box.Address).GetLoadMoreBtn());
                }
            }
            receiverBoxes = null;
            if (CreateChildHandles)
            {
                ClearControls();
            }
            UpdateSource();
        }
        /// <summary>
        /// Returns true only when this call did the suspending. A nested caller gets false and can
        /// tell that an outer caller will resume.
        /// </summary>
        public bool SuspendUpdates()
        {
            bool change = isUpdateSuspended;
            isUpdateSuspended = true;
            return !change;
        }
        /// <summary>
        /// Refreshes only when updates were suspended, so calling it twice triggers a single
        /// refresh.
        /// </summary>
        public void ResumeUpdates()
        {
            if (isUpdateSuspended)
            {
                isUpdateSuspended = false;
                UpdateSource();
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Does not lay anything out. It only flags the child controls for repositioning and
        /// requests a paint.
        /// </summary>
        private void DirtyControls()
        {
            controlsIsDirty = true;
            Invalidate();
        }
        /// <summary>
        /// The full refresh chain. Marking receivers dirty first means that the ReceiverBoxes read
        /// inside RecalcBoxPositions rebuilds the boxes before they are placed. forceRecalcHeight
        /// is false only when switching CreateChildHandles on.
        /// </summary>
        private void UpdateSource(bool forceRecalcHeight = true)
        {
            receiversIsDirty = true;
            RecalcBoxPositions(forceRecalcHeight);
            RecalcContentSize();
            DirtyControls();
        }
        /// <summary>
        /// Stacks boxes from the top-left margin. With a top margin of 8, a vertical margin total
        /// of 16 and heights of 48 and 100, the boxes land at Y 8 and Y 72, because 8 + 48 + 16 =
        /// 72.
        /// </summary>
        private void RecalcBoxPositions(bool forceRecalcHeight = false)
        {
            var location = new Point(ReceiverMarging.Left, ReceiverMarging.Top);
            foreach (var box in ReceiverBoxes)
            {
                box.Location = location;
                if (forceRecalcHeight)
                    box.Height = CalcBoxHeight(box);
                location.Y += box.Height + ReceiverMarging.Vertical;
            }
        }
        /// <summary>
        /// Replays the vertical layout of OnPaint and DrawTimeline with measured text heights, so
        /// any change in draw spacing must be mirrored here. It also records box.TimelineTop and
        /// creates or removes the Load More button as a side effect. Example of a collapsed box:
        /// top padding 4 plus a 19-unit title gives 23; the status row adds 24 - 3 = 21, giving 44;
        /// a bottom padding of 4 returns 48.
        /// </summary>
        private int CalcBoxHeight(ReceiverBox box)
        {
            var name = ((string)box.Address).GetLoadMoreBtn();
            int addHeight = 0;
            bool hasTimelineBtn = false;

            var height = (float)ReceiverPadding.Top;
            using (var scaledFont = GetUnscaledFont())
            using (var gr = CreateGraphics())
            {
                // Falls back to the address when there is no title. The separate address line is
                // then skipped, because it would repeat the heading.
                var title = string.IsNullOrEmpty(box.Title) ? box.Address.Value : box.Title;
                if (!string.IsNullOrEmpty(title))
                {
                    addHeight = (int)Math.Ceiling(gr.MeasureString(title, TitleFont).Height);
                    height += addHeight;
                    var address = box.Address;
                    if (!string.IsNullOrEmpty((string)address) && !string.IsNullOrEmpty(box.Title))
                    {
                        var mFontHeight = (int)Math.Ceiling(gr.MeasureString((string)address, scaledFont).Height);
                        height += mFontHeight + addressOffset.Height;
                    }
                }
                // A collapsed box gets one icon row only if its status is valid. Otherwise it
                // holds just the title.
                if (!box.IsExpanded)
                {
                    if (box.Status != ResourceStatusEnum.Invalid) height += IMAGE_SIZE + addressOffset.Height;
                }
                else
                {
                    var mSubHeight = (int)Math.Ceiling(gr.MeasureString(EmailTitle, SubtitleFont).Height);
                    var mFontHeight = (int)Math.Ceiling(gr.MeasureString(EmailTitle, scaledFont).Height);
                    // Each resource adds 6 + subtitle + two text lines (each reduced by the 3-unit
                    // offset) + 6, and the trailing 6 is taken off once. With a subtitle of 16 and
                    // text of 15, each resource is 52, and two resources add 98.
                    if (box.Resources != null && box.Resources.Any())
                    {
                        float h = 6;
                        h += mSubHeight;
                        h += 2 * (addressOffset.Height + mFontHeight);
                        h += 6;
                        height += h * box.Resources.Count;
                        height -= 6;
                    }
                    // 18 units of gap precede the timeline header. TimelineTop is saved there,
                    // relative to the box top, for DrawTimeline and HitTestTimeline, and the
                    // header itself takes 21.
                    if (ShowTimeline)
                    {
                        height += 18;
                        box.TimelineTop = (int)Math.Ceiling(height);
                        height += 21;
                        if (box.IsTimelineExpanded && box.TimelineInfos.Any())
                        {
                            var list = box.TimelineInfos;
                            int count = box.TimelineInfos.Count;
                            // Only the first TimelinePageSize entries are measured until the full
                            // timeline has been requested, matching what DrawTimeline paints.
                            if (count > TimelinePageSize && !box.IsShowFullTimeline)
                                list = list.Take(TimelinePageSize).ToList();

                            // Each entry is 3 + subtitle + one text line per shown field + 6. The
                            // date is always shown; an attachment name, a location and a device
                            // each add a line. An attachment with a location at a font height of
                            // 15 and a subtitle of 16 is 3 + 16 + 45 + 6 = 70.
                            list.ToList().ForEach(info =>
                            {
                                var h = ICON_OVERLAY + mSubHeight;
                                int lc = 1;
                                if (info.Type == ResourceTypeEnum.Attachment && !string.IsNullOrEmpty(info.ResourceName)) lc++;
                                if (!string.IsNullOrEmpty(info.Location)) lc++;
                                if (!string.IsNullOrEmpty(info.Device)) lc++;
                                h += lc * mFontHeight;
                                h += 6;
                                height += h;
                            });

                            // The button is created or updated here so that its auto-sized height
                            // can be measured. Its position is set again in DrawTimeline.
                            if (count > TimelinePageSize && !box.IsShowFullTimeline)
                            {
                                var rect = UpdateMoreTimelineButton(name, LoadMoreTitle, scaledFont, 0, (int)Math.Ceiling(height), box);
                                height += rect.Height + 6;
                                hasTimelineBtn = true;
                            }
                        }
                    }
                }
                // Any box that no longer needs a Load More button loses it. That covers a
                // collapsed box, a hidden timeline and a timeline already shown in full.
                if (!hasTimelineBtn)
                {
                    RemoveMoreTimelineButton(name);
                }
                // Never shorter than 26 units, so a box with no title and no status still shows
                // its frame and the expand arrow area.
                var res = (int)Math.Ceiling(height) + ReceiverPadding.Bottom;
                return (res < 26) ? 26 : res;
            }
        }
        /// <summary>
        /// Takes the largest right and bottom edges plus margins in unscaled units, then scales
        /// once. With a bottom edge of 100, a bottom margin of 8 and a factor of 1.5, the height is
        /// (int)(108 × 1.5) = 162.
        /// </summary>
        private void RecalcContentSize()
        {
            var width = 0;
            var height = 0;
            foreach (var box in ReceiverBoxes)
            {
                if (width < box.Right + ReceiverMarging.Right) width = box.Right + ReceiverMarging.Right;
                if (height < box.Bottom + ReceiverMarging.Bottom) height = box.Bottom + ReceiverMarging.Bottom;
            }
            var size = new Size(Scaled(width), Scaled(height));
            if (ContentSize != size)
            {
                ContentSize = size;
                ContentSizeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Converts the client width back to unscaled units before removing the margins. A
        /// 600-pixel client at a factor of 1.5 with 4 units of horizontal margin gives 400 - 4 =
        /// 396.
        /// </summary>
        private int GetBoxWidth()
        {
            return (int)Math.Round(UnscaleF(ClientRectangle.Width) - ReceiverMarging.Horizontal);
        }
        #endregion

        #region Overriding methods
        /// <summary>
        /// Boxes are painted top to bottom. Each draws its frame, title and expand arrow, then
        /// either the compact status row or the expanded resource list and timeline. In child mode
        /// a dirty paint first hides every non-button child, and each DrawText or DrawIcon call
        /// shows the ones still in use. Children that are not reached stay hidden.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (CreateChildHandles && controlsIsDirty){
                HideControls();
            }
            var textColor = SettingsManager.GetProperty("Clr_Theme_Text_Primary", Color.Empty);
            var bkColor = SettingsManager.GetProperty("Clr_Theme_ControlBackground", Color.Empty);
            foreach (var box in ReceiverBoxes)
            {
                DrawArea(e.Graphics, box, bkColor);

                // The title ends 3 units past the left edge of the expand arrow column, so the
                // arrow overlaps the title area slightly.
                var x = box.Right - IMAGE_SIZE - 1;
                var rect = DrawTitle(e.Graphics, box, x + ICON_OVERLAY);
                DrawIconExpand(e.Graphics, box, rect.Top);
                var start = new Point(rect.X, rect.Bottom);

                rect = DrawAddress(e.Graphics, box, start);
                // The compact row runs from the status icon on the left to the seen icons on the
                // right, with the date filling the gap between them.
                if (!box.IsExpanded)
                {
                    x = DrawSeenIcons(e.Graphics, box, rect.Bottom);
                    var datex = DrawIconStatus(e.Graphics, box, rect.Bottom - ICON_OVERLAY);
                    rect = new Rectangle(datex, rect.Bottom, x - datex, box.Bottom - ReceiverPadding.Bottom - rect.Bottom);
                    DrawStatusDate(e.Graphics, box, rect);
                }
                else
                {
                    // Starts 6 above the address bottom because each resource first moves down 12,
                    // which puts the first subtitle 6 below the address, as CalcBoxHeight assumes.
                    var start2 = new Point(box.Right - ReceiverPadding.Right, rect.Bottom - 6);
                    if (box.Resources != null && box.Resources.Any())
                    {
                        // Sorted by type and then by name, so the email row and each attachment
                        // row keep a stable order whatever order the updates arrived in.
                        foreach (var res in box.Resources.OrderBy(b => b.Type).ThenBy(b => b.Name))
                        {
                            start2.Y += 6 + 6;
                            x = start2.X;
                            bool? screenshot = null;
                            if (res.Type == ResourceTypeEnum.Email)
                            {
                                x = DrawSeenIcons(e.Graphics, box, start2.Y - ICON_OVERLAY);
                                screenshot = box.Screenshot;
                            }

                            rect = new Rectangle(
                                box.Left + ReceiverPadding.Left, start2.Y,
                                start2.X - box.Left - ReceiverPadding.Left, box.Bottom - start2.Y - ReceiverPadding.Bottom);
                            start2.Y = DrawResourceInfo(e.Graphics, (string)box.Address, res, rect, x, screenshot);
                        }
                    }
                    // The timeline rectangle starts at the stored TimelineTop rather than below
                    // the last resource, so the gap computed in CalcBoxHeight decides its
                    // position.
                    if (ShowTimeline)
                    {
                        DrawTimeline(e.Graphics, box, new Rectangle(
                            box.Left + ReceiverPadding.Left, box.Top + box.TimelineTop,
                            start2.X - box.Left - ReceiverPadding.Left, box.Bottom - (box.Top + box.TimelineTop) - ReceiverPadding.Bottom));
                    }
                }
            }
            // Rulers tick every 2 and every 10 units along the top and left edges.
            if (ShowDesignLines)
            {
                // horizontal and vertical rulers
                DrawHorizontalRule(e.Graphics, ClientRectangle.Left, ClientRectangle.Right, ClientRectangle.Top, 2);
                DrawHorizontalRule(e.Graphics, ClientRectangle.Left, ClientRectangle.Right, ClientRectangle.Top, 10);
                DrawVerticalRule(e.Graphics, ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Bottom, 2);
                DrawVerticalRule(e.Graphics, ClientRectangle.Left, ClientRectangle.Top, ClientRectangle.Bottom, 10);
                // bounding rectangle
                var pen = new Pen(textColor);
                var rect = ClientRectangle;
                rect.Width -= FRAME_WIDTH;
                rect.Height -= FRAME_WIDTH;
                e.Graphics.DrawRectangle(pen, rect);
            }
            // Cleared only after all boxes have been drawn, so every DrawText and DrawIcon call
            // during this paint repositions its child control.
            controlsIsDirty = false;
            base.OnPaint(e);
        }
        /// <summary>
        /// Picks the 1x bitmap only at a factor of exactly 1.0. A null return means no icon, and
        /// callers then shift nothing for it.
        /// </summary>
        private Image GetStatusImage(DeliveryStatusEnum status)
        {
            Tuple<bool, string> t;
            switch (status)
            {
                case DeliveryStatusEnum.Sent:
                    t = Tuple.Create(ScaleFactor == 1.0F, "status_sent");
                    break;
                case DeliveryStatusEnum.RequestDenied:
                    t = Tuple.Create(ScaleFactor == 1.0F, "status_denied");
                    break;
                // Downloading and Downloaded share the delivered icon. Statuses not listed, None
                // among them, get no icon.
                case DeliveryStatusEnum.Downloading:
                case DeliveryStatusEnum.Downloaded:
                    t = Tuple.Create(ScaleFactor == 1.0F, "status_delivered");
                    break;
                case DeliveryStatusEnum.Read:
                    t = Tuple.Create(ScaleFactor == 1.0F, "status_seen");
                    break;
                case DeliveryStatusEnum.Screenshot:
                    t = Tuple.Create(ScaleFactor == 1.0F, "screenshot");
                    break;
                case DeliveryStatusEnum.ScreenshotPrevented:
                    t = Tuple.Create(ScaleFactor == 1.0F, "screenshot_blocked");
                    break;
                default:
                    return null;
            }
            return icons[t];
        }
        /// <summary>
        /// Invalid and any other unlisted status return null. DrawIconStatus and DrawResourceInfo
        /// then leave out the icon and its space.
        /// </summary>
        private Image GetStatusImage(ResourceStatusEnum status)
        {
            Tuple<bool, string> t;
            switch (status)
            {
                case ResourceStatusEnum.Sent:
                    t = Tuple.Create(ScaleFactor == 1.0F, "status_sent");
                    break;
                case ResourceStatusEnum.Delivered:
                    t = Tuple.Create(ScaleFactor == 1.0F, "status_delivered");
                    break;
                case ResourceStatusEnum.Seen:
                    t = Tuple.Create(ScaleFactor == 1.0F, "status_seen");
                    break;
                default:
                    return null;
            }
            return icons[t];
        }
        /// <summary>
        /// Draws one resource as a subtitle, a status line and a date line, and returns the Y below
        /// the last line. The subtitle is clipped at x2, the left edge of the seen icons, while the
        /// two lower lines use the full width, indented past the status icon when there is one.
        /// </summary>
        private int DrawResourceInfo(Graphics gs, string receiverAddress, Resource res, Rectangle rect,
            int x2, bool? screenshot = null)
        {
            var r = (RectangleF)rect;
            r.Width = x2 - rect.Left;
            var title = res.Name ?? EmailTitle;
            var name = receiverAddress.GetNameLabel(res);
            // subtitle
            var r1 = DrawSubtitle(gs, r, name, title);
            // status line
            r.Y += r1.Height + addressOffset.Height;
            r.Height -= r1.Height + addressOffset.Height;
            r.Width = rect.Width;
            // status icon
            var start = r.Location;
            // The icon is drawn last because its vertical centering needs the height of the two
            // text lines it sits beside.
            var image = GetStatusImage(res.Status);
            if (image != null)
            {
                r.X += IMAGE_SIZE + addressOffset.Width;
                r.Width -= IMAGE_SIZE + addressOffset.Width;
            }
            // status text
            using (var brush = new SolidBrush(ForeColor))
            using (var scaledFont = GetUnscaledFont())
            {
                // For the email row, a screenshot value appends the screenshot or prevented title
                // after a comma. A null screenshot leaves the status text alone.
                title = TrackingExtensions.ToString(res.Status);
                if (screenshot != null)
                    title += ", " + (screenshot.Value ? ScreenshotTitle : ScreenshotPreventedTitle);
                name = receiverAddress.GetStatusLabel(res);
                r1 = DrawText(gs, name, title, scaledFont, brush, r);
                // status date
                r.Y += r1.Height + addressOffset.Height;
                r.Height -= r1.Height + addressOffset.Height;
                title = TrackingExtensions.ToString(res.Date);
                name = receiverAddress.GetDateLabel(res);
                r1 = DrawText(gs, name, title, scaledFont, brush, r);
            }
            r.Y += r1.Height;
            r.Height -= r1.Height;
            // draw icon
            if (image != null)
            {
                start.X += addressOffset.Width;
                // Centers the 24-unit icon on the two text lines. If the lines start at Y 100 and
                // end at Y 140, the icon top becomes 100 + (140 - 100 - 24) / 2 = 108.
                start.Y += (r.Y - start.Y - IMAGE_SIZE) / 2;
                var key = receiverAddress.GetStatusKey(res);
                var text = receiverAddress.GetStatusKey(res, res.Status);
                DrawIcon(gs, key, text, image, new RectangleF(start, new Size(IMAGE_SIZE, IMAGE_SIZE)));
            }
            // Rounds up, so the next resource never overlaps this one by a fraction of a unit.
            return (int)Math.Ceiling(r.Y);
        }
        /// <summary>
        /// Subtitles always use SubtitleFont as set, not the unscaled control font used for body
        /// text.
        /// </summary>
        private Rectangle DrawSubtitle(Graphics gs, RectangleF rect, string name, string text)
        {
            var font = SubtitleFont;
            using (var brush = new SolidBrush(ForeColor))
            {
                return DrawText(gs, name, text, font, brush, rect);
            }
        }
        /// <summary>
        /// Returns the X where the date text starts. That is just past the icon, or the padded left
        /// edge when the status has no icon. An Invalid status returns the icon start and draws
        /// nothing.
        /// </summary>
        private int DrawIconStatus(Graphics gs, ReceiverBox box, int top)
        {
            var start = new Point((int)Math.Ceiling(box.Left + ReceiverPadding.Left + addressOffset.Width), top);
            if (box.Status == ResourceStatusEnum.Invalid) return start.X;
            var image = GetStatusImage(box.Status);
            if (image == null) return box.Left + ReceiverPadding.Left;
            var key = ((string)box.Address).GetStatusKey();
            var text = ((string)box.Address).GetStatusKey(box.Status);
            DrawIcon(gs, key, text, image, new Rectangle(start, new Size(IMAGE_SIZE, IMAGE_SIZE)));
            return start.X + IMAGE_SIZE;
        }
        /// <summary>
        /// Places icons right to left, each 20 units (icon plus spacing) left of the one before.
        /// With the padded right edge at 300, one icon lands at 284 and the method returns 280.
        /// With no icons it returns 300.
        /// </summary>
        private int DrawSeenIcons(Graphics gs, ReceiverBox box, int top)
        {
            var start = new Point(box.Right - ReceiverPadding.Right + SEEN_SPACING, top + ICON_OVERLAY);
            if (box.SeenByPC) ShowSeenIcon(gs, box.GetSeenByPCKey(false), box.GetSeenByPCKey(true), "seen_by_pc", ref start);
            if (box.SeenByPhone) ShowSeenIcon(gs, box.GetSeenByPhoneKey(false), box.GetSeenByPhoneKey(true), "seen_by_phone", ref start);
            if (box.Screenshot != null && box.Screenshot.Value) ShowSeenIcon(gs, box.GetScreenshotKey(false), box.GetScreenshotKey(true), "screenshot", ref start);
            if (box.Screenshot != null && !box.Screenshot.Value) ShowSeenIcon(gs, box.GetScreenshotKey(false), box.GetScreenshotKey(true), "screenshot_blocked", ref start);
            return start.X - SEEN_SPACING;
        }
        /// <summary>
        /// Takes position by reference so that successive calls keep moving left. The updated
        /// position is the left edge of the icon just drawn.
        /// </summary>
        private void ShowSeenIcon(Graphics gs, string key, string text, string icon, ref Point position)
        {
            var t = Tuple.Create(ScaleFactor == 1.0F, icon);
            var img = icons[t];
            position = new Point(position.X - ICON_SIZE - SEEN_SPACING, position.Y);
            DrawIcon(gs, key, text, img, new Rectangle(position, new Size(ICON_SIZE, ICON_SIZE)));
        }
        /// <summary>
        /// Nothing is drawn for an Invalid status, matching the empty status icon space. The 4-by-1
        /// offset lifts the date clear of the icon edge.
        /// </summary>
        private void DrawStatusDate(Graphics gs, ReceiverBox box, RectangleF srect)
        {
            if (box.Status == ResourceStatusEnum.Invalid) return;
            var text = TrackingExtensions.ToString(box.StatusDate);
            var rect = new RectangleF(srect.Location + statusOffset, srect.Size - statusOffset);
            var name = ((string)box.Address).GetDateLabel();
            using (var brush = new SolidBrush(ForeColor))
            using (var scaledFont = GetUnscaledFont())
            {
                DrawText(gs, name, text, scaledFont, brush, rect);
            }
        }
        /// <summary>
        /// Fills the inner area, then draws an open frame along the top, right and bottom edges. A
        /// separate, thicker side-colored line covers the left edge. Half a pen width is taken off
        /// the frame coordinates so that the 1-unit line stays inside the box.
        /// </summary>
        private void DrawArea(Graphics g, ReceiverBox box, Color backColor)
        {
            var sideWidth = ScaledF(SIDE_WIDTH);
            var halfF = HalfScaledF(1);
            var quarterF = HalfScaledF(SIDE_WIDTH);
            var rect0 = new RectangleF(box.Left + SIDE_WIDTH, box.Top + FRAME_WIDTH, box.Width - FRAME_WIDTH - SIDE_WIDTH, box.Height - FRAME_WIDTH - FRAME_WIDTH);
            var rect = ScaledF(rect0);
            g.FillRectangle(new SolidBrush(backColor), Rectangle.Ceiling(rect));

            // The polyline starts and ends at the fill's left edge, so the frame does not cross
            // the side bar.
            var points = new PointF[]{
                new PointF((float)Math.Floor(rect.Left), ScaledF(box.Top) + halfF),
                new PointF(ScaledF(box.Right) - halfF, ScaledF(box.Top) + halfF),
                new PointF(ScaledF(box.Right) - halfF, ScaledF(box.Bottom) - halfF),
                new PointF((float)Math.Floor(rect.Left), ScaledF(box.Bottom) - halfF)
            };
            using (var pen = new Pen(frameColor, ScaledF(FRAME_WIDTH)))
            {
                g.DrawLines(pen, points);
            }
            // Offsetting by half the scaled side width centers the pen on the 2-unit band, so the
            // bar does not spill left of the box.
            using (var pen = new Pen(sideColor, sideWidth))
            {
                g.DrawLine(pen, ScaledF(box.Left) + quarterF, ScaledF(box.Top),
                    ScaledF(box.Left) + quarterF, ScaledF(box.Bottom));
            }
        }
        /// <summary>
        /// Sits 3 units above the title top but is clamped below the top frame line. HitTestExpand
        /// applies the same clamp and the same X, since FRAME_WIDTH is 1, so clicks line up with
        /// the drawn arrow.
        /// </summary>
        private int DrawIconExpand(Graphics gs, ReceiverBox box, int top)
        {
            // draw icon
            var t = Tuple.Create(ScaleFactor == 1.0F, box.IsExpanded ? "angle_up" : "angle_down");
            var image = icons[t];
            top -= ICON_OVERLAY;
            if (top < box.Top + FRAME_WIDTH) top = box.Top + FRAME_WIDTH;
            var start = new Point(box.Right - IMAGE_SIZE - 1, top);
            var key = box.GetExpandKey(false);
            var text = box.GetExpandKey(true);
            DrawIcon(gs, key, text, image, new Rectangle(start, new Size(IMAGE_SIZE, IMAGE_SIZE)), box, ExpandPicture_Click);
            return start.X;
        }

        /// <summary>
        /// In child mode the title label also toggles expansion, sharing ExpandPicture_Click with
        /// the arrow.
        /// </summary>
        private Rectangle DrawTitle(Graphics gs, ReceiverBox box, int right)
        {
            var title = string.IsNullOrEmpty(box.Title) ? box.Address.Value : box.Title;
            var font = TitleFont;
            var start = new Point(box.Left + ReceiverPadding.Left, box.Top + ReceiverPadding.Top);
            var size = new Size(right - start.X, box.Height - ReceiverPadding.Vertical);
            var name = ((string)box.Address).GetTitleLabel();
            using (var brush = new SolidBrush(ForeColor))
            {
                return DrawText(gs,  name, title, font, brush, new Rectangle(start, size), box, ExpandPicture_Click);
            }
        }
        /// <summary>
        /// Skips the separate address line when either the address or the title is empty. It then
        /// returns a 2-unit-high rectangle so that the next row still starts just below the title.
        /// </summary>
        private Rectangle DrawAddress(Graphics gs, ReceiverBox box, PointF leftTop)
        {
            var rect = new RectangleF(leftTop + addressOffset, new SizeF(
                box.Width - ReceiverPadding.Right - leftTop.X, box.Bottom - leftTop.Y - ReceiverPadding.Bottom));
            if (string.IsNullOrEmpty((string)box.Address) || string.IsNullOrEmpty(box.Title))
                return new Rectangle(Point.Ceiling(rect.Location), new Size(0, 2));

            var name = ((string)box.Address).GetSubtitleLabel();
            using (var brush = new SolidBrush(ForeColor))
            using (var scaledFont = GetUnscaledFont())
            {
                return DrawText(gs, name, (string)box.Address, scaledFont, brush, rect);
            }
        }
        /// <summary>
        /// Paints the timeline header with its arrow and, when the timeline is expanded, one block
        /// per entry. Each block is a status icon followed by type-and-status text, an attachment
        /// name, the date, the location and the device, each present only when set. The spacing
        /// must match the per-entry formula in CalcBoxHeight.
        /// </summary>
        private void DrawTimeline(Graphics gs, ReceiverBox box, Rectangle rect)
        {
            Rectangle r;
            Size size;
            Rectangle r1;
            string name;
            Font font;
            int left, top;

            var t = Tuple.Create(ScaleFactor == 1.0F, box.IsTimelineExpanded ? "arrow_up" : "arrow_down");
            var image = icons[t];
            // The 16-unit arrow is drawn at the header top, shifted 4 units right of the 24-unit
            // column used by the expand arrow.
            var position = new Point(box.Right - FRAME_WIDTH - IMAGE_SIZE + SEEN_SPACING, rect.Top);
            var key = box.GetTimelineKey(false);
            var text = box.GetTimelineKey(true);
            DrawIcon(gs, key, text, image, new Rectangle(position, new Size(ICON_SIZE, ICON_SIZE)), box, TimelineExpand_Click);
            using (var brush = new SolidBrush(ForeColor))
            using (var scaledFont = GetUnscaledFont())
            {
                text = TimelineTitle;
                name = ((string)box.Address).GetTimelineLabel();
                font = SubtitleFont;
                r = DrawText(gs, name, text, font, brush, rect, box, TimelineExpand_Click);
                if (box.IsTimelineExpanded && box.TimelineInfos.Any())
                {
                    var list = box.TimelineInfos;
                    int count = box.TimelineInfos.Count;
                    if (count > TimelinePageSize && !box.IsShowFullTimeline)
                        list = list.Take(TimelinePageSize).ToList();

                    // The running top starts under the header text, and each block moves it to 6
                    // units below that block's last line.
                    left = rect.Left + (int)addressOffset.Width;
                    top = r.Bottom;
                    list.ToList().ForEach(info =>
                    {
                        // status icon
                        position = new Point(left, top);
                        var statusImage = GetStatusImage(info.Status);
                        key = info.GetStatusKey();
                        text = info.GetStatusValue();
                        r = new Rectangle(position, new Size(IMAGE_SIZE, IMAGE_SIZE));
                        if (statusImage != null)
                            DrawIcon(gs, key, text, statusImage, r);
                        // type and status text
                        text = TrackingExtensions.ToString(info.Type, info.Status);
                        name = info.GetStatusValue();
                        position = new Point(r.Right, r.Top + ICON_OVERLAY);
                        size = new Size(rect.Right - r.Right, rect.Bottom - position.Y);
                        r = new Rectangle(position, size);
                        r1 = DrawText(gs, name, text, font, brush, r);
                        // resource name
                        if (info.Type == ResourceTypeEnum.Attachment)
                        {
                            text = info.ResourceName;
                            name = info.GetNameLabel();
                            position.Y += r1.Height;
                            size.Height -= r1.Height;
                            r = new Rectangle(position, size);
                            r1 = DrawText(gs, name, text, scaledFont, brush, r);
                        }

                        // date
                        text = TrackingExtensions.ToString(info.Date);
                        name = info.GetDateValue();
                        position.Y += r1.Height;
                        size.Height -= r1.Height;
                        r = new Rectangle(position, size);
                        r1 = DrawText(gs, name, text, scaledFont, brush, r);
                        if (!string.IsNullOrEmpty(info.Location))
                        {
                            text = info.Location;
                            name = info.GetLocationLabel();
                            position.Y += r1.Height;
                            size.Height -= r1.Height;
                            r = new Rectangle(position, size);
                            r1 = DrawText(gs, name, text, scaledFont, brush, r);
                        }
                        if (!string.IsNullOrEmpty(info.Device))
                        {
                            text = info.GetDeviceText();
                            name = info.GetDeviceLabel();
                            position.Y += r1.Height;
                            size.Height -= r1.Height;
                            r = new Rectangle(position, size);
                            r1 = DrawText(gs, name, text, scaledFont, brush, r);
                        }

                        top = r1.Bottom + 6;
                    });
                    // button

                    name = ((string)box.Address).GetLoadMoreBtn();
                    // The button's bottom edge is set 6 units above the bottom padding, in space
                    // that CalcBoxHeight already reserved when it created the button.
                    if (count > TimelinePageSize && !box.IsShowFullTimeline)
                    {
                        var y = box.Bottom - ReceiverPadding.Bottom - 6;
                        r1 = UpdateMoreTimelineButton(name, LoadMoreTitle, scaledFont, rect.Left, y, box);
                    }
                }
            }
        }
        /// <summary>
        /// Tick marks every step units, scaled. Each tick is a fifth of the scaled step long, so a
        /// step of 10 at a factor of 1.5 gives ticks 15 apart and 3 long.
        /// </summary>
        private void DrawHorizontalRule(Graphics g, int x1, int x2, int y, int step)
        {
            using (var pen = new Pen(SettingsManager.Clr_Theme_Text_Primary))
            {
                var d = ScaledD(step);
                var f = FifthScaledF(step);
                // Aligns the first tick to a multiple of the spacing measured from x1's own
                // remainder, which for a left edge of 0 means starting at 0.
                var x = x1 + Math.Abs(x1 % d);
                while (x < x2)
                {
                    g.DrawLine(pen, (int)x, y, (int)x, (int)(y + f));
                    x += d;
                }
            }
        }
        /// <summary>
        /// Vertical counterpart of DrawHorizontalRule, with ticks running rightward from x.
        /// </summary>
        private void DrawVerticalRule(Graphics g, int x, int y1, int y2, int step)
        {
            using (var pen = new Pen(SettingsManager.Clr_Theme_Text_Primary))
            {
                var d = ScaledD(step);
                var f = FifthScaledF(step);
                var y = y1 + Math.Abs(y1 % d);
                while (y < y2)
                {
                    g.DrawLine(pen, x, (int)y, (int)(x + f), (int)y);
                    y += d;
                }
            }
        }
        /// <summary>
        /// Fits text into rect, which is in unscaled units, and either paints it or moves a named
        /// child label there. The returned rectangle keeps the unscaled location but shrinks to the
        /// text actually drawn, so callers stack the next line from its height. Empty or zero-sized
        /// input returns an empty size and draws nothing.
        /// </summary>
        private Rectangle DrawText(Graphics gs, string name, string text, Font font, Brush brush, RectangleF rect, object parent = null, EventHandler onClick = null)
        {
            var siz = ScaledF(font.Size);
            // The font size is scaled here, so callers pass fonts in unscaled units.
            if (siz <= 0 || rect.Width <= 0 || rect.Height <= 0)
                return new Rectangle(Point.Ceiling(rect.Location), Size.Empty);
            var rect2 = ScaledF(rect);
            if (ShowDesignLines)
            {
                Pen pen;
                pen = new Pen(Color.Maroon);
                pen.DashPattern = new float[] { 2, 4 };
                gs.DrawRectangle(pen, Rectangle.Ceiling(rect2));
            }
            using (var scaledFont = new Font(font.FontFamily, siz, font.Style, font.Unit))
            {
                var size = gs.MeasureString(text, scaledFont);
                var name2 = text;
                var n = text == null ? 0 : text.Length;
                // Drops one character at a time and appends an ellipsis until the text fits. For
                // example, "abcdef" becomes "abcde...", then "abcd...". At zero characters the
                // loop stops with just "..." even if that is still too wide.
                while (size.Width > rect2.Width && n > 0)
                {
                    name2 = text.Substring(0, --n) + "...";
                    size = Size.Ceiling(gs.MeasureString(name2, scaledFont, PointF.Empty, StringFormat.GenericDefault));
                }
                // Shrinks the target to the measured text, so the returned size and any child
                // label hug the text rather than the whole row.
                if (rect2.Width > size.Width) rect2.Width = (float)Math.Ceiling(size.Width);
                if (rect2.Height > size.Height) rect2.Height = (float)Math.Ceiling(size.Height);

                if (ShowDesignLines)
                {
                    Pen pen;
                    pen = new Pen(Color.Magenta);
                    pen.DashPattern = new float[] { 3, 3 };
                    gs.DrawRectangle(pen, Rectangle.Ceiling(rect2));
                }
                // Labels are created on first sight of a name but updated only during a dirty
                // paint. An onClick with a parent makes the label clickable.
                if (CreateChildHandles)
                {
                    Label label = null;
                    if (!TryGetControl(name, out label))
                    {
                        label = AddLabel(name, parent, onClick);
                    }
                    if (controlsIsDirty)
                        UpdateControl(label, Rectangle.Ceiling(rect2), name2, scaledFont);
                }
                else
                {
                    gs.DrawString(name2, scaledFont, brush, rect2);
                }
            }
            // Converts the fitted size back to unscaled units, because all layout arithmetic in
            // the callers is unscaled.
            return Rectangle.Ceiling(new RectangleF(rect.Location, UnscaleF(rect2.Size)));
        }
        /// <summary>
        /// Resizes the image to the scaled rectangle with bicubic filtering. In child mode a
        /// PictureBox named by key shows it, with text passed to UpdateControl. Otherwise the image
        /// is painted directly and the resized copy is disposed.
        /// </summary>
        private void DrawIcon (Graphics gs, string key, string text, Image image, RectangleF rect, object parent = null, EventHandler onClick = null)
        {
            var image2 = ScaledF(rect);
            if (ShowDesignLines)
            {
                Pen pen;
                pen = new Pen(Color.Magenta);
                pen.DashPattern = new float[] { 4, 4 };
                gs.DrawRectangle(pen, Rectangle.Ceiling(image2));
            }
            var scaled = CommonTypes.GetScaled(image, Size.Ceiling(image2.Size), InterpolationMode.Bicubic);
            if (CreateChildHandles)
            {
                Control control = null;
                if (!TryGetControl(key, out control))
                {
                    control = AddControl(key, parent, onClick);
                }
                if (controlsIsDirty)
                {
                    UpdateControl(control, Rectangle.Ceiling(image2), text);
                    ((PictureBox)control).Image = scaled;
                }
            }
            else
            {
                gs.DrawImage(scaled, image2);
                scaled.Dispose();
            }
        }
        /// <summary>
        /// Creates the button on first use and applies text and font first with an empty location,
        /// which leaves the position alone while the button auto-sizes. The measured height then
        /// places the button so that its bottom edge sits at bottom. The returned rectangle is in
        /// unscaled units for the height arithmetic in CalcBoxHeight.
        /// </summary>
        private Rectangle UpdateMoreTimelineButton(string name, string text, Font font, int left, int bottom, object tag)
        {
            var siz = ScaledF(font.Size);
            using (var scaledFont = new Font(font.FontFamily, siz, font.Style, font.Unit))
            {
                SwpRegularButton button = null;
                if (!TryGetControl(name, out button))
                {
                    button = AddButton(name, tag, TimelineLoadMore_Click);
                }
                UpdateControl(button, Point.Empty, text, scaledFont);
                var size2 = UnscaleF(button.Size);
                var rect = ScaledF(new PointF(left, bottom - size2.Height));
                UpdateControl(button, Point.Ceiling(rect), text, scaledFont);
                return Rectangle.Truncate(new RectangleF(rect, size2));
            }
        }
        /// <summary>
        /// Unhooks the click handler before removal, so a button kept elsewhere cannot trigger a
        /// reload. The button is removed but not disposed here.
        /// </summary>
        private void RemoveMoreTimelineButton(string name)
        {
            if (TryGetControl<SwpRegularButton>(name, out var button))
            {
                button.Visible = false;
                button.Click -= TimelineLoadMore_Click;
                Controls.Remove(button);
            }
        }

        /// <summary>
        /// Scaling helpers. ScaledF multiplies by ScaleFactor, UnscaleF divides by it, and Scaled
        /// truncates toward zero. HalfScaledF and FifthScaledF give pen offsets and tick lengths.
        /// </summary>
        private float FifthScaledF(float original)
        {
            return ScaledF(original) / 5;
        }
        private float HalfScaledF(float original)
        {
            return ScaledF(original) / 2;
        }

        private SizeF UnscaleF(SizeF original)
        {
            return new SizeF(UnscaleF(original.Width), UnscaleF(original.Height));
        }
        private float UnscaleF(float original)
        {
            return original / ScaleFactor;
        }
        private double ScaledD(double original)
        {
            return ScaledF((float)original);
        }
        private float ScaledF(float original)
        {
            return ScaleFactor * original;
        }
        private int Scaled(int original)
        {
            return (int)ScaledF(original);
        }
        private PointF ScaledF(PointF original)
        {
            return new PointF(ScaledF(original.X), ScaledF(original.Y));
        }
        private RectangleF ScaledF(RectangleF original)
        {
            return new RectangleF(ScaledF(original.X), ScaledF(original.Y), ScaledF(original.Width), ScaledF(original.Height));
        }

        /// <summary>
        /// Does not call the base implementation, so the framework's own bounds scaling is not
        /// applied to this control. It only records the font and bounds seen at the original
        /// factor, and records them again if the font changed.
        /// </summary>
        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            if (factor == CommonTypes.OriginalScaleFactor && origFont != Font)
            {
                origFont = Font;
                origBounds = Bounds;
            }
        }
        /// <summary>
        /// A new scale factor changes only pixel sizes, so the boxes keep their unscaled heights
        /// and are restacked. ContentSize is recomputed in scaled pixels.
        /// </summary>
        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);
            RecalcBoxPositions();
            RecalcContentSize();
            DirtyControls();
        }
        /// <summary>
        /// Every box takes the new unscaled width. Heights are not remeasured here, so text is
        /// re-clipped by DrawText rather than rewrapped.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            var width = GetBoxWidth();
            foreach (var box in ReceiverBoxes)
            {
                box.Width = width;
            }
            DirtyControls();
            base.OnResize(e);
        }
        /// <summary>
        /// Acts only after OnMouseMove has switched to the hand cursor. The first box whose hot
        /// zone contains the point is toggled, remeasured and restacked, and the loop stops there.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (!isHandCursor) return;
            foreach (var box in ReceiverBoxes)
            {
                if (HitTestExpand(box, e.Location))
                {
                    box.IsExpanded = !box.IsExpanded;
                    box.Height = CalcBoxHeight(box);
                    RecalcBoxPositions();
                    RecalcContentSize();
                    DirtyControls();
                    break;
                }
                else if (HitTestTimeline(box, e.Location))
                {
                    box.IsTimelineExpanded = !box.IsTimelineExpanded;
                    box.Height = CalcBoxHeight(box);
                    RecalcBoxPositions();
                    RecalcContentSize();
                    DirtyControls();
                    break;
                }
                else if (HitTestShowAllTimeline(box, e.Location))
                {
                    box.ShowFullTimeline();
                    box.Height = CalcBoxHeight(box);
                    RecalcBoxPositions();
                    RecalcContentSize();
                    DirtyControls();
                    break;
                }
            }
            base.OnMouseClick(e);
        }
        /// <summary>
        /// Switches to the hand cursor over an expand or timeline hot zone, and back to the default
        /// cursor elsewhere. It only replaces the default or hand cursor, so a cursor set from
        /// outside is left as it is.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            var ofhand = false;
            foreach (var box in ReceiverBoxes)
            {
                if (HitTestExpand(box, e.Location))
                {
                    ofhand = true;
                    break;
                }
                else if (HitTestTimeline(box, e.Location))
                {
                    ofhand = true;
                    break;
                }
            }
            if (ofhand)
            {
                if (Cursor == Cursors.Default)
                {
                    isHandCursor = true;
                    Cursor = Cursors.Hand;
                }
            }
            else if (Cursor == Cursors.Hand)
            {
                isHandCursor = false;
                Cursor = Cursors.Default;
            }
            base.OnMouseMove(e);
        }
        #endregion
        #region Private OnMouseClick
        /// <summary>
        /// Hot zones are built in unscaled units and scaled before testing the pixel position. The
        /// zones are the arrow square and a 21-unit strip across the title row, left of the arrow.
        /// </summary>
        private bool HitTestExpand(ReceiverBox box, Point location)
        {
            var top = box.Top + ReceiverPadding.Top - ICON_OVERLAY;
            if (top < box.Top + FRAME_WIDTH) top = box.Top + FRAME_WIDTH;
            var rect = new Rectangle(new Point(box.Right - FRAME_WIDTH - IMAGE_SIZE, top), new Size(IMAGE_SIZE, IMAGE_SIZE));
            if (ScaledF(rect).Contains(location)) return true;

            var left = box.Left + ReceiverPadding.Left;
            if (left < box.Left + SIDE_WIDTH) left = box.Left + SIDE_WIDTH;
            var width = box.Width - IMAGE_SIZE - FRAME_WIDTH;
            rect = new Rectangle(left, top + ICON_OVERLAY, width, 21);
            if (ScaledF(rect).Contains(location)) return true;

            return false;
        }
        /// <summary>
        /// Only expanded boxes showing a timeline respond. The zones are the 16-unit arrow square
        /// at the header and a 13-unit strip across the header text, both taken from the
        /// TimelineTop stored by CalcBoxHeight.
        /// </summary>
        private bool HitTestTimeline(ReceiverBox box, Point location)
        {
            if (!ShowTimeline || !box.IsExpanded) return false;
            var top = box.Top + box.TimelineTop - ICON_OVERLAY;
            var rect = new Rectangle(new Point(box.Right - FRAME_WIDTH - IMAGE_SIZE, top), new Size(ICON_SIZE, ICON_SIZE));
            if (ScaledF(rect).Contains(location)) return true;

            var left = box.Left + ReceiverPadding.Left;
            if (left < box.Left + SIDE_WIDTH) left = box.Left + SIDE_WIDTH;
            var width = box.Width - ICON_SIZE - FRAME_WIDTH;
            rect = new Rectangle(left, top + ICON_OVERLAY, width, 13);
            if (ScaledF(rect).Contains(location)) return true;

            return false;
        }
        private bool HitTestShowAllTimeline(ReceiverBox box, Point location)
        {
            if (!ShowTimeline || !box.IsExpanded || box.IsShowFullTimeline) return false;
            var top = box.Top + box.TimelineTop - ICON_OVERLAY;
            var rect = new Rectangle(new Point(box.Right - FRAME_WIDTH - IMAGE_SIZE, top), new Size(IMAGE_SIZE, IMAGE_SIZE));
            return false;
        }
        #endregion
        #region Private methods (Control drawing)
        /// <summary>
        /// Returns a new Font on every call, and every caller wraps it in using. Before
        /// ScaleControl has recorded origFont, the current font is passed through at factor 1.
        /// </summary>
        private Font GetUnscaledFont()
        {
            return origFont != null
                ? CommonTypes.Unscaled(Font, Font.Size / origFont.Size)
                : CommonTypes.Scaled(Font, 1);
        }
        /// <summary>
        /// Starts from the existing boxes keyed by address, so expansion state and accumulated
        /// resources survive a rebuild. Recipients are merged before deliveries, so recipient names
        /// are in place when delivery accounts are matched.
        /// </summary>
        private void UpdateReceiverBoxes()
        {
            var dict = new Dictionary<EmailAddress, ReceiverBox>();
            if (receiverBoxes != null && receiverBoxes.Any())
            {
                foreach (var box in receiverBoxes)
                {
                    dict[box.Address] = box;
                }
            }

            LoadReceiverInfos(dict);
            LoadDeliveryInfos(dict);

            receiverBoxes = dict.Values;
            receiversIsDirty = false;
        }
        /// <summary>
        /// An existing box keeps its title and only gains a recipient name when it had none. New
        /// recipients get a box sized to the current width.
        /// </summary>
        private void LoadReceiverInfos(Dictionary<EmailAddress, ReceiverBox> boxes)
        {
            if (RecipientInfos == null) return;

            foreach (var ri in RecipientInfos)
            {
                ReceiverBox box;
                if (boxes.TryGetValue(ri.Address, out box))
                {
                    if (string.IsNullOrEmpty(box.Title) && !string.IsNullOrEmpty(ri.Name))
                    {
                        box.Title = ri.Name;
                    }
                }
                else
                {
                    var width = GetBoxWidth();
                    box = new ReceiverBox(ri.Address) { Title = ri.Name, Width = width };
                    boxes.Add(ri.Address, box);
                }
            }
        }
        /// <summary>
        /// Walks every info of every delivery, including ones already applied on an earlier
        /// rebuild. UpdateResource and the duplicate check in FindTimeline keep repeats from piling
        /// up. Accounts not listed as recipients still get a box.
        /// </summary>
        private void LoadDeliveryInfos(Dictionary<EmailAddress, ReceiverBox> boxes)
        {
            if (DeliveryInfos == null) return;

            foreach (var di in DeliveryInfos)
            {
                foreach (var io in di.Infos)
                {
                    if (!boxes.TryGetValue(io.Account, out var box))
                    {
                        var name = RecipientInfos?.FirstOrDefault(ri => ri.Address == io.Account).Name;
                        var width = GetBoxWidth();
                        box = new ReceiverBox(io.Account) { Title = name, Width = width };
                        boxes.Add(io.Account, box);
                    }

                    // Everything other than Sent, Read and None counts as Delivered for the
                    // resource. That includes Downloading, Downloaded, RequestDenied, Screenshot
                    // and ScreenshotPrevented.
                    var status = io.Status == DeliveryStatusEnum.Sent ? ResourceStatusEnum.Sent
                        : io.Status == DeliveryStatusEnum.Read ? ResourceStatusEnum.Seen
                        : io.Status == DeliveryStatusEnum.None ? ResourceStatusEnum.Invalid
                        : ResourceStatusEnum.Delivered;
                    // Each pass draws a fresh Index from the shared counter, even for a resource
                    // that UpdateResource ends up discarding.
                    var res = new Resource
                    {
                        Index = resourceCounter++,
                        Link = di.Link,
                        Type = di.Type,
                        Name = di.Name,
                        Status = status,
                        Date = io.Date
                    };
                    // An attachment reported only as Sent is shown as Delivered once the box's
                    // email is Delivered or Seen. This depends on the email's info having been
                    // applied first.
                    if (res.Type == ResourceTypeEnum.Attachment && res.Status == ResourceStatusEnum.Sent)
                    {
                        var email = box.Resources.FirstOrDefault(i => i.Type == ResourceTypeEnum.Email);
                        if (email.Status == ResourceStatusEnum.Delivered || email.Status == ResourceStatusEnum.Seen)
                            res.Status = ResourceStatusEnum.Delivered;
                    }
                    UpdateResource(box, res);

                    // Relies on the status enum's declared order: anything ranked above Sent marks
                    // the box as seen on a desktop or web app or on a phone, according to the
                    // reporting app type. Other app types set neither flag.
                    if (res.Status > ResourceStatusEnum.Sent)
                    {
                        switch (io.AppType)
                        {
                            case AppTypeEnum.Outlook:
                            case AppTypeEnum.Thunderbird:
                            case AppTypeEnum.Web:
                                box.SeenByPC = true;
                                break;
                            case AppTypeEnum.Android:
                            case AppTypeEnum.iOS:
                                box.SeenByPhone = true;
                                break;
                        }
                    }

                    // A screenshot always sets true. Prevented sets false only when nothing is
                    // recorded yet, so a real screenshot is never overwritten by a later
                    // prevention.
                    if (io.Status == DeliveryStatusEnum.Screenshot)
                        box.Screenshot = true;
                    if (io.Status == DeliveryStatusEnum.ScreenshotPrevented && box.Screenshot == null)
                        box.Screenshot = false;

                    // Timeline entries keep the raw delivery status rather than the folded
                    // resource status, so the timeline can show Downloading, Screenshot and other
                    // events individually.
                    var timeline = new TimelineInfo
                    {
                        Index = timelineCounter++,
                        Type = di.Type,
                        ResourceLink = di.Link,
                        ResourceName = di.Name,
                        Account = io.Account,
                        Status = io.Status,
                        Date = io.Date,
                        Location = io.Location,
                        Device = io.Device,
                        AppType = io.AppType
                    };
                    UpdateTimeline(box, timeline);
                }
            }
        }

        /// <summary>
        /// Here exists means that newRes should be stored. With no match the resource is added. A
        /// match is replaced by a higher status, by a newer Seen date, or by an earlier date for
        /// any other equal status. A match with a higher status is kept but takes the new name and
        /// link when its name differs or its link is empty.
        /// </summary>
        private void UpdateResource(ReceiverBox box, Resource newRes)
        {
            var exists = true;
            if (FindResource(box, newRes, out var res))
            {
                exists = false;
                if (res.Status < newRes.Status)
                {
                    exists = true;
                }
                else if (res.Status == newRes.Status)
                {
                    if (newRes.Status == ResourceStatusEnum.Seen && res.Date < newRes.Date)
                    {
                        exists = true;
                    }
                    if (newRes.Status != ResourceStatusEnum.Seen && res.Date > newRes.Date)
                    {
                        exists = true;
                    }
                }
                else if (res.Name != newRes.Name || res.Link.IsEmpty)
                {
                    // The stored resource keeps its better status and date, and only its link and
                    // name come from the incoming data.
                    var link = newRes.Link;
                    var name = newRes.Name;
                    newRes = res;
                    newRes.Link = link;
                    newRes.Name = name;
                    exists = true;
                }
                if (exists)
                {
                    box.Resources.Remove(res);
                }
            }
            if (exists)
            {
                // A nameless email inherits the stored name. With no match, res is Resource.Empty.
                if (newRes.Type == ResourceTypeEnum.Email && string.IsNullOrEmpty(newRes.Name))
                {
                    newRes.Name = res.Name;
                }
                // An email reaching Delivered re-runs every resource of the box at Delivered with
                // the email's date. Lower-ranked attachments are raised, while higher-ranked ones
                // keep their status.
                if (newRes.Type == ResourceTypeEnum.Email && newRes.Status == ResourceStatusEnum.Delivered)
                {
                    box.Resources.ToList().ForEach(r =>
                    {
                        var res2 = r;
                        res2.Status = newRes.Status;
                        res2.Date = newRes.Date;
                        UpdateResource(box, res2);
                    });
                }
                box.Resources.Add(newRes);
            }
        }

        /// <summary>
        /// Adds an entry unless FindTimeline reports an identical one, which keeps repeated
        /// rebuilds from duplicating the timeline.
        /// </summary>
        private void UpdateTimeline(ReceiverBox box, TimelineInfo timeline)
        {
            var exists = true;
            if (FindTimeline(box, timeline, out var info))
            {
                exists = false;
            }
            if (exists)
            {
                box.AddTimelineInfo(timeline);
            }
        }

        /// <summary>
        /// Email resources match on type alone, so a box holds at most one email resource.
        /// Attachments must also match by link. On no match, res is Resource.Empty.
        /// </summary>
        private bool FindResource(ReceiverBox box, Resource search, out Resource res)
        {
            Func<Resource, bool> func = (Resource r) => search.Type == r.Type &&
                (search.Type == ResourceTypeEnum.Email || r.Link == search.Link);
            var exists = box.Resources != null && box.Resources.Any(func);
            if (exists) res = box.Resources.First(func); else res = Resource.Empty;
            return exists;
        }
        /// <summary>
        /// Two entries count as the same event when account, type, status and date agree, plus the
        /// resource link for anything but the email.
        /// </summary>
        private bool FindTimeline(ReceiverBox box, TimelineInfo search, out TimelineInfo info)
        {
            Func<TimelineInfo, bool> func = (TimelineInfo i) => search.Account == i.Account &&
                search.Type == i.Type && (i.Type == ResourceTypeEnum.Email || i.ResourceLink == search.ResourceLink) &&
                search.Status == i.Status && search.Date == i.Date;
            var exists = box.TimelineInfos != null && box.TimelineInfos.Any(func);
            if (exists) info = box.TimelineInfos.First(func); else info = TimelineInfo.Empty;
            return exists;
        }

        #endregion

        #region Private methods and event handlers (Control handling)
        /// <summary>
        /// Removes every child, including Load More buttons.
        /// </summary>
        private void ClearControls()
        {
            Controls.Clear();
        }
        /// <summary>
        /// Buttons are skipped because Load More buttons are shown and removed by the timeline
        /// layout code, not by DrawText or DrawIcon.
        /// </summary>
        private void HideControls()
        {
            var controls = Controls.Cast<Control>().ToList();
            if (!controls.Any()) return;
            controls.ForEach(c =>
            {
                if (c is Button) return;
                c.Visible = false;
            });
        }
        /// <summary>
        /// Looks a child up by its Name key. A missing control, or one of another type, yields
        /// false with a null out value.
        /// </summary>
        private bool TryGetControl<T>(string name, out T control) where T : class
        {
            return (control = Controls[name] as T) != null;
        }
        /// <summary>
        /// Starts hidden and without auto size, so nothing appears until UpdateControl gives it a
        /// rectangle during a dirty paint. A click handler is wired only when both parent and
        /// onClick are given, with the parent kept in Tag for the handler.
        /// </summary>
        private Label AddLabel(string name, object parent = null, EventHandler onClick = null)
        {
            var label = new Label
            {
                AutoSize = false,
                Name = name,
                BackColor = Color.Transparent,
                Visible = false
            };
            if (parent != null && onClick != null)
            {
                label.Tag = parent;
                label.Cursor = Cursors.Hand;
                label.Click += onClick;
            }
            Controls.Add(label);
            return label;
        }
        /// <summary>
        /// Same contract as AddLabel, but a PictureBox with zoom sizing so the assigned image fills
        /// its rectangle.
        /// </summary>
        private Control AddControl(string name, object parent = null, EventHandler onClick = null)
        {
            var control = new PictureBox
            {
                Name = name,
                BackColor = Color.Transparent,
                Visible = false,
                SizeMode = PictureBoxSizeMode.Zoom
            };
            if (parent != null && onClick != null)
            {
                control.Tag = parent;
                control.Cursor = Cursors.Hand;
                control.Click += onClick;
            }
            Controls.Add(control);
            return control;
        }
        /// <summary>
        /// The tag is the ReceiverBox, which TimelineLoadMore_Click reads back to know which
        /// timeline to expand.
        /// </summary>
        private SwpRegularButton AddButton (string name, object tag, EventHandler onClick)
        {
            var button = new SwpRegularButton
            {
                Name = name,
                Visible = false
            };
            button.Tag = tag;
            button.Click += onClick;
            Controls.Add(button);
            return button;
        }
        /// <summary>
        /// Each property is written only when it changed, which avoids extra layout and repaint
        /// work on the label. An empty location is treated as "keep current", so a label cannot be
        /// moved to the origin. Fonts are cloned because callers dispose theirs when their using
        /// block ends.
        /// </summary>
        private void UpdateControl(Label label, Rectangle rectangle, string text, Font font)
        {
            if (label.Location != rectangle.Location && !rectangle.Location.IsEmpty)
                label.Location = rectangle.Location;
            if (label.Size != rectangle.Size)
                label.Size = rectangle.Size;
            if (label.Text != text)
                label.Text = text;
            if (!label.Font.Equals(font))
                label.Font = (Font)font.Clone();
            if (label.ForeColor != ForeColor)
                label.ForeColor = ForeColor;
            if (!label.Visible)
                label.Visible = true;
            label.BringToFront();
            label.Invalidate();
        }
        /// <summary>
        /// Text goes through the GetText and SetText extension helpers. Location follows the same
        /// empty-means-keep rule as the label overload.
        /// </summary>
        private void UpdateControl(Control control, Rectangle rectangle, string text)
        {
            if (control.GetText() != text)
                control.SetText(text);
            if (control.Location != rectangle.Location && !rectangle.Location.IsEmpty)
                control.Location = rectangle.Location;
            if (control.Size != rectangle.Size)
                control.Size = rectangle.Size;
            if (!control.Visible)
                control.Visible = true;
            control.BringToFront();
            control.Invalidate();
        }
        /// <summary>
        /// Forces auto-size with grow-and-shrink so that the button's size follows its text and
        /// font. UpdateMoreTimelineButton measures that size to place the button.
        /// </summary>
        private void UpdateControl(Button control, Point location, string text, Font font)
        {
            if (control.Text != text)
                control.Text = text;
            if (control.Location != location && !location.IsEmpty)
                control.Location = location;
            if (control.Font.Size != font.Size || control.Font.Style != font.Style)
                control.Font = new Font(font, font.Style);
            if (!control.AutoSize)
                control.AutoSize = true;
            if (control.AutoSizeMode != AutoSizeMode.GrowAndShrink)
                control.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            if (!control.Visible)
                control.Visible = true;
            control.BringToFront();
        }
        /// <summary>
        /// Removes and disposes a child by name, returning whether one was found, so a name never
        /// created is simply ignored.
        /// </summary>
        private bool TryRemoveControl(string name)
        {
            if (TryGetControl<Control>(name, out var control))
            {
                Controls.Remove(control);
                control.Dispose();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Click handler for the arrow and title children. Collapsing removes the address, resource
        /// and timeline children, which are hidden in collapsed mode. The box is then remeasured,
        /// and the boxes below it are restacked.
        /// </summary>
        private void ExpandPicture_Click(object sender, EventArgs e)
        {
            var box = (sender as Control)?.Tag as ReceiverBox;
            if (box == null) return;
            box.IsExpanded = !box.IsExpanded;

            if (!box.IsExpanded && CreateChildHandles)
            {
                TryRemoveControl(((string)box.Address).GetSubtitleLabel());
                box.Resources.ForEach(r =>
                {
                    // Status and date children are looked up only for named resources, while name
                    // and status labels are always looked up.
                    if (r.Name != null)
                    {
                        TryRemoveControl(((string)box.Address).GetStatusKey(r));
                        TryRemoveControl(((string)box.Address).GetDateLabel(r));
                    }
                    var name = ((string)box.Address).GetNameLabel(r);
                    if (TryGetControl<Control>(name, out var control))
                    {
                        control.Visible = false;
                        Controls.Remove(control);
                    }
                    name = ((string)box.Address).GetStatusLabel(r);
                    if (TryGetControl<Control>(name, out control))
                    {
                        control.Visible = false;
                        Controls.Remove(control);
                    }
                });
                if (ShowTimeline)
                {
                    TryRemoveControl(box.GetTimelineKey(false));
                    TryRemoveControl(((string)box.Address).GetTimelineLabel());
                    if (box.IsTimelineExpanded)
                    {
                        box.TimelineInfos.ForEach(info =>
                        {
                            TryRemoveControl(info.GetStatusKey());
                            TryRemoveControl(info.GetStatusValue());
                            TryRemoveControl(info.GetNameLabel());
                            TryRemoveControl(info.GetDateValue());

                            TryRemoveControl(info.GetLocationLabel());
                            TryRemoveControl(info.GetDeviceLabel());
                        });
                    }
                }
            }
            box.Height = CalcBoxHeight(box);
            RecalcBoxPositions();
            RecalcContentSize();
            DirtyControls();
        }
        /// <summary>
        /// Collapsing removes each entry's children, but the header arrow and title stay because
        /// the header remains visible.
        /// </summary>
        private void TimelineExpand_Click(object sender, EventArgs e)
        {
            if (!(sender is Control control) || !(control.Tag is ReceiverBox box)) return;
            box.IsTimelineExpanded = !box.IsTimelineExpanded;
            if (!box.IsTimelineExpanded && CreateChildHandles)
            {
                box.TimelineInfos.ForEach(info =>
                {
                    TryRemoveControl(info.GetStatusKey());
                    TryRemoveControl(info.GetStatusValue());
                    TryRemoveControl(info.GetNameLabel());
                    TryRemoveControl(info.GetDateValue());

                    TryRemoveControl(info.GetLocationLabel());
                    TryRemoveControl(info.GetDeviceLabel());
                });
            }
            box.Height = CalcBoxHeight(box);
            RecalcBoxPositions();
            RecalcContentSize();
            DirtyControls();
        }
        /// <summary>
        /// Reveals the whole timeline. The remeasure that follows no longer needs the button and
        /// removes it through RemoveMoreTimelineButton.
        /// </summary>
        private void TimelineLoadMore_Click(object sender, EventArgs e)
        {
            if (!(sender is Button control) || !(control.Tag is ReceiverBox box)) return;
            box.ShowFullTimeline();
            box.Height = CalcBoxHeight(box);
            RecalcBoxPositions();
            RecalcContentSize();
            DirtyControls();
        }

        #endregion
        /// <summary>
        /// Child controls are cleared before the components container is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearControls();
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Inherit makes the control follow its parent's auto-scale mode. ScaleControl then records
        /// the original font and bounds.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleMode = AutoScaleMode.Inherit;
            Name = "SwpTrackingControl";
            ResumeLayout(false);
        }
    }
}
