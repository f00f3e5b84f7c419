using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ClientTypes;
using static ControlsLibrary.CommonTypes;
using ControlsLibrary.Scalables;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;
using ControlsLibrary.Interfaces;
using NLog;
using static NLog.LogManager;
using ILogger = NLog.ILogger;

namespace Outlook2016AddIn.RegStageControls
{
	/// <summary>
	/// User control for registration first step: accept account and company, company is selected by the account's domain.
	/// </summary>
	public partial class RegStageCredentials : ScScalableUserControl, IPredefinedParams<ICredentialsGetter>, IRegistrationStage, IEnteredParams<ICredentialsAccessor>, IPredefinedParams<IServiceIdsGetter>
	{
		/// <summary>
		/// Gap in unscaled pixels; it is multiplied by ScaleFactor wherever it is used.
		/// </summary>
		private const int SPINNER_DISTANCE = 5;

		private ILogger logger;
		/// <summary>
		/// Created on first use, so construction does not touch the logging configuration.
		/// </summary>
		private ILogger Logger => logger ?? (logger = GetLogger("RegStageCredentials"));

		private bool hasError;              // General error flag
		private bool isCompanyDefined;      // Company is predefined flag
		private bool isAccountDefined;      // Account is predefined flag
		private bool internalChanging;      // True during internal changing property

		private bool isServicesReceived;    // Two available accounts and companies is received flag
		private EmailAddress account;       // Selected account
		private Control accountCtrl;        // Current account control
		private CompanyDomain company;      // Selected company
		private Control companyCtrl;        // Current company control
		private IServices serviceIds;       // Available list of accounts and companies
		

		/// <summary>
		/// Initializes control, sets resources.
		/// </summary>
		public RegStageCredentials()
		{
			InitializeComponent();

			InitResources();
		}

		private void InitResources()
		{
			imgProgressRange.BackColor = SettingsManager.ClrBackground_LightGray;
			imgProgressAccent.BackColor = SettingsManager.Clr_Background_Btn_Accent;
			lblRegistrationCodeStage.ForeColor = SettingsManager.Clr_Text_Secondary;
			lblPasswordStage.ForeColor = SettingsManager.Clr_Text_Secondary;
			lblErrorMessage.ForeColor = SettingsManager.Clr_Text_Error;
			lblDescription.Font = SettingsManager.Font_H2;

			txtAccount.BackColor = SettingsManager.Clr_Background_Input_Enabled;
			txtAccount.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
			txtAccount.DisabledForeColor = SettingsManager.Clr_Text_Disabled;
			txtAccount.Font = SettingsManager.Font_Base;
			txtAccount.HintColor = SettingsManager.Clr_Text_Secondary;

			cbxAccount.BackColor = SettingsManager.Clr_Background_Input_Enabled;
			cbxAccount.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
			cbxAccount.ForeColor = SettingsManager.Clr_Text_Primary;

			txtCompany.BackColor = SettingsManager.Clr_Background_Input_Enabled;
			txtCompany.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
			txtCompany.DisabledForeColor = SettingsManager.Clr_Text_Disabled;
			txtCompany.Font = SettingsManager.Font_Base;
			txtCompany.HintColor = SettingsManager.Clr_Text_Secondary;

			cbxCompany.BackColor = SettingsManager.Clr_Background_Input_Enabled;
			cbxCompany.BorderColor = SettingsManager.Clr_Frame_Btn_Enabled;
			cbxCompany.ForeColor = SettingsManager.Clr_Text_Primary;

			this.Font = SettingsManager.Font_Base;
			this.ForeColor = SettingsManager.Clr_Text_Primary;
		}

		/// <summary>
		/// Performs scaling when scaling factor has been changed.
		/// </summary>
		/// <param name="prevScale">Previous scaling factor.</param>
		protected override void OnScaleFactorChanged(float prevScale)
		{
			base.OnScaleFactorChanged(prevScale);

			SetScaled(this, ScaleFactor, prevScale);
		}

		#region IRegistrationStage & IPredefinedParams member

		/// <summary>
		/// Sets/gets current active registration stage.
		/// </summary>
		StageEnum IRegistrationStage.Stage { get; set; }

		/// <summary>
		/// Account or company selected.
		/// </summary>
		public event EventHandler Changed;

