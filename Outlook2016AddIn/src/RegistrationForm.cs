/*
 * Runs account sign-up or sign-in as a dialog of pages. OnLoad shows the credentials page and, if
 * the service list has not arrived, starts fetching it; ServicesReceived later fills a page that
 * lists services and enables Next. Next validates the page, submits its entries and runs
 * CheckNextStage for that stage, with running set meanwhile so clicks and change-validation wait.
 * The answer either shows the next page, chains a start stage, shows an error or ends the dialog
 * with OK. Closing without OK logs out.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Scalables;
using NLog;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.RegStageControls;
using Outlook2016AddIn.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ILogger = ClientTypes.ILogger;

namespace Outlook2016AddIn
{
    /// <summary>
    /// The registration and login wizard: shows the RegStage* page of the current stage, hands
    /// what the user entered to IRegistration and runs its next stage off the UI thread. It closes
    /// with OK once the registration reaches seFinished.
    /// </summary>
    internal class RegistrationForm : ScScalableForm
    {
        /// <summary>
        /// Created on first use and shared by every instance of the form.
        /// </summary>
        private static ILogger logger;
        private static ILogger Logger => logger ?? (logger = new LoggerWrap(LogManager.GetLogger(nameof(RegistrationForm))));

        private readonly IRegistration registration;
        private IRegistrationStage current;
        /// <summary>
        /// Set from RunStage until StageCompleted begins, and marks a check in progress.
        /// OnFormClosing cancels it.
        /// </summary>
        private CancellationTokenSource running;

        private IContainer components = null;
        private Panel pnlStage;
        private Panel pnlButtons;
        private SwpAccentButton btnNext;
        private SwpRegularButton btnCancel;

        internal RegistrationForm(IRegistration registration)
        {
            this.registration = registration;
            InitializeComponent();
            // The pages draw with the plain (not themed) text colours, so they sit on a window-coloured ground.
            BackColor = SystemColors.Window;
            Font = SettingsManager.Font_Base;
            // Removed again in OnFormClosing, so the registration stops calling into a closed
            // form.
            registration.ServicesReceived += Registration_ServicesReceived;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The first page is always the credentials. While services are still being fetched it
            // shows a wait message, which Registration_ServicesReceived later replaces.
            ShowStage(StageEnum.seEnterCredentials);
            if (!registration.IsServicesReceived)
            {
                current.ShowWait("MsgWaitChecking");
                registration.StartServicesReciving();
            }
        }

        protected override void OnScaleFactorChanged(float prevScale)
        {
            base.OnScaleFactorChanged(prevScale);
            this.SetScaled(ScaleFactor, prevScale);
        }

        public override IEnumerable<Control> GetScalableChilds()
        {
            return new Control[] { current as Control, btnNext, btnCancel };
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancelling makes the pending StageCompleted return at once. Any close without OK
            // logs the registration out, whether by Cancel, Escape or the title bar.
            running?.Cancel();
            registration.ServicesReceived -= Registration_ServicesReceived;
            if (DialogResult != DialogResult.OK)
            {
                registration.Logout();
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Replaces the page by the one of the stage, filled from the registration's values.
        /// </summary>
        private void ShowStage(StageEnum stage)
        {
            Logger.Info("ShowStage({0})", stage);
            IRegistrationStage page;
            // Start stages and seFinished never arrive here, because StageCompleted handles them.
            // So the default branch serves only page stages past code approval.
            switch (stage)
            {
                case StageEnum.seEnterCredentials:
                    page = new RegStageCredentials();
                    break;
                case StageEnum.seRegtrApproveCode:
                    page = new RegStageCheckingCode();
                    break;
                default:
                    page = new RegStageSetPassword();
                    break;
            }
            page.Stage = stage;
            var control = (Control)page;
            control.Dock = DockStyle.Fill;
            control.BackColor = BackColor;
            page.ScaleFactor = ScaleFactor;

            // The new page is added before the old one is removed, so the panel is never empty.
            // The old handler is detached before Dispose so that the old page cannot reach
            // Stage_Changed.
            var previous = current;
            current = page;
            pnlStage.Controls.Add(control);
            if (previous != null)
            {
                previous.Changed -= Stage_Changed;
                pnlStage.Controls.Remove((Control)previous);
                previous.Dispose();
            }

            (page as IPredefinedParams<ICredentialsGetter>)?.SetPredefinedParam(registration);
            // The service list goes to the page only once it has been received. Otherwise
            // Registration_ServicesReceived hands it over later.
            if (registration.IsServicesReceived)
                (page as IPredefinedParams<IServiceIdsGetter>)?.SetPredefinedParam(registration);
            (page as IPredefinedParams<IApproveGetter>)?.SetPredefinedParam(registration);
            (page as IPredefinedParams<IPasswordGetter>)?.SetPredefinedParam(registration);
            // Subscribed after the page is filled, so setting its values does not trigger
            // Stage_Changed.
            page.Changed += Stage_Changed;
            // Next waits only for the services a page lists; the page's own check runs on Next and shows its text.
            btnNext.Enabled = registration.IsServicesReceived || !(page is IPredefinedParams<IServiceIdsGetter>);
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // A click while a check runs is ignored. When StageValidate(true) fails, the page
            // shows its own message.
            if (running != null || !current.StageValidate(true))
                return;
            (current as IEnteredParams<ICredentialsAccessor>)?.SubmitParam(registration);
            (current as IEnteredParams<IRegistrationAccessor>)?.SubmitParam(registration);
            (current as IEnteredParams<IPasswordAccessor>)?.SubmitParam(registration);
            // Each page implements only the submit interfaces it needs. Casts to the other
            // interfaces give null and are skipped.
            RunStage(current.Stage);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// CheckNextStage blocks until the service answers, so it runs on a pool thread; closing
        /// the form aborts it.
        /// </summary>
        private void RunStage(StageEnum stage)
        {
            // Next stays disabled until StageCompleted re-enables it on an error, or until
            // ShowStage sets it for a new page.
            current.ShowWait("MsgWaitChecking");
            running = MessageHelper.RunAsync(() => registration.CheckNextStage(stage), () => { },
                (result, isCancelled) => StageCompleted(stage, result, isCancelled));
            btnNext.Enabled = false;
        }

        private void StageCompleted(StageEnum stage, IResult result, bool isCancelled)
        {
            // running is cleared first, so a later click can start a check even after a cancelled
            // one. A disposed form's controls are not touched.
            running = null;
            if (isCancelled || IsDisposed)
                return;
            Logger.Info("StageCompleted({0}) => {1}", stage, result);

            // A result that carries no stage value counts as seUnknown. It therefore takes the
            // error branch even when it is not an error.
            var next = (result as IResult<StageEnum>)?.Value ?? StageEnum.seUnknown;
            if (result.IsError() || next == StageEnum.seUnknown)
            {
                // A stage that fails before a page of its own was shown is repeated from the
                // credentials, which the user may change.
                if (stage == StageEnum.seEnterCredentials || stage == StageEnum.seStartRegistration || stage == StageEnum.seStartLogin)
                {
                    registration.ResetStagesResults();
                }
                // When there is no error but also no stage, the message shown is built from the
                // account's client state.
                current.SetError(result.IsError() ? result : ResultsEnum.Err_AccountState.CreateError(((IPasswordGetter)registration).ClientState));
                btnNext.Enabled = true;
                return;
            }

            switch (next)
            {
                case StageEnum.seFinished:
                    DialogResult = DialogResult.OK;
                    Close();
                    break;
                case StageEnum.seStartRegistration:
                case StageEnum.seStartLogin:
                    // Start stages have no page of their own. Their check runs at once behind the
                    // same wait message and chains to the stage it returns.
                    RunStage(next);
                    break;
                default:
                    ShowStage(next);
                    break;
            }
        }

        /// <summary>
        /// The quiet validation of a changed input clears an earlier error once the input is valid.
        /// </summary>
        private void Stage_Changed(object sender, EventArgs e)
        {
            // While a check runs, the page keeps its wait message, and validation waits until the
            // check ends.
            if (running == null)
                current.StageValidate(false);
        }

        private void Registration_ServicesReceived(object sender, EventArgs<IResult> e)
        {
            // The event may come from another thread, so the work is marshalled to the UI thread.
            // Pages that list no services ignore it.
            BeginInvokeSafe(() =>
            {
                if (!(current is IPredefinedParams<IServiceIdsGetter> page))
                    return;
                if (e.Value.IsError())
                {
                    current.SetError(e.Value);
                }
                else
                {
                    current.ShowInfo(null);
                    page.SetPredefinedParam(registration);
                    // RunStage disabled Next for its check, so Next is enabled only when no check
                    // is running.
                    if (running == null)
                        btnNext.Enabled = true;
                }
            });
        }

        private void BeginInvokeSafe(Action action)
        {
            try
            {
                // BeginInvoke cannot run before the handle exists or after disposal. A form that
                // closes between this test and the call raises one of the exceptions caught below,
                // and the update is dropped.
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(action);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            var resources = new ComponentResourceManager(typeof(RegistrationForm));
            this.pnlStage = new Panel();
            this.pnlButtons = new Panel();
            this.btnNext = new SwpAccentButton();
            this.btnCancel = new SwpRegularButton(this.components);
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlStage
            // 
            this.pnlStage.Dock = DockStyle.Fill;
            this.pnlStage.Name = "pnlStage";
            // 
            // pnlButtons
            // 
            // The panel has the form's width before the right-anchored buttons are placed on it.
            this.pnlButtons.Dock = DockStyle.Bottom;
            this.pnlButtons.Size = new Size(444, 48);
            this.pnlButtons.Controls.Add(this.btnNext);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Name = "pnlButtons";
            // 
            // btnNext
            // 
            this.btnNext.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnNext.Location = new Point(224, 8);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(100, 30);
            this.btnNext.TabIndex = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.Click += new EventHandler(this.btnNext_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(334, 8);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(100, 30);
            this.btnCancel.TabIndex = 1;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // RegistrationForm
            // 
            this.AcceptButton = this.btnNext;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(444, 368);
            this.Controls.Add(this.pnlStage);
            this.Controls.Add(this.pnlButtons);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegistrationForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            resources.ApplyResources(this, "$this");
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
