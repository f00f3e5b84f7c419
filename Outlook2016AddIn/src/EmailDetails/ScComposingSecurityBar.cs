/*
 * Hosts a security bar in an Outlook compose task pane that shows the message's crypto mode and
 * lets the user choose Secured or Unprotected through two link labels, raising ModeChanged
 * whenever the mode changes. Warnings and errors go into a second row (imgInfo plus txtInfo), so
 * the bar switches between a Single and a Double height. AdjustHeight flags a resize, and
 * ApplyResize sets the task pane height from the content height plus a HeaderSize measured on the
 * first resize. Upload status and mode changes are marshalled to the UI thread or deferred. The
 * paint handler underlines the chosen link or draws a progress line.
 */
namespace Outlook2016AddIn.EmailDetails
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using ClientTypes;
	using ControlsLibrary.Controls;
	using ControlsLibrary.Interfaces;
	using ControlsLibrary.Scalables;
	using Helpers;
	using Microsoft.Office.Tools;
	using Outlook2016AddIn.Properties;
	using Utils;
	using static ControlsLibrary.CommonTypes;
	using static Helpers.MessageHelper;
	using static Utils.CommonExtensions;
	using static Utils.SettingsManager;
	using static ClientTypes.TypesExt;

	public partial class ScComposingSecurityBar: ScScalableUserControl, IBasePane
	{
		/// <summary>
		/// Unscaled pixel values; Delta, DeltaLeft and LineHeight scale them by ScaleFactor through
		/// GetScaled.
		/// </summary>
		private const int     DELTA = 4;
		private const int     DELTA_LEFT = 8;
		private const int     LINE_HEIGHT = 20;

		/// <summary>
		/// Holds whatever SetWarning stored for the shown warning (a message or an error code), or
		/// null when none is shown; while it is non-null, ShowInfo leaves the bar untouched.
		/// </summary>
		private object                   currentWarning;
		/// <summary>
		/// AdjustHeight returns early when asked for the height already held, so only real
		/// Single/Double switches hide or show the info row.
		/// </summary>
		private HeightEnum               currentHeight = HeightEnum.Single;
		private SecureModeEnum           secureMode;
		private UploadProcessing         uploadProcessing;

		/// <summary>
		/// applyResizeRequested is set by AdjustHeight, OnVisibleChanged and the first OnResize,
		/// and is consumed by ApplyResize. resizeApplying stops the OnResize fired by ApplyResize's
		/// own height changes from starting a nested resize.
		/// </summary>
		private bool      applyResizeRequested;
		private bool      resizeApplying;
		/// <summary>
		/// Flips on each OnCustomDesigner call, so the pane height alternates between +1 and -1 and
		/// forces a relayout without drifting.
		/// </summary>
		private bool      increaseOnDesigne;
		private bool      isDisposed;

		public event EventHandler<EventArgs<SecureModeEnum>> ModeChanged;

		public ScComposingSecurityBar()
		{
			InitializeComponent();

			InitValues();

			// These layouts are left suspended; the first OnResize that finds a CustomTaskPane
			// with HeaderSize still empty resumes this control's layout.
			pnlActions.SuspendLayout();
			SuspendLayout();

			OnCustomDesigner();
			// Called with no arguments, as ClearError does, so the bar starts with no warning
			// shown.
			SetWarning();
		}
		private void      InitValues()
		{
			Font = Font_Base.Scaled(ScaleFactor);
		}

		protected override void Dispose(bool disposing)
		{
			// Guarded so a second call, including one from the finalizer after an explicit
			// Dispose, does nothing.
			if (isDisposed)
				return;

			if (disposing)
			{
				// Collapses to Single before teardown; AdjustHeight does nothing if the bar is
				// hidden or already Single.
				AdjustHeight(HeightEnum.Single);

				components?.Dispose();
				components = null;
				CustomTaskPane = null;
			}

			base.Dispose(disposing);
			isDisposed = true;
		}
		~ScComposingSecurityBar()
		{
			Dispose(false);
		}

		private int       Delta
		{
			get { return GetScaled(DELTA); }
		}
		private int       DeltaLeft
		{
			get { return GetScaled(DELTA_LEFT); }
		}
		private int       LineHeight
		{
			get { return GetScaled(LINE_HEIGHT); }
		}

		/// <summary>
		/// Difference between the task pane size and this control's size, measured once; Size.Empty
		/// means it has not been measured yet. ApplyResize and OnResize add or subtract it to
		/// convert between pane and content sizes.
		/// </summary>
		private Size      HeaderSize { get; set; }

		public virtual bool CloseOnCancel
		{
			get { return false; }
		}
		bool              IBasePane.HoldHiddenAlive
		{
			get { return true; }
		}
		void              IBasePane.SetFocusDefault()
		{
		}
		bool              IBasePane.IsDisposed
		{
			get { return base.IsDisposed; }
		}
		public CustomTaskPane CustomTaskPane { get; set; }
		string            IBasePane.Title
		{
			get { return ThisAddIn.ProductName; }
		}
		public SecureModeEnum CryptoMode
		{
			get { return secureMode; }
			set
			{
				// Assigning the current value raises nothing, which is why btnSecure_LinkClicked
				// raises ModeChanged itself when the mode is already Secured.
				if (secureMode != value)
				{
					secureMode = value;
					OnCryptoModeChanged();
				}
			}
		}

		#region Design

		internal void     DisableUnprotectMode()
		{
			btnUnproteced.Enabled = false;
		}
		void              IPane.CustomDesigner()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(delegate { ((IPane)this).CustomDesigner(); }));
				return;
			}

			// Layout and drawing are suspended around the re-theme and resumed in finally, even if
			// OnCustomDesigner throws.
			try
			{
				SuspendLayout();
				this.SuspendDrawing();

				OnCustomDesigner();
			}
			finally
			{
				ResumeLayout();
				this.ResumeDrawing();
			}
		}
		protected virtual void OnCustomDesigner()
		{
			BackColor = Clr_Theme_Background;
			ForeColor = Clr_Theme_Text_Primary;

			// Re-theming drops any visible warning.
			if (imgInfo.Visible)
				ClearError();

			tlpStructure.Padding = new Padding(Delta, 0, Delta, 0);

			imgState.Margin = new Padding(0, Delta, 0, 0);
			lblState.Padding = new Padding(0, Delta - GetScaled(0.6f), 0, 0);
			btnSecure.Padding = new Padding(0, Delta, 0, Delta);
			btnUnproteced.Padding = new Padding(0, Delta, 0, Delta);

			// Icons are sized from the label's height; for example, a 20 px label with Delta 4
			// gives 16×16 icons.
			int               infoSize = (lblState.Height - Delta);

			imgInfo.Size = new Size(infoSize, infoSize);
			imgState.Size = new Size(infoSize, infoSize);

			// Each link starts DeltaLeft + Delta/2 past the previous element; for example, at
			// scale 1 with lblState 100 px wide, btnSecure.Left = 100 + 8 + 2 = 110.
			btnSecure.Left = lblState.Width + DeltaLeft + Delta / 2;
			btnUnproteced.Left = btnSecure.Left + btnSecure.Width + DeltaLeft + Delta / 2;

			btnSecure.LinkColor = Clr_Theme_Text_Header;
			btnUnproteced.LinkColor = Clr_Theme_Text_Header;

			txtInfo.Margin = new Padding(Delta, Delta, 0, 0);
			txtInfo.BackColor = BackColor;
			txtInfo.ForeColor = Clr_Theme_Text_Primary;
			txtInfo.MinimumSize = new Size(0, infoSize);

			ShowStateIcon();

			if (CustomTaskPane != null)
			{
				increaseOnDesigne = !increaseOnDesigne;
				if (increaseOnDesigne)
					CustomTaskPane.Height++;
				else
					CustomTaskPane.Height--;
			}

			// pnlActions ends DeltaLeft past the last link, and its height is the action-row
			// height that ApplyResize adds to the pane height.
			pnlActions.Width = btnUnproteced.Right + DeltaLeft;
			pnlActions.Height = btnUnproteced.Height;
		}
		protected override void OnScaleFactorChanged(float prevScale)
		{
			base.OnScaleFactorChanged(prevScale);

			ControlsLibrary.CommonTypes.SetScaled(this, ScaleFactor, prevScale);
		}

		/// <summary>
		/// The deferred delegate reads the field when it runs, so it shows the latest processing
		/// stored. It then invalidates so the Sending progress line is redrawn.
		/// </summary>
		internal void     Uploading(UploadProcessing processing)
		{
			uploadProcessing = processing;

			this.DeferredInvoke(
				components,
				delegate
				{
					ShowInfo(uploadProcessing.StatusAsInfo());
					Invalidate();
				},
				10);

		}
		internal void     WarningUpdated(string message, params object[] args)
		{
			this.DeferredInvoke(
				components,
				delegate
				{
					SetWarning(message, args);
				},
				100);
		}
		internal void     SetWarning(string message, params object[] args)
		{
			// A repeat of the shown message is ignored, except the success resource string, which
			// always passes through.
			if (message == (string)currentWarning && message != ResultsEnum.Res_Success.ToResource())
				return;

			// The message is put first so the params overload sees it as args[0], with its format
			// arguments after it.
			List<object>      arguments = new List<object>{ message };
			arguments.AddRange(args);

			SetWarning(arguments.ToArray());
		}
		internal void     SetError(IResult result)
		{
			SetWarning(result.ErrorCode, result.Arguments);
		}
		internal void     ClearError()
		{
			if (currentWarning != null)
				SetWarning(); //Clear
		}
		#endregion

		#region Events
		protected override void     OnBackColorChanged(EventArgs e)
		{
			// Keeps the info text's background in step with the bar, because ShowStateIcon
			// switches BackColor between the secured and theme colours; the null check covers
			// calls made before txtInfo exists.
			if (txtInfo != null && txtInfo.BackColor != BackColor)
				txtInfo.BackColor = BackColor;

			base.OnBackColorChanged(e);
		}
		protected override void     OnVisibleChanged(EventArgs e)
		{
			// Deferred on a child's handle: a control holds one pending deferred action, and the bar's own one may be
			// the controller's switch from Decrypting to Secured, which a window being shown must not cancel.
			if (Visible)
				pnlActions.DeferredInvoke(() =>
					{
						// Allows growing, so the pane is set to the content height even when it is
						// currently smaller.
						applyResizeRequested = true;
						ApplyResize(true);
					}, 0);

			base.OnVisibleChanged(e);
		}
		private void                pnlActions_Paint(object sender, PaintEventArgs e)
		{
			// Pen width is three quarters of Delta (Delta 4 gives 3 px), with the accent colour in
			// Secured mode. Secured and Unprotected underline their link; Sending draws a line
			// from Left across Width × upload percent (for example, 400 px at 25% ends at x =
			// 100); other modes not listed return without drawing.
			int           CORRECT = Delta;
			int           penWidth = (int)(CORRECT * 0.75);
			Pen           pen = null;

			using (pen = new Pen(Clr_Theme_Text_Header, penWidth))
			{
				if (CryptoMode == SecureModeEnum.Secured)
				{
					pen.Dispose();
					pen = new Pen(Clr_Text_Btn_Accent, penWidth);
				}

				PointF          start, end;

				switch (CryptoMode)
				{
				case SecureModeEnum.Secured:
					start = new PointF(btnSecure.Left, btnSecure.Bottom - CORRECT);
					end = new PointF(start.X + btnSecure.Width, start.Y);
					break;
				case SecureModeEnum.Unprotected:
					start = new PointF(btnUnproteced.Left, btnUnproteced.Bottom - CORRECT);
					end = new PointF(start.X + btnUnproteced.Width, start.Y);
					break;
				case SecureModeEnum.Decrypting:
					start = new PointF(Left, btnUnproteced.Bottom + pen.Width);
					end = new PointF((float)(Width * default(DownloadProcessing?).AsPercent()), start.Y);
					break;
				case SecureModeEnum.Sending:
					start = new PointF(Left, btnUnproteced.Bottom + pen.Width);
					end = new PointF((float)(Width * uploadProcessing.AsPercent()), start.Y);
					break;
				default:
					return;
				}

				e.Graphics.DrawLine(pen, start, end);
			}
		}

		protected override void     OnResize(EventArgs e)
		{
			// On the first resize with a pane it records HeaderSize, requests a resize and resumes
			// the layouts left suspended by the constructor. Afterwards, on each axis where
			// tlpStructure differs from the pane size minus the header, the control and
			// tlpStructure are set to that size, so the content follows the pane when the user
			// resizes it.
			Microsoft.Office.Tools.CustomTaskPane cPane = CustomTaskPane;
			if (cPane != null && HeaderSize == Size.Empty)
			{
				HeaderSize = new Size(cPane.Width - Width, cPane.Height - Height);
				applyResizeRequested = true;

				tlpStructure.ResumeLayout(false);
				ResumeLayout(false);
			}

			// tlpStructure is fitted to the client area only when a resize was actually applied.
			if (ApplyResize())
				tlpStructure.Size = ClientSize;

			if (cPane != null)
			{
				if (tlpStructure.Height != cPane.Height - HeaderSize.Height)
				{
					Height = cPane.Height - HeaderSize.Height;
					tlpStructure.Height = cPane.Height - HeaderSize.Height;
				}
			}

			if (cPane != null)
			{
				if (tlpStructure.Width != cPane.Width - HeaderSize.Width)
				{
					Width = cPane.Width - HeaderSize.Width;
					tlpStructure.Width = cPane.Width - HeaderSize.Width;
				}
			}

			base.OnResize(e);
		}

		private void txtInfo_LinkClicked(object sender, LinkClickedEventArgs e)
		{
			// The link text is passed to the shell, which opens it with the associated handler.
			System.Diagnostics.Process.Start(e.LinkText);
		}
		private void btnSecure_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ClearError();

			// Clicking Secure while already Secured re-raises ModeChanged with the current mode,
			// since the setter ignores an unchanged value.
			if (CryptoMode == SecureModeEnum.Secured)
				ModeChanged?.Invoke(this, CryptoMode.Create());
			else
				CryptoMode = SecureModeEnum.Secured;
		}
		private void btnUnproteced_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			ClearError();

			CryptoMode = SecureModeEnum.Unprotected;
		}
		#endregion

		private int       GetScaled(float value)
		{
			// Math.Round uses banker's rounding, so a scaled value of 6.5 becomes 6.
			return (int)Math.Round(ControlsLibrary.CommonTypes.Scaled(value, ScaleFactor));
		}

		/// <summary>
		/// Returns false without doing anything if there is no pane, no pending request, or a
		/// resize already in progress; otherwise it returns true even when no height changes.
		/// </summary>
		private bool      ApplyResize(bool isGrowRequired = false)
		{
			Microsoft.Office.Tools.CustomTaskPane cPane = CustomTaskPane;
			if ((cPane == null) || !applyResizeRequested || resizeApplying)
				return false;

			// Both flags are set before any heights change, so the OnResize triggered below sees
			// resizeApplying and skips the nested ApplyResize.
			applyResizeRequested = false;
			resizeApplying = true;

			// The target pane height is the header, plus tlpStructure's vertical margin and
			// padding, plus LineHeight + Delta when the info row shows, plus the action row. For
			// example, with header 30, no margins, the info row shown at scale 1 and a 28 px
			// action row: 30 + 24 + 28 = 82.
			int       orgPaneHeight = HeaderSize.Height +
							tlpStructure.Margin.Vertical + tlpStructure.Padding.Vertical;
			if (imgInfo.Visible)
				orgPaneHeight += LineHeight + Delta;

			orgPaneHeight += pnlActions.Height;

			switch (currentHeight)
			{
			case HeightEnum.Single:
				// In Single, the pane only shrinks down to the target, unless growth is requested.
				if ((cPane.Height > orgPaneHeight) || isGrowRequired)
				{
					cPane.Height = orgPaneHeight;
					Height = orgPaneHeight - HeaderSize.Height;
				}
				break;
			case HeightEnum.Double:
				// In Double, the pane may be up to one LineHeight taller than the target, for
				// wrapped text; outside that range it is reset to the target.
				if ((cPane.Height < orgPaneHeight) || (cPane.Height > orgPaneHeight + LineHeight))
				{
					cPane.Height = orgPaneHeight;
					Height = orgPaneHeight - HeaderSize.Height;
				}
				break;
			}

			resizeApplying = false;

			return true;
		}
		private void      ShowInfo(string message)
		{
			if (currentWarning != null)
				return;

			if (string.IsNullOrEmpty(message))
			{
				ShowStateIcon();
				AdjustHeight(HeightEnum.Single);
				return;
			}

			// The links are sent behind the label in z-order, so the status text draws on top
			// where they overlap.
			lblState.ShowText(message);
			imgState.Image = Resources.panel_icon_info;

			btnSecure.SendToBack();
			btnUnproteced.SendToBack();

			AdjustHeight(HeightEnum.Single);
		}
		private void      SetWarning(params object[] args)
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(delegate { SetWarning(args); }));
				return;
			}

			string        message = null;
			IResult       result = null;

			// args[0] may be either an IResult or a message string. An error result stores its
			// code and shows the error; a non-empty string is formatted with the remaining args.
			// Both paths show the warning icon and switch to Double, and anything else clears the
			// warning.
			if (args.Any())
				message = args[0] as string;

			if (args.Any())
				result = args[0] as IResult;

			if (result.IsError())
			{
				currentWarning = result.ErrorCode;
				ShowError(txtInfo, result);
			}
			else if (!string.IsNullOrEmpty(message))
			{
				currentWarning = message;
				ShowText(txtInfo, txtInfo.ForeColor,
						message, args.Skip(1).ToArray());
			}
			else
			{
				currentWarning = null;

				ShowStateIcon();
				imgInfo.Visible = false;
				txtInfo.Visible = false;

				AdjustHeight(HeightEnum.Single);
				return;
			}

			imgInfo.Visible = true;
			imgInfo.Image = Resources.panel_icon_warning;

			AdjustHeight(HeightEnum.Double);
		}
		private void      ShowStateIcon()
		{
			// Any mode whose numeric value is 1 or more gets the accent colours and the secured
			// background. Lower values get theme colours, with the security-off icon for
			// Unprotected and the info icon otherwise.
			if ((int)CryptoMode >= 1)
			{
				imgState.Image = Resources.panel_icon_secure;
				lblState.ForeColor = Clr_Text_Btn_Accent;
				txtInfo.ForeColor = Clr_Text_Btn_Accent;

				btnSecure.LinkColor = Clr_Text_Btn_Accent;
				btnUnproteced.LinkColor = Clr_Text_Btn_Accent;
				ForeColor = Clr_Text_Btn_Accent;
				BackColor = Clr_Secured_Background;
			}
			else
			{
				imgState.Image = CryptoMode == SecureModeEnum.Unprotected
						? Resources.panel_icon_security_off : Resources.panel_icon_info;
				lblState.ForeColor = Clr_Theme_Text_Primary;
				txtInfo.ForeColor = Clr_Theme_Text_Primary;

				btnSecure.LinkColor = Clr_Theme_Text_Header;
				btnUnproteced.LinkColor = Clr_Theme_Text_Header;
				ForeColor = Clr_Theme_Text_Primary;
				BackColor = Clr_Theme_Background;
			}
		}

		private void      OnCryptoModeChanged()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(OnCryptoModeChanged));
				return;
			}

			// Checked after marshalling, because the control may have been disposed while the call
			// waited for the UI thread.
			if (IsDisposed)
				return;

			btnSecure.Visible = true;
			btnUnproteced.Visible = true;

			ShowStateIcon();

			SecureModeEnum    cryptoMode = CryptoMode;
			switch (cryptoMode)
			{
				// Transient modes hide both links and show the mode's text in their place.
				case SecureModeEnum.Connecting:
				case SecureModeEnum.Sending:
				case SecureModeEnum.Encrypting:
				case SecureModeEnum.Decrypting:
					btnSecure.Visible = false;
					btnUnproteced.Visible = false;
					lblState.Text = cryptoMode.AsString();
					break;

				case SecureModeEnum.Unprotected:
				case SecureModeEnum.Secured:
					var resources = new System.ComponentModel.
							ComponentResourceManager(typeof(ScComposingSecurityBar));
	
					// Restores the label's original designer text, which the transient modes
					// overwrote.
					lblState.Text = resources.GetString("lblState.Text");
					break;
			}

			// Drops a pending deferred action, such as a queued upload status, so it cannot
			// overwrite the display for the new mode.
			this.CancelDeferredInvoke(components);
			Refresh();
			Invalidate();

			EventArgs<SecureModeEnum> eventArgs = cryptoMode.Create();
			ModeChanged?.Invoke(this, eventArgs);
		}
		private void      AdjustHeight(HeightEnum newHeightEnum)
		{
			// While hidden, nothing changes and no resize is requested; OnVisibleChanged requests
			// one once the bar is shown.
			if (!Visible || (currentHeight == newHeightEnum))
				return;

			try
			{
				currentHeight = newHeightEnum;

				imgInfo.Visible = currentHeight == HeightEnum.Double;
				txtInfo.Visible = currentHeight == HeightEnum.Double;
				applyResizeRequested = true;

				ApplyResize();
			}
			catch (ObjectDisposedException) { }
		}

		/// <summary>
		/// Single shows only the action row; Double also shows the warning row.
		/// </summary>
		private enum HeightEnum
		{
			Single,
			Double
		}
	}
}