		/// <summary>
		/// Validates stage content. On failure can show notification.
		/// </summary>
		/// <param name="showMessage">Show notification/not.</param>
		/// <returns>Stage is valid/not.</returns>
		bool IRegistrationStage.StageValidate(bool showMessage)
		{
			// account is not predefined and it is not available - error
			if (!isAccountDefined)
			{
				// Fails silently, with no message, when no accounts are available; the
				// missing-accounts error is already shown by SetPredefinedParam.
				if ((cbxAccount.DataSource as IEnumerable<EmailAddress>)?.Any() != true)
				{
					Logger.Warn("ValidateFailed(1)");
					return false;
				}
			}

			AdjustError(true);
			// company is not predefined and it is not available - error
			if (!isCompanyDefined)
			{
				if ((cbxCompany.DataSource as IEnumerable<CompanyDomain>)?.Any() != true)
				{
					if (showMessage)
					{
						hasError = true;
						ShowError(Resources.RegStageCredentials_EmptyCompany);
						if (!txtCompany.Focused && txtCompany.CanFocus)
							txtCompany.Focus();
					}
					Logger.Warn("ValidateFailed(2)");
					return false;
				}
			}

			// company is not predefined and available services are not received - error
			if (!isCompanyDefined && !isServicesReceived)
			{
				if (showMessage)
				{
					hasError = true;
					ShowError(ResultsEnum.Err_ServiceNotFound.ToResource());
				}
				Logger.Warn("ValidateFailed(3)");
				return false;
			}

			// account is wrong - error(service won't check emptiness in verify call)
			if (account.IsEmpty)
			{
				if (showMessage)
				{
					hasError = true;
					ShowError(ResultsEnum.Err_EmptyAccount.ToResource());
				}
				Logger.Warn("ValidateFailed(4)");
				return false;
			}

			// company is wrong - error
			if (string.IsNullOrEmpty(company?.ServiceId))
			{
				if (showMessage)
				{
					hasError = true;
					ShowError(ResultsEnum.Err_EmptyCompany.ToResource());
				}
				Logger.Warn("ValidateFailed(5)");
				return false;
			}

			AdjustError(false);
			return true;
		}

		/// <summary>
		/// Gets parameters entered by user.
		/// </summary>
		/// <param name="accessor">User entered parameters provider.</param>
		void IEnteredParams<ICredentialsAccessor>.SubmitParam(ICredentialsAccessor accessor)
		{
			if (accessor == null) throw new ArgumentNullException(nameof(accessor), $"{nameof(accessor)} argument must implement {nameof(ICredentialsAccessor)} interface.");

			accessor.Account = account;
			// ServiceId may be null here if validation was skipped; account is passed as is.
			accessor.ServiceId = company?.ServiceId;

			// Disabling user control after all user entered parameters are submited
			txtAccount.Enabled = false;
			cbxAccount.Enabled = false;
			if (cbxAccount.Visible)
			{
				cbxAccount.Visible = false;

				// Suppresses txtAccount_TextChanged so copying the value into the text box does
				// not reassign account or raise Changed.
				internalChanging = true;
				txtAccount.Text = account;
				internalChanging = false;

				txtAccount.Visible = true;
				txtAccount.Invalidate();
			}

			txtCompany.Enabled = false;
			cbxCompany.Enabled = false;
			if (cbxCompany.Visible)
			{
				cbxCompany.Visible = false;

				// Same guard for the company text box; without it the handler would replace
				// company with a new CompanyDomain built from the description, losing the service
				// id.
				internalChanging = true;
				txtCompany.Text = company?.Description;
				internalChanging = false;

				txtCompany.Visible = true;
				txtCompany.Invalidate();
			}
		}

