/*
 * A WinForms card for one attachment that shows its name and size with a delete button, and keeps
 * at most one validation error for it. Both Init overloads pass a name, size and an optional error
 * or message to OnChanged. OnChanged clears the stored ValidationResult, writes the size label,
 * then checks in order for an empty size, a size over the configured limit and, only when neither
 * failed, a restricted extension. The stored result cancels OnValidating, is yielded from
 * IValidatableObject.Validate and is added to the tooltip. The name is refitted to the label width
 * whenever it is set and on every resize.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Helpers;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Outlook2016AddIn.Controls
{
    public class ScAttachmentBox : SwpBorderedControl, IPane, IValidatableObject
    {      
        public ScAttachmentBox()
        {
            InitializeComponent();

            CustomDesigner();
        }


        public event EventHandler DeleteClick;


        [Category("Pridetia")]
        public StealthLink Link { get; private set; }


        [Category("Pridetia")]
        public int Index { get; private set; }


        [Category("Pridetia")]
        public string Name
        {
            get { return name; }
            private set
            {
                name = value;
                UpdateName();
            }
        }


        [Category("Pridetia")]
        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                if (readOnly != value)
                {
                    readOnly = value;

                    OnReadOnlyChanged();
                }
            }
        }


        IEnumerable<ValidationResult> IValidatableObject.Validate(ValidationContext validationContext)
        {
            if (validationResult != null)
            {
                yield return validationResult;
            }
        }


        public void CustomDesigner()
        {
            lblName.Font = SettingsManager.Font_H2Semibold;

			btnDelete.FlatAppearance.MouseOverBackColor = SettingsManager.Clr_Background_Btn_Hover;
			BackColor = SettingsManager.Clr_Theme_ControlBackground;
			BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;			
			ForeColor = SettingsManager.Clr_Theme_Text_Primary;
        }
        

        /// <summary>
        /// A resource that has no error but is recalled gets Err_Recalled as its error. Otherwise
        /// the size line comes from the processing description when one is given, or else from the
        /// resource's own description. An error that already exists is passed on with a null
        /// message, and OnChanged builds the text from the error.
        /// </summary>
        internal void Init(RdResource resource, DownloadProcessing? processing = null)
        {
            Link = resource.Link;
            Index = resource.Index;

            string message = null;
            var error = resource.Error;
            if (!error.IsError())
            {
                if (resource.IsRecalled)
                {
                    error = ResultsEnum.Err_Recalled.CreateError();
                }
                else if (processing != null)
                {
                    message = processing.Value.GetDescription((Decimal)resource.Size);
                }
                else
                {
                    message = resource.GetDescription();
                }
            }
            OnChanged(resource.DisplayText, (Decimal)resource.Size, error, message);     			
        }


        /// <summary>
        /// The path is kept for the tooltip title and the proxy is kept in Tag. No error or message
        /// is passed, so the size label shows the formatted size.
        /// </summary>
        internal void Init(IComposingAttachmentProxy attachment)
        {
            Index = attachment.Index;
            filePath = attachment.PathName;
            Tag = attachment;
            OnChanged(attachment.DisplayName, attachment.Size);
        }


        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);

            CommonTypes.SetScaled(this, ScaleFactor, prevScale);
        }


        public override IEnumerable<Control> GetScalableChilds()
        {
            return new Control[] { lblName };
        }


        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            UpdateName();
        }


        /// <summary>
        /// Setting Cancel keeps focus on this control for as long as an error is stored.
        /// </summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            if (validationResult != null)
            {
                e.Cancel = true;
            }
            base.OnValidating(e);
        }


        private void btnDelete_Click(object sender, EventArgs e)
        {
            DeleteClick?.Invoke(this, e);
        }

		
		/// <summary>
		/// The delete button's tooltip has no title. Every other part uses the file path, or the
		/// display name when no path exists; the resource overload of Init never sets filePath.
		/// </summary>
		private void toolTip1_Popup(object sender, PopupEventArgs e)
		{
			if(e.AssociatedControl.Equals(btnDelete))
			{
				toolTip1.ToolTipTitle = "";

			}
			else
			{
                toolTip1.ToolTipTitle = filePath ?? Name;
			}
		}


        private void OnReadOnlyChanged()
        {
            btnDelete.Visible = !ReadOnly;
        }


        /// <summary>
        /// The text starts with a line break so the size appears under the popup title. A stored
        /// error follows after a blank line, formatted with its MemberNames as arguments, such as
        /// the limit size for the over-limit error.
        /// </summary>
        private void ActivateToolTipText()
        {
            var tooltip = $"\r\n{lblSize.Text}";
            if (validationResult != null)
            {
                tooltip += $"\r\n\r\n{MessageHelper.GetResource(validationResult.ErrorMessage, validationResult.MemberNames.ToArray())}";
            }

            toolTip1.Active = true;
            toolTip1.SetToolTip(this, tooltip);
            toolTip1.SetToolTip(lblName, tooltip);
            toolTip1.SetToolTip(lblSize, tooltip);
            toolTip1.SetToolTip(btnDelete, "Delete");            
        }


        /// <summary>
        /// The limit is set in kilobytes and compared in bytes, so a limit of 10240 gives 10485760.
        /// </summary>
        private decimal AttachMaxBytes => (SettingsManager.LimitKb_ForAttach * 1024);


        private IEnumerable<string> ExcludedTypesUppered => MessageHelper.GetRestrictedFiles();


        private void OnChanged(string name, decimal size, IResult error = null, string message = null)
        {
            // The result is cleared first so that calling Init again does not keep an earlier
            // error.
            validationResult = null;
            Name = name;
            var currentSize = size.GetSizeText();
            // When there is an error, its text replaces any given message and is shown on the size
            // label with the size in brackets, for example "message (128.5 Kb)".
            if (error.IsError())
            {
                message = MessageHelper.GetMessage(error);
                MessageHelper.ShowError(lblSize, $"{message} ({currentSize})");
            }
            else if (message == null)
            {
                message = currentSize;
            }
            lblSize.Text = message;

            // An empty size is checked before the limit, so a zero-byte file always reports
            // Err_ResourceEmpty.
            if (size == decimal.Zero)
            {
                validationResult = new ValidationResult(ResultsEnum.Err_ResourceEmpty.ToResource());
                lblSize.ForeColor = SettingsManager.Clr_Text_Error;
            }
            else if (size > AttachMaxBytes)
            {
                validationResult = new ValidationResult(ResultsEnum.Err_AttachOutLimit.ToResource(), new string[] { AttachMaxBytes.GetSizeText() });
                lblSize.ForeColor = SettingsManager.Clr_Text_Error;
            }


            // The extension is uppercased to match the uppercased restricted list. This check runs
            // only when no size error is set, so only one result is kept.
            var ext = FilesHelper.GetExtSafety(name).ToUpper();
            if (validationResult == null && ExcludedTypesUppered.Contains(ext))
            {
                validationResult = new ValidationResult(ResultsEnum.Err_ResourceRestricted.ToResource());
                lblSize.ForeColor = SettingsManager.Clr_Text_Error;
            }

            ActivateToolTipText();
        }


        /// <summary>
        /// Fits the name into the label's client rectangle using the label font. A null or empty
        /// name clears the label.
        /// </summary>
        private void UpdateName()
        {
            string adoptedName = null;
            if (!String.IsNullOrEmpty(name))
            {
                using (var g = lblName.CreateGraphics())
                {
                    adoptedName = CommonTypes.DefinePreferredText(g, lblName.Font, name, lblName.ClientRectangle);
                }
            }
            
            lblName.Text = adoptedName;
        }


        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only once and then cleared.
            if (!IsDisposed && components != null)
            {
                components.Dispose();
                components = null;
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            components = new Container();
            lblName = new Label();
            btnDelete = new Button();
            lblSize = new Label();
            toolTip1 = new ToolTip(components);
            tlpStructure = new TableLayoutPanel();
            tlpStructure.SuspendLayout();
            SuspendLayout();

            lblName.Dock = DockStyle.Fill;
            lblName.Location = new Point(3, 3);
            lblName.Margin = new Padding(3);
            lblName.MinimumSize = new Size(167, 0);
            lblName.Name = "lblName";
            lblName.Size = new Size(195, 19);
            lblName.TabIndex = 1;
            lblName.Text = "My document.xdoc";

            btnDelete.BackgroundImage = Resources.Delete_16x16;
            btnDelete.BackgroundImageLayout = ImageLayout.Center;
            btnDelete.FlatAppearance.BorderSize = 0;
            btnDelete.FlatStyle = FlatStyle.Flat;
            btnDelete.Location = new Point(204, 3);
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new Size(16, 16);
            btnDelete.TabIndex = 2;
            btnDelete.Click += new EventHandler(btnDelete_Click);

            lblSize.Dock = DockStyle.Fill;
            lblSize.Location = new Point(3, 28);
            lblSize.Margin = new Padding(3, 3, 3, 2);
            lblSize.Name = "lblSize";
            lblSize.Size = new Size(195, 18);
            lblSize.TabIndex = 3;
            lblSize.Text = "128.5 Kb";

            toolTip1.Popup += new PopupEventHandler(toolTip1_Popup);

            tlpStructure.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tlpStructure.ColumnCount = 2;
            tlpStructure.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tlpStructure.ColumnStyles.Add(new ColumnStyle());
            tlpStructure.Controls.Add(lblName, 0, 0);
            tlpStructure.Controls.Add(lblSize, 0, 1);
            tlpStructure.Controls.Add(btnDelete, 1, 0);
            tlpStructure.Location = new Point(1, 1);
            tlpStructure.Name = "tlpStructure";
            tlpStructure.RowCount = 2;
            tlpStructure.RowStyles.Add(new RowStyle());
            tlpStructure.RowStyles.Add(new RowStyle());
            tlpStructure.Size = new Size(223, 48);
            tlpStructure.TabIndex = 4;

            AutoScaleMode = AutoScaleMode.Inherit;
            AutoSize = false;
            Controls.Add(tlpStructure);
            Name = "ScAttachmentBox";
            Size = new Size(225, 50);
            tlpStructure.ResumeLayout(false);
            ResumeLayout(false);
        }

        string name;
        string filePath;
        /// <summary>
        /// Null means the attachment passed every check.
        /// </summary>
        ValidationResult validationResult;
        bool readOnly = false;

        private IContainer components;
        private Label lblName;
        private Button btnDelete;
        private Label lblSize;
        private ToolTip toolTip1;
        private TableLayoutPanel tlpStructure;
    }
}
