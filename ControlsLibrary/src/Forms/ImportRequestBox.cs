/*
 * Builds a fixed dialog in code: a path label above a right-aligned OK and Cancel row, stacked by
 * a top-down flow panel, with the form growing and shrinking to fit. SavedPath reads and writes
 * the label text. The buttons' DialogResult values close the form with OK or Cancel, and Enter and
 * Escape reach them through AcceptButton and CancelButton.
 */
using System.Drawing;
using System.Windows.Forms;

using ControlsLibrary.Controls;
using ControlsLibrary.Scalables;

namespace ControlsLibrary.Forms
{
    /// <summary>
    /// Asks whether a file may be saved at SavedPath; OK confirms, Cancel or closing declines.
    /// </summary>
    public class ImportRequestBox : ScScalableForm
    {
        private readonly Label lblPath;

        public string SavedPath
        {
            get { return lblPath.Text; }
            set { lblPath.Text = value; }
        }

        public ImportRequestBox()
        {
            var btnOk = new SwpAccentButton { Text = "OK", DialogResult = DialogResult.OK };
            var btnCancel = new SwpRegularButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // A maximum width of 400 with height 0 wraps long paths at 400 px while the height
            // stays unlimited.
            lblPath = new Label { AutoSize = true, MaximumSize = new Size(400, 0), Margin = new Padding(4, 4, 4, 12), UseMnemonic = false };
            var buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right, FlowDirection = FlowDirection.RightToLeft };
            // The right-to-left flow puts Cancel, added first, at the far right with OK to its
            // left.
            buttons.Controls.AddRange(new Control[] { btnCancel, btnOk });
            var layout = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            layout.Controls.AddRange(new Control[] { lblPath, buttons });

            // The colours and font are read from SettingsManager once, here, so later changes to
            // the settings do not reach an open dialog.
            Text = SettingsManager.ProductName;
            BackColor = SettingsManager.Clr_Theme_Background;
            ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            Font = SettingsManager.Font_Base;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            Controls.Add(layout);
        }

        protected override void OnScaleFactorChanged(float prevScale)
        {
            this.SetScaled(ScaleFactor, prevScale);
        }
    }
}