		/// <summary>
		/// Ggets predefined account and company values.
		/// </summary>
		/// <param name="getter">Predefined parameters provider.</param>
		void IPredefinedParams<ICredentialsGetter>.SetPredefinedParam(ICredentialsGetter getter)
		{
			// Held true for the whole method so that the DataSource and Text assignments below do
			// not fire the change handlers, which would overwrite account or company and raise
			// Changed.
			internalChanging = true;

			HideMessage();

			isCompanyDefined = getter.IsCompanyDefined;
			isAccountDefined = getter.IsAccountDefined;

			var accounts = getter.AvailableAccounts.ToList();
			Logger.Trace($"SetPredefinedParam(AvailableAccounts:{accounts.AsString()})");
			Logger.Trace($"SetPredefinedParam(isCompanyDefined:{isCompanyDefined})");
			Logger.Trace($"SetPredefinedParam(ServiceId:{getter.ServiceId})");
			Logger.Trace($"SetPredefinedParam(isAccountDefined:{isAccountDefined})");
			Logger.Trace($"SetPredefinedParam(Account:{getter.Account})");

			UpdateAccountControl(accounts, getter.Account);
			// Order matters here: the account must be set first, because the company list and the
			// fallback company are both derived from the chosen account.
			UpdateCompanyControl(getter.ServiceId);

			// If an account is editable than it should be focused
			if (!accountCtrl.Focused && accountCtrl.CanFocus)
				accountCtrl.Focus();

			// Registration wrong state error.
			if (!accounts.Any())
				ShowError(ResultsEnum.Err_AccountsNotFound.CreateError());

			internalChanging = false;
		}

		/// <summary>
		/// Ggets predefined available account and company list.
		/// </summary>
		/// <param name="getter">Long term action results provider.</param>
		void IPredefinedParams<IServiceIdsGetter>.SetPredefinedParam(IServiceIdsGetter getter)
		{
			// serviceIds keeps its earlier value when this call reports that nothing was received.
			isServicesReceived = getter.IsServicesReceived;

			if (isServicesReceived)
			{
				serviceIds = getter.ServiceIds;

				UpdateCompanyControl(serviceIds);
			}
		}

		/// <summary>
		/// Shows waiting notification.
		/// </summary>
		/// <param name="info">Notification text.</param>
		/// <param name="args">Notification text parameters.</param>
		void IRegistrationStage.ShowWait(string info, params object[] args)
		{
			ShowMessage(true, info, args);
		}

		/// <summary>
		/// Shows notification.
		/// </summary>
		/// <param name="info">Notification text.</param>
		/// <param name="args">Notification text parameters.</param>
		void IRegistrationStage.ShowInfo(string info, params object[] args)
		{
			ShowMessage(false, info, args);
		}

		/// <summary>
		/// Shows error notification.
		/// </summary>
		/// <param name="ex">The IResult error.</param>
		void IRegistrationStage.SetError(IResult ex)
		{
			ResultsEnum result;

			hasError = true;
			ShowError(ex);

			// Allow input in account or company created earlier
			txtCompany.Enabled = isServicesReceived && !isCompanyDefined;
			txtAccount.Enabled = isServicesReceived && !isAccountDefined;

			// A non-null DataSource means the account drop down was used, so it is shown again in
			// place of the read-only text box.
			if (!isAccountDefined && cbxAccount.DataSource != null)
			{
				txtAccount.Visible = false;
				cbxAccount.Visible = true;
				cbxAccount.Enabled = isServicesReceived;
			}

			// Any code that does not parse into one of the listed account errors falls to the
			// default branch, which focuses the company field.
			ex.ErrorCode.TryParseResult(out result);
			switch (result)
			{
				// Account have to be edited
				case ResultsEnum.Err_UserInvalid:
				case ResultsEnum.Err_EmailInvalid:
				case ResultsEnum.Err_AccountsNotFound:
					if (txtAccount.Visible && !txtAccount.Focused && txtAccount.CanFocus)
						txtAccount.Focus();
					if (cbxAccount.Visible && !cbxAccount.Focused && cbxAccount.CanFocus)
						cbxAccount.Focus();
					break;
				default:
					// Company have to be edited
					if (!txtCompany.Focused && txtCompany.CanFocus)
						txtCompany.Focus();
					break;
			}
		}

		#endregion

		#region Control events processing

		/// <summary>
		/// Processes account changing by select drop down.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Arguments.</param>
		private void cbxAccount_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (internalChanging)
				return;

			// Setting cbxCompany.DataSource below raises cbxCompany_SelectedIndexChanged; the flag
			// makes that handler return so company is read once, after the list is rebuilt.
			var prevChanging = internalChanging;
			internalChanging = true;

			account = cbxAccount.SelectedIndex == -1 ? EmailAddress.Empty : (EmailAddress)cbxAccount.SelectedItem;
			accountCtrl = cbxAccount;

