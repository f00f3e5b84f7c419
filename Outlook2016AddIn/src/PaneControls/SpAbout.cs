/*
 * An about pane that shows a read-only rich text box. Its resource text is formatted with the
 * add-in version and several resource links, then given the current theme colors. Clicked links
 * are logged and passed to Process.Start. The version is captured once in the constructor.
 * OnCustomDesigner rebuilds the text and colors after InitializeComponent creates the box, and
 * again on every scale change.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ControlsLibrary.Controls;
using Outlook2016AddIn.Utils;

namespace Outlook2016AddIn.PaneControls
{
    public class SpAbout : SpBasePane
    {
        private static ClientTypes.ILogger logger;
        /// <summary>
        /// Created on first use; because the field is static, every instance then shares the same
        /// logger.
        /// </summary>
        private static ClientTypes.ILogger Logger => logger ?? (logger = new LoggerWrap(NLog.LogManager.GetLogger(nameof(SpAbout))));
        private readonly ClientTypes.AppVersion currVersion;

        private IContainer components;
        private SwpRichTextBox txtAbout;

        public SpAbout()
        {
            // Must be set before OnCustomDesigner runs, because that method formats this version
            // into the text.
            currVersion = ThisAddIn.Version;

            InitializeComponent();
            OnCustomDesigner();
        }

        protected override void OnScaleFactorChanged(float newScale)
        {
            base.OnScaleFactorChanged(newScale);
            // Rebuilds the text and theme colors after rescaling.
            OnCustomDesigner();
        }

        protected override void OnCustomDesigner()
        {
            var appVersion = currVersion.ToString();
            // Reads the unformatted designer text from resources on every call, so repeated calls
            // format the template and not text that was already formatted.
            var originalText = new ComponentResourceManager(typeof(SpAbout)).GetString("txtAbout.Text");
            txtAbout.FormatTextWithLinks(originalText, appVersion, Properties.Resources.Web_Feedback, Properties.Resources.MailTo_Support, Properties.Resources.Web_Support, Properties.Resources.Web_About);
            txtAbout.BackColor = SettingsManager.Clr_Theme_Background;
            txtAbout.ForeColor = SettingsManager.Clr_Theme_Text_Primary;
            base.OnCustomDesigner();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Resize can fire before InitializeComponent has created the box.
            if (txtAbout == null)
                return;
            // Leaves 14 pixels of width unused and fills the height below the box's top.
            txtAbout.Width = Width - 14;
            txtAbout.Height = Height - txtAbout.Top;
        }

        private void txtAbout_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            Logger.Debug($"Open_Link('{e.LinkText}')");
            System.Diagnostics.Process.Start(e.LinkText);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(SpAbout));
            txtAbout = new SwpRichTextBox(components);
            SuspendLayout();
            // 
            // txtAbout
            // 
            txtAbout.BorderStyle = BorderStyle.None;
            resources.ApplyResources(txtAbout, "txtAbout");
            txtAbout.Name = "txtAbout";
            txtAbout.ReadOnly = true;
            txtAbout.TabStop = false;
            txtAbout.LinkClicked += txtAbout_LinkClicked;
            // 
            // SpAbout
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            Controls.Add(txtAbout);
            Name = "SpAbout";
            Controls.SetChildIndex(txtAbout, 0);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
