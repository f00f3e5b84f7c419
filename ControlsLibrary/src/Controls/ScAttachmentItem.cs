/*
 * Builds a tool-strip item that hosts a private ToolStrip holding two buttons: a main button that
 * paints an image plus a name line and a smaller description line, and a narrow arrow button. The
 * outer item's properties forward to the inner buttons, which are found by name in the strip's
 * Items. Each change that affects layout ends in OnSizeChanged, which recomputes the main button's
 * size, matches the arrow's height to it and resizes the host. Clicks on the inner buttons are
 * re-raised as the item's own Click, DoubleClick and DropDown events, and a custom renderer draws
 * the strip's border from Checked, CheckedColor and BorderColor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace ControlsLibrary.Controls
{
	[ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ToolStrip | ToolStripItemDesignerAvailability.StatusStrip)]
	public class ScAttachmentItem : ScAttachmentHost
	{
		/// <summary>
		/// Names given to the two inner buttons in CreateControlInstance; the properties look the
		/// buttons up in the strip's Items by these keys.
		/// </summary>
		private const string KEY_BUTTON = "btnMain";
		private const string KEY_DROPDN = "ddnMain";
		private const string ICON_DROPDN = "arrow_down";
		/// <summary>
		/// Padding strings parsed by the ParsePadding extension; the dropdown padding is parsed
		/// again and scaled whenever ScaleFactor changes.
		/// </summary>
		private const string DEF_BTN_MARGING = "4, 4, 0, 0";
		private const string DEF_DDN_PADDING = "2, 0, 2, 0";
		private const int BTN_MAX_WIDTH = 256;
		private const int BTN_MIN_PADDING = 2;
		/// <summary>
		/// Both paddings equal 8 - 2 = 6; C# allows a constant to depend on one declared below it.
		/// </summary>
		private const int BTN_IMG_LEFT_PADDING = BTN_IMG_ORIG_SIZE - BTN_MIN_PADDING;
		private const int BTN_IMG_TOP_PADDING = BTN_IMG_ORIG_SIZE - BTN_MIN_PADDING;
		private const int BTN_IMG_ORIG_SIZE = 8;

		/// <summary>
		/// Current scale relative to the unscaled layout; OnScaleFactorChanged divides by the
		/// previous value to get the step ratio.
		/// </summary>
		private float scaleFactor = 1f;

		private bool checkedValue = false;

		public float ScaleFactor
		{
			get
			{
				return scaleFactor;
			}
			set
			{
				// Only a real change reaches OnScaleFactorChanged, which receives the old value so
				// it can scale the image list by new/old.
				if (scaleFactor != value)
				{
					float prevValue = scaleFactor;
					scaleFactor = value;
					OnScaleFactorChanged(prevValue);
				}
			}
		}

		/// <summary>
		/// Hides the inherited Text from callers and the property grid; the main button draws
		/// AttachmentName and AttachmentDescr instead.
		/// </summary>
		[Browsable(false)]
		private new string Text { get; set; }

		[Category("Pridetia")]
		public string AttachmentImageKey
		{
			get
			{
				// Returns null when the key does not resolve to an AttachmentButton.
				return ((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button ? button.ImageKey : null;
			}
			set
			{
				// The key is resolved against the strip's ImageList in OnPaint and UpdateSize when
				// Image is null, so a change also triggers a resize.
				var button = ((ToolStrip)Control).Items[KEY_BUTTON];
				if (button.ImageKey != value)
				{
					button.ImageKey = value;
					button.Invalidate();
					OnSizeChanged();
				}
			}
		}

		[Category("Pridetia")]
		public string AttachmentName
		{
			get
			{
				return ((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button ? button.AttachmentName : null;
			}
			set
			{
				// Name, description and image all feed UpdateSize, so these setters end with
				// OnSizeChanged; the DescrFont and DescrColor setters below only repaint the
				// button.
				if (((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button && button.AttachmentName != value)
				{
					button.AttachmentName = value;
					button.Invalidate();
					OnSizeChanged();
				}
			}
		}

		[Category("Pridetia")]
		public string AttachmentDescr
		{
			get
			{
				return ((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button ? button.AttachmentDescr : null;
			}
			set
			{
				if (((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button && button.AttachmentDescr != value)
				{
					button.AttachmentDescr = value;
					button.Invalidate();
					OnSizeChanged();
				}
			}
		}

		[Category("Pridetia")]
		public bool Checked
		{
			get
			{
				return checkedValue;
			}
			set
			{
				if (checkedValue != value)
				{
					// The flag is stored even when the button is missing; the renderer reads it to
					// pick CheckedColor for the border, and Invalidate on the host repaints that
					// border.
					checkedValue = value;
					if (((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button)
					{
						OnSizeChanged();
						button.Invalidate();
						Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Border color used by the renderer while Checked is true.
		/// </summary>
		[Category("Pridetia")]
		public Color CheckedColor { get; set; }

		[Category("Pridetia")]
		public Font DescrFont
		{
			get
			{
				return ((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button ? button.DescrFont : null;
			}
			set
			{
				if (((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button && button.DescrFont != value)
				{
					button.DescrFont = value;
					button.Invalidate();
				}
			}
		}

		[Category("Pridetia")]
		[DefaultValue(typeof(Color), "WindowText")]
		public Color DescrColor
		{
			get
			{
				return ((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button ? button.DescrColor : Color.Empty;
			}
			set
			{
				if (((ToolStrip)Control).Items[KEY_BUTTON] is AttachmentButton button && button.DescrColor != value)
				{
					button.DescrColor = value;
					button.Invalidate();
				}
			}
		}

		[Category("Pridetia")]
		public Color BorderColor { get; set; } = Color.Empty;

		[Category("Pridetia")]
		public bool DropDownEnabled
		{
			get
			{
				// The arrow button starts disabled, so DropDown can only be raised, by the arrow
				// or by a right click on the main button, after this is set to true.
				return ((ToolStrip)Control).Items[KEY_DROPDN].Enabled;
			}
			set
			{
				var item = ((ToolStrip)Control).Items[KEY_DROPDN];
				if (item.Enabled != value)
				{
					item.Enabled = value;
					item.Invalidate();
				}
			}
		}

		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				if (base.ForeColor != value)
				{
					// Copies the color to both inner buttons because each keeps its own ForeColor.
					base.ForeColor = value;
					((ToolStrip)Control).Items[KEY_BUTTON].ForeColor = value;
					((ToolStrip)Control).Items[KEY_DROPDN].ForeColor = value;
				}
			}
		}

		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				if (base.BackColor != value)
				{
					base.BackColor = value;
					((ToolStrip)Control).Items[KEY_BUTTON].BackColor = value;
					((ToolStrip)Control).Items[KEY_DROPDN].BackColor = value;
				}
			}
		}

		[Category("Pridetia")]
		public event EventHandler Click;

		[Category("Pridetia")]
		public event EventHandler DoubleClick;

		[Category("Pridetia")]
		public event EventHandler DropDown;

		/// <summary>
		/// CreateControlInstance is static because the strip must exist before the base constructor
		/// runs, when no instance members are usable.
		/// </summary>
		public ScAttachmentItem()
			: base(CreateControlInstance())
		{
			InitControl();
		}

		public ScAttachmentItem(System.ComponentModel.IContainer container)
			: this()
		{
			// Registers with the container so it is disposed along with it.
			container.Add(this);
		}

		private void InitControl()
		{
			var control = (ToolStrip)Control;
			var button = control.Items[KEY_BUTTON];
			// Inner events are hooked here and unhooked in Dispose; each handler re-raises with
			// this item as sender.
			button.Click += MainBtn_Click;
			button.DoubleClick += MainBtn_DoubleClick;
			button.MouseUp += MainBtn_MouseUp;

			control.Items[KEY_DROPDN].Click += MainDnb_DropDown;
			// The renderer keeps a reference to this item to read Checked and the border colors
			// when painting.
			control.Renderer = new AttachmentItemRenderer(this);
			Margin = DEF_BTN_MARGING.ParsePadding();
		}

		protected override void Dispose(bool disposing)
		{
			// The IsDisposed check keeps a second Dispose from unhooking again; a key that no
			// longer resolves yields null, hence the null checks.
			if (disposing && !IsDisposed)
			{
				var button = ((ToolStrip)Control).Items[KEY_BUTTON];
				if (button != null)
				{
					button.Click -= MainBtn_Click;
					button.DoubleClick -= MainBtn_DoubleClick;
					button.MouseUp -= MainBtn_MouseUp;
				}

				var dropButton = ((ToolStrip)Control).Items[KEY_DROPDN];
				if (dropButton != null)
				{
					dropButton.Click -= MainDnb_DropDown;
				}
			}
			base.Dispose(disposing);
		}

		private static Control CreateControlInstance()
		{
			var button = new AttachmentButton
			{
				Name = KEY_BUTTON
			};

			// The arrow image is resized to 8×8 here, at scale 1; OnScaleFactorChanged rebuilds it
			// for other factors.
			var dropImgSize = new SizeF(BTN_IMG_ORIG_SIZE, BTN_IMG_ORIG_SIZE);
			var dropdnButton = new AttachmentDropdown
			{
				Name = KEY_DROPDN,
				Image = Properties.Resources.arrow_down.GetScaled(dropImgSize, InterpolationMode.Bicubic)
			};
			dropdnButton.Padding = DEF_DDN_PADDING.ParsePadding();
			// Zero margin and padding and a hidden grip leave no space around the two buttons.
			var strip = new ToolStrip
			{
				Margin = new Padding(0),
				Padding = new Padding(0),
				GripStyle = ToolStripGripStyle.Hidden,
				Items =
				{
					button,
					dropdnButton
				}
			};
			return strip;
		}

		protected virtual void OnScaleFactorChanged(float prevFactor)
		{
			var control = (ToolStrip)Control;
			if (control.ImageList != null)
			{
				// Scales the list by the step ratio, e.g. going from 1.0 to 1.5 passes 1.5, so
				// repeated changes compound from the current size.
				var imageSize = control.ImageList.ImageSize.Scaled(ScaleFactor / prevFactor);
				control.ImageList.ImageSize = imageSize;
				control.ImageScalingSize = imageSize;
			}

			var dropdnButton = ((ToolStrip)Control).Items[KEY_DROPDN] as AttachmentDropdown;
			// The arrow is rebuilt from the 8×8 base times the absolute factor, e.g. 8 × 1.5 = 12,
			// so it does not compound.
			var ddImgSize = new Size(BTN_IMG_ORIG_SIZE, BTN_IMG_ORIG_SIZE).Scaled(ScaleFactor);
			dropdnButton.Image = Properties.Resources.arrow_down.GetScaled(ddImgSize, InterpolationMode.Bicubic);
			dropdnButton.Padding = DEF_DDN_PADDING.ParsePadding().Scaled(ScaleFactor);
			// Clears the cached preferred width so it is recomputed from the new image and
			// padding.
			dropdnButton.InvalidateSize();

			OnSizeChanged();
		}

		/// <summary>
		/// A directly set Image takes precedence over AttachmentImageKey when the button paints and
		/// measures.
		/// </summary>
		public void SetImage(Image image)
		{
			var item = ((ToolStrip)Control).Items[KEY_BUTTON];
			item.Image = image;
			item.Invalidate();
			OnSizeChanged();
		}


		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);
			((ToolStrip)Control).Items[KEY_BUTTON].ForeColor = ForeColor;
		}

		private void MainBtn_Click(object sender, EventArgs e)
		{
			Click?.Invoke(this, e);
		}

		private void MainBtn_DoubleClick(object sender, EventArgs e)
		{
			DoubleClick?.Invoke(this, e);
		}

		private void MainBtn_MouseUp(object sender, MouseEventArgs e)
		{
			// A right click on the main button opens the drop-down too, but only while the arrow
			// button is enabled.
			if (e.Button == MouseButtons.Right && DropDownEnabled)
			{
				DropDown?.Invoke(this, e);
			}
		}

		private void MainDnb_DropDown(object sender, EventArgs e)
		{
			DropDown?.Invoke(this, e);
		}

		/// <summary>
		/// Order matters: UpdateSize sets the button's Width and Height first, the arrow then takes
		/// the button's height, and the host is sized from both widths and that height.
		/// </summary>
		private void OnSizeChanged()
		{
			var btn = ((ToolStrip)Control).Items[KEY_BUTTON] as AttachmentButton;
			var ddn = ((ToolStrip)Control).Items[KEY_DROPDN];
			btn.UpdateSize();
			var btnSize = btn.GetPreferredSize(Size.Empty);
			var dbnSize = ddn.GetPreferredSize(Size.Empty);
			ddn.Height = btnSize.Height;

			var size = GetPreferredSize(new Size(btnSize.Width + dbnSize.Width, btnSize.Height));
			Size = size;
		}

		/// <summary>
		/// Non-autosized button that draws its own image and two text lines; its base text stays
		/// empty so standard text is not drawn over them.
		/// </summary>
		private class AttachmentButton : ToolStripButton
		{
			private bool AutoSize { get; set; }

			private new string Text { get; set; }

			public string AttachmentName { get; set; }

			public string AttachmentDescr { get; set; }

			public Font DescrFont { get; set; }

			public Color DescrColor { get; set; }

			public AttachmentButton()
			{
				// AutoSize off keeps the Width and Height assigned in UpdateSize.
				base.AutoSize = false;
				base.Text = string.Empty;
				ImageAlign = ContentAlignment.MiddleLeft;
				Margin = new Padding(0);
				Padding = new Padding(0);
				DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
				ImageScaling = ToolStripItemImageScaling.SizeToFit;
				DoubleClickEnabled = true;
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				// Without an owner there is no strip to resolve the image key against, so only the
				// base painting is done.
				if (Owner == null)
				{
					return;
				}

				var leftPadding = BTN_IMG_LEFT_PADDING;
				var topPadding = BTN_IMG_TOP_PADDING;
				var textLeftMargin = leftPadding;
				var area = Bounds;
				var ownerControl = (ToolStrip)Owner.Parent;
				// Uses Image first, then the key in the parent strip's ImageList.
				var image = Image ?? ownerControl?.ImageList?.Images[ImageKey];
				if (image != null)
				{
					// Text starts after the image plus a 2-pixel gap, e.g. 6 + 16 + 2 = 24 for a
					// 16-pixel image, using the left padding before the adjustment below.
					textLeftMargin = leftPadding + image.Width + BTN_MIN_PADDING;
				}
				if (image != null)
				{
					// Left padding shrinks only when the image does not fit beside the default 6,
					// and never below 2.
					if (image.Width > area.Width - leftPadding)
					{
						leftPadding = area.Width - image.Width;
						if (leftPadding < BTN_MIN_PADDING)
						{
							leftPadding = BTN_MIN_PADDING;
						}
					}
					// With a 32-pixel area, a 16-pixel image fits within 32 - 12 = 20 and is
					// centred at (32 - 16) / 2 = 8; a 24-pixel image does not fit and gets (32 -
					// 24) / 2 = 4, clamped to at least 2.
					if (image.Height > area.Height - 2 * topPadding)
					{
						topPadding = (area.Height - image.Height) / 2;
						if (topPadding < BTN_MIN_PADDING)
						{
							topPadding = BTN_MIN_PADDING;
						}
					}
					else
					{
						topPadding = (area.Height - image.Height) / 2;
					}
					Rectangle imgRect = new Rectangle(new Point(leftPadding, topPadding), image.Size);
					e.Graphics.DrawImageUnscaledAndClipped(image, Rectangle.Intersect(imgRect, Bounds));
				}
				// The text area loses 4 pixels of width and 2 of height; its upper half holds the
				// bottom-aligned name and its lower half the description.
				var txtArea = new Rectangle(area.Location, new Size(area.Width - BTN_MIN_PADDING * 2, area.Height - BTN_MIN_PADDING));

				var nameRect = new Rectangle(textLeftMargin, BTN_MIN_PADDING, txtArea.Width, txtArea.Height / 2);
				var descRect = new Rectangle(textLeftMargin, txtArea.Height / 2 + BTN_MIN_PADDING, txtArea.Width, txtArea.Height / 2);

				var nameDisplayArea = Rectangle.Intersect(nameRect, txtArea);
				// Each line passes through DefinePreferredText with its font and rectangle before
				// TextRenderer draws it.
				var aName = e.Graphics.DefinePreferredText(Font, AttachmentName, nameDisplayArea);
				TextRenderer.DrawText(e.Graphics, aName, Font, nameDisplayArea, ForeColor, TextFormatFlags.Bottom);

				var descrDisplayArea = Rectangle.Intersect(descRect, txtArea);
				var aDesc = e.Graphics.DefinePreferredText(DescrFont ?? Font, AttachmentDescr, descrDisplayArea);
				// DescrFont and DescrColor fall back to the button's Font and ForeColor when
				// unset.
				TextRenderer.DrawText(e.Graphics, aDesc, DescrFont ?? Font, descrDisplayArea, DescrColor.IsEmpty ? ForeColor : DescrColor, TextFormatFlags.Default);
			}

			/// <summary>
			/// Computes the button size from the image and both text lines so OnSizeChanged can
			/// read it.
			/// </summary>
			internal void UpdateSize()
			{
				if (Owner == null)
				{
					return;
				}

				int leftPadding = BTN_IMG_LEFT_PADDING;
				int topPadding = BTN_IMG_TOP_PADDING;
				var ownerControl = (ToolStrip)Owner.Parent;
				var image = Image ?? ownerControl?.ImageList?.Images[ImageKey];
				if (image != null)
				{
					// For a 16-pixel image the width starts at 6 + 16 + 2 = 24 and the height at 6
					// + 16 + 2 = 24.
					leftPadding += image.Width + BTN_MIN_PADDING;
					topPadding += image.Height + BTN_MIN_PADDING;
				}

				using (Graphics g = Graphics.FromHwnd(Owner.Handle))
				{
					var nameSize = g.MeasureString(AttachmentName, Font);
					var descrSize = g.MeasureString(AttachmentDescr, DescrFont ?? Font);
					// Continuing, a 100-pixel name and 80-pixel description add max(106, 86) + 4 =
					// 110 for a width of 134; 15- and 13-pixel line heights give max(24, 32) = 32.
					leftPadding += (int)Math.Max(nameSize.Width + BTN_IMG_LEFT_PADDING, descrSize.Width + BTN_IMG_LEFT_PADDING)
						+ BTN_MIN_PADDING * 2;//left and right paddings
					topPadding = (int)Math.Max(topPadding, nameSize.Height + descrSize.Height + BTN_MIN_PADDING * 2);//top and bottom paddings
				}

				// Width is capped at 256; height has no cap.
				if (leftPadding > BTN_MAX_WIDTH)
				{
					leftPadding = BTN_MAX_WIDTH;
				}
				Width = leftPadding;
				Height = topPadding;
				Invalidate();
			}
		}

		private class AttachmentDropdown : ToolStripButton
		{
			/// <summary>
			/// Cached preferred size; InvalidateSize must clear it after the image or padding
			/// changes.
			/// </summary>
			private Size? preferredSize = null;

			public AttachmentDropdown()
			{
				ImageAlign = ContentAlignment.MiddleCenter;
				Margin = new Padding(0);
				ImageScaling = ToolStripItemImageScaling.None;
				// Starts disabled; DropDownEnabled turns it on.
				Enabled = false;
			}

			public void InvalidateSize()
			{
				preferredSize = null;
				Invalidate();
			}

			public override Size GetPreferredSize(Size constrainingSize)
			{
				if (preferredSize.HasValue)
				{
					return (Size)preferredSize;
				}
				var z = base.GetPreferredSize(constrainingSize);
				// Width is image plus horizontal padding, e.g. 8 + 2 + 2 = 12 for the unscaled
				// arrow with 2 pixels each side, or 8 plus padding when there is no image; height
				// comes from the base calculation.
				z.Width = (Image?.Width ?? BTN_IMG_ORIG_SIZE) + Padding.Horizontal;
				preferredSize = z;
				return z;
			}
		}

		private class AttachmentItemRenderer : ToolStripSystemRenderer
		{
			private ScAttachmentItem item;
			internal AttachmentItemRenderer(ScAttachmentItem item)
			{
				this.item = item;
			}

			protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
			{
				// Shrinks width and height by one so the right and bottom border lines fall inside
				// the bounds.
				var rect = e.AffectedBounds;
				rect.Width--;
				rect.Height--;
				// Checked wins over BorderColor; with neither set, the system border is drawn.
				if (item.Checked)
				{
					ControlPaint.DrawBorder(e.Graphics, rect, item.CheckedColor, ButtonBorderStyle.Solid);
				}
				else if (item.BorderColor == Color.Empty)
				{
					base.OnRenderToolStripBorder(e);
				}
				else
				{
					ControlPaint.DrawBorder(e.Graphics, rect, item.BorderColor, ButtonBorderStyle.Solid);
				}
			}
		}
	}
}