			// Company is predefined, can't change.
			if (isCompanyDefined)
			{
				txtCompany.Text = company?.Description;
			}
			// Company is filling by selected account.
			else if (isServicesReceived)
			{
				cbxCompany.DataSource = GetDomains(account);
				cbxCompany.ValueMember = nameof(CompanyDomain.Domain);
				cbxCompany.DisplayMember = nameof(CompanyDomain.Description);

				// Swaps the text box for the combo so only one company control is visible and
				// enabled at a time.
				if (companyCtrl != cbxCompany)
				{
					companyCtrl.Visible = false;
					companyCtrl.Enabled = false;
					companyCtrl = cbxCompany;
					companyCtrl.Visible = true;
					companyCtrl.Enabled = true;
				}

				// Re-read after rebinding, because the new list may start with a different item
				// selected or be empty (null).
				company = cbxCompany.SelectedItem as CompanyDomain;
			}

			internalChanging = prevChanging;

			Changed?.Invoke(this, EventArgsExt.Create(nameof(cbxAccount), account));
		}

		/// <summary>
		/// Processes account changing by edit control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Arguments.</param>
		private void txtAccount_TextChanged(object sender, EventArgs e)
		{
			if (internalChanging)
				return;

			account = (EmailAddress)txtAccount.Text;
			accountCtrl = txtAccount;

			Changed?.Invoke(this, EventArgsExt.Create(nameof(txtAccount), account));
		}

		/// <summary>
		/// Processes company changing by select drop down.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Arguments.</param>
		private void cbxCompany_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (internalChanging)
				return;

			company = cbxCompany.SelectedItem as CompanyDomain;
			companyCtrl = cbxCompany;

			Changed?.Invoke(this, EventArgsExt.Create(nameof(cbxCompany), company));
		}
		
		/// <summary>
		/// Processes company changing by edit control.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Arguments.</param>
		private void txtCompany_TextChanged(object sender, EventArgs e)
		{
			if (internalChanging)
				return;
			
			company = new CompanyDomain(txtCompany.Text);
			companyCtrl = txtCompany;

			Changed?.Invoke(this, EventArgsExt.Create(nameof(txtCompany), company));
		}

		#endregion

		#region User controls composing

		/// <summary>
		/// Tunes account control - "as label" or account drop down or account edit.
		/// </summary>
		/// <param name="accountsList">Available accounts list.</param>
		/// <param name="account">Predefined current account.</param>
		private void UpdateAccountControl(List<EmailAddress> accountsList, EmailAddress account)
		{
			// Account is got from builder.
			if (isAccountDefined)
			{
				this.account = account;

				accountCtrl = txtAccount;
				accountCtrl.Enabled = false;
				accountCtrl.Text = account;

				return;
			}

			txtAccount.Visible = false;
			txtAccount.Enabled = false;

			// Account isn't got from builder - selecting from list.
			cbxAccount.DataSource = accountsList;
			cbxAccount.Visible = true;
			cbxAccount.Enabled = isServicesReceived;

			// Selecting current account.
			if (!string.IsNullOrEmpty(account))
			{
				// Selecting an item that is not in the list leaves the combo selection unchanged,
				// but the given account is still taken as the current one.
				cbxAccount.SelectedItem = account;
				this.account = account;
			}
			else if (cbxAccount.SelectedItem != null)
				this.account = (EmailAddress) cbxAccount.SelectedItem;

			accountCtrl = cbxAccount;
		}

		/// <summary>
		/// Tunes company control - "as label" or company drop down or company edit.
		/// </summary>
		/// <param name="id">Predefined current company id available companies list.</param>
		private void UpdateCompanyControl(string id)
		{
			// Company service id is got from builder.
			if (isCompanyDefined)
			{
				company = new CompanyDomain(id);
				companyCtrl = txtCompany;

				companyCtrl.Enabled = false;
				companyCtrl.Text = id;
			}
			// Company isn't got from builder - selecting from list.
			else if (isServicesReceived)
			{
				// With no account there is nothing to match, so the combo is cleared and company
				// ends up null here.
				if (account.IsEmpty)
				{
					cbxCompany.DataSource = null;
				}
				else
				{
					var domains = GetDomains(account);
					cbxCompany.DataSource = domains;
					cbxCompany.ValueMember = nameof(CompanyDomain.Domain);
					cbxCompany.DisplayMember = nameof(CompanyDomain.Description);
					cbxCompany.SelectedItem = domains.FirstOrDefault(d => d.ServiceId == id);
				}

				company = cbxCompany.SelectedItem as CompanyDomain;

				// Selecting current company.
				if (company?.ServiceId == id)
				{
					txtCompany.Visible = false;
					txtCompany.Enabled = false;
					cbxCompany.Visible = true;
					cbxCompany.Enabled = true;
					companyCtrl = cbxCompany;
				}
			}

			// if company have been unsuccessfully selected neither from combobox nor predefined - it's an edit option.
			if (company?.ServiceId != id)
			{
				// Fallback to free text: with no id, the account's domain becomes the company, so
				// the user sees a suggested value to edit.
				company = new CompanyDomain(string.IsNullOrEmpty(id) ? account.Domain : id);
				txtCompany.Text = company?.Description;
				companyCtrl = txtCompany;
			}
		}

		/// <summary>
		/// Tunes company control - drop down or hidden.
		/// </summary>
		/// <param name="serviceIds">Avalilable accounts and companies.</param>
		private void UpdateCompanyControl(IServices serviceIds)
		{
			// Company isn't got from builder - selecting from list.
			if (!isCompanyDefined && isServicesReceived)
			{
				var prevCompany = company;
				txtCompany.Visible = false;
				txtCompany.Enabled = false;

				if (!account.IsEmpty)
				{
					cbxCompany.DataSource = GetDomains(account);
					cbxCompany.ValueMember = nameof(CompanyDomain.Domain);
					cbxCompany.DisplayMember = nameof(CompanyDomain.Description);
				}

				cbxCompany.Visible = true;
				cbxCompany.Enabled = isServicesReceived;

				// Account editing stays off until services arrive; it is turned on here unless the
				// account is predefined.
				if (accountCtrl != null)
					accountCtrl.Enabled = !isAccountDefined;

				// Tries to keep the company chosen before the list arrived; if it is not in the
				// new list, the next line reads whatever the combo now selects, possibly null.
				if (prevCompany != null)
					cbxCompany.SelectedItem = (cbxCompany.DataSource as IEnumerable<CompanyDomain>)?.FirstOrDefault(d => d.ServiceId == prevCompany.ServiceId) ?? prevCompany;

				company = cbxCompany.SelectedItem as CompanyDomain;

				companyCtrl = cbxCompany;
			}
		}

		/// <summary>
		/// Gets available domains by concrete email.
		/// </summary>
		/// <param name="account">Selected account.</param>
		/// <returns>List of available domains.</returns>
		private List<CompanyDomain> GetDomains(EmailAddress account)
		{
			var companies = new List<CompanyDomain>();

			// Only entries whose email equals the account and whose result is Found contribute;
			// otherwise the list is empty. serviceIds is only assigned once services are received,
			// so callers reach this only under isServicesReceived.
			foreach (var s in serviceIds.Services)   
				if (s.Email == account && s.Result == GetUserServicesResultEnum.Success)
					foreach (var sc in s.UserServices)
					{
						string domain = null;
						string description = null;

						var sd = sc.UserServiceDomains.Where(usd => usd.IsPrefered).ToList();
						// Picks the first preferred domain, else the first domain, else null. If a
						// service has domains a (not preferred) and b (preferred), b is used; with
						// no domains the service id stands in for both domain and description.
						var f = sd.Any() ? sd.First() : sc.UserServiceDomains.Any() ? sc.UserServiceDomains.First() : (UserServiceDomain ? ) null;
						domain = f?.Domain;
						if (string.IsNullOrEmpty(domain))
							domain = sc.ServiceId;

						description = f?.Description;
						// The description falls back to the domain, which may itself be the
						// service id, so every entry shows some text.
						if (string.IsNullOrEmpty(description))
							description = domain;

						companies.Add(new CompanyDomain(sc.ServiceId, domain, description));
					}

			return companies;
		}
		#endregion

		#region Notifications

		/// <summary>
		/// Hides the error notification when it should not be visible.
		/// </summary>
		/// <param name="errorVisible">Error stays visible/not.</param>
		private void AdjustError(bool errorVisible = true)
		{
			// Passing true changes nothing; only false clears the error flag and hides the
			// message.
			if (!errorVisible)
			{
				hasError = false;
				HideMessage();
			}
		}

		/// <summary>
		/// Shows error notification text.
		/// </summary>
		/// <param name="error">Error text.</param>
		/// <param name="args">Error text parameters.</param>
		private void ShowError(string error, params object[] args)
		{
			AdjustErrorMessage(false);
			MessageHelper.ShowError(lblErrorMessage, error);
			imgSpinner.Visible = false;
		}

		/// <summary>
		/// Shows error notification.
		/// </summary>
		/// <param name="error">The IResult error.</param>
		private void ShowError(IResult error)
		{
			AdjustErrorMessage(false);
			MessageHelper.ShowError(lblErrorMessage, error);
			imgSpinner.Visible = false;
		}

		/// <summary>
		/// Shows notification, with spinner while waiting.
		/// </summary>
		/// <param name="isWaiting">Waiting notification/not.</param>
		/// <param name="message">Notification text.</param>
		/// <param name="args">Notification text parameters.</param>
		private void ShowMessage(bool isWaiting, string message, params object[] args)
		{
			try
			{
				// Messages may arrive from a worker thread; the call is re-posted to the UI
				// thread. Disposal between the check and the invoke throws
				// ObjectDisposedException, which is swallowed.
				if (InvokeRequired)
				{
					Invoke(new MethodInvoker(() => ShowMessage(isWaiting, message, args)));
					return;
				}

				// While an error is shown, wait and info messages are ignored so they cannot hide
				// it; hasError is cleared only by a successful validation through
				// AdjustError(false).
				if (IsDisposed || hasError)
					return;

				// A null or empty message hides the label and spinner instead of showing blank
				// text.
				if (string.IsNullOrEmpty(message))
				{
					HideMessage();
				}
				else
				{
					AdjustErrorMessage(isWaiting);
					MessageHelper.ShowText(lblErrorMessage, this.ForeColor, message, args);
					imgSpinner.Visible = isWaiting;
				}
			}
			catch (ObjectDisposedException)
			{
			}
		}

		/// <summary>
		/// Hides notification and spinner.
		/// </summary>
		private void HideMessage()
		{
			lblErrorMessage.Visible = false;
			imgSpinner.Visible = false;
		}

		/// <summary>
		/// Places notification label beside the spinner or centered.
		/// </summary>
		/// <param name="showIcon">Spinner is shown/not.</param>
		private void AdjustErrorMessage(bool showIcon)
		{
			if (showIcon)
			{
				// For example, with the spinner at Left 10, Width 16 and ScaleFactor 2, the gap is
				// 10, so the label starts at 36.
				lblErrorMessage.Left = imgSpinner.Left + imgSpinner.Width + (int)Math.Round(SPINNER_DISTANCE * ScaleFactor);
				lblErrorMessage.TextAlign = ContentAlignment.TopLeft;
			}
			else
			{
				lblErrorMessage.Left = (int)Math.Round(SPINNER_DISTANCE * ScaleFactor);
				lblErrorMessage.TextAlign = ContentAlignment.MiddleCenter;
			}

			// The same scaled gap is kept at the right edge: a width of 300 gives 300 - 36 - 10 =
			// 254.
			lblErrorMessage.Width = Width - lblErrorMessage.Left - (int)Math.Round(SPINNER_DISTANCE * ScaleFactor);
		}

		#endregion

		/// <summary>
		/// Company description view type - original generated domain showed as description in combo
		///  and s link(have no own description) or have own description in combo.
		/// </summary>
		private class CompanyDomain
		{
			/// <summary>
			/// Domain name from drop down selected item.
			/// </summary>
			public string ServiceId { get; set; }
			public string Domain { get; set; }
			/// <summary>
			/// Selected company description.
			/// </summary>
			public string Description {get;set; }

			public CompanyDomain(string id, string domain = null, string descr = null)
			{
				this.ServiceId = id;
				// A CompanyDomain built from an id alone, such as CompanyDomain("x"), gets Domain
				// "x" and Description "x".
				this.Domain = domain ?? id;
				this.Description = descr ?? this.Domain;
			}

			public override string ToString()
			{
				// Equal parts are omitted: ("x", "d", "d") prints "id:x, domain:d".
				var dom = Domain != ServiceId ? ", domain:" + Domain : "";
				var descr = Description != Domain ? ", descr:" + Description : "" ;
				return $"id:{ServiceId}{dom}{descr}";
			}
		}
	}
}
