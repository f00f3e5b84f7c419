/*
 * Shared extension helpers for the add-in's UI and account handling. They marshal work onto a
 * control's UI thread, and they load country phone codes into a phone box, either from the
 * embedded resource list or from a list the caller supplies. For download and upload progress,
 * they turn state and rate into localized status text and an overall progress fraction. For an
 * account, they map its deleted, registration and client state to a caption, a colour, a button
 * action and a secure-mail state, and GetAccountInfo refreshes that state from a live client.
 * AsClientInfo wraps an account so TryGetConnectState can later recover its caption and colour
 * from the IClientInfo.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Controls;
using ControlsLibrary.Interfaces;
using Outlook2016AddIn.Helpers;
using Outlook2016AddIn.Interfaces;
using Outlook2016AddIn.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Outlook2016AddIn.Utils
{
    public static class CommonExtensions
    {
        #region Private definitions

        /// <summary>
        /// Minimum length checked by CheckNewPasswordComplexity; a seven-character password fails
        /// that test.
        /// </summary>
        private const int PASS_COMPLEXITIVE_MIN_LENGTH = 8;
        private const bool PASS_COMPLEXITIVE_HAS_DIGIT = true;
        private const bool PASS_COMPLEXITIVE_HAS_UPPER = true;
        private const bool PASS_COMPLEXITIVE_HAS_LOWER = true;
        private const bool PASS_COMPLEXITIVE_HAS_NONALPHANUMERIC = false;

        /// <summary>
        /// Searched with IndexOfAny so a password needs at least one of these digits.
        /// </summary>
        private const string DIGITS = "0123456789";
        private const string NONALPHANUMERIC = " ~!@#$%^&*_-+=`|\\(){}[]:;\"'<>,.?/";

        private const int bytesPerPixel = 4;

        #endregion

        #region Internal common extensions

        /// <summary>
        /// The COM HRESULT for an aborted operation, compared with COMException.ErrorCode.
        /// </summary>
        private const uint E_ABORT = 0x80004004;

        internal static Boolean IsAbort(this COMException ex)
        {
            // ErrorCode is a signed Int32, so the unsigned constant is reinterpreted with
            // unchecked; a plain cast of a constant above Int32.MaxValue does not compile.
            return ex.ErrorCode == unchecked((Int32)E_ABORT);
        }

        /// <summary>
        /// Called off the UI thread, it re-enters itself through Invoke, which blocks until the
        /// owner's thread runs it; there InvokeRequired is false and the action runs directly. An
        /// ObjectDisposedException is swallowed, so a control that is already disposed silently
        /// drops the action; any other exception from the action propagates to the caller.
        /// </summary>
        public static void RunInvokedAction(this Control owner, Action action)
        {
            try
            {
                if (owner.InvokeRequired)
                    owner.Invoke(new MethodInvoker(() => { owner.RunInvokedAction(action); }));
                else
                    action();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        #endregion



        #region Interface IUserBox support

        /// <summary>
        /// An explicit PhoneCode wins; otherwise the text between the first '(' and the first ')'
        /// of Country is used, e.g. "Name (+44)" gives "+44". It returns null when either
        /// parenthesis is missing.
        /// </summary>
        private static string PrasePhoneCode(this CountryPhoneCode countryPhoneCode)
        {
            if (!String.IsNullOrEmpty(countryPhoneCode.PhoneCode))
                return countryPhoneCode.PhoneCode;

            int i1 = countryPhoneCode.Country.IndexOf('(');
            if (i1 >= 0)
            {
                int i2 = countryPhoneCode.Country.IndexOf(')');
                if (i2 >= 0)
                    return countryPhoneCode.Country.Substring(i1 + 1, i2 - i1 - 1);
            }

            return null;
        }

        /// <summary>
        /// Without supportedCountries, the resource list is filtered to entries that have both a
        /// country code and a phone mask. With supportedCountries, each supported country is
        /// matched to a resource entry by CountryCode, ignoring case. A match takes the supported
        /// phone code; an unmatched country becomes a new entry built from the supported values.
        /// The result is sorted by Country and loaded into the box only when it has entries.
        /// </summary>
        internal static void InitResources(this IExtUserBox userBox, ScPhoneNumberBox txtPhone, IEnumerable<ICountryPhoneCode> supportedCountries)
        {
            // The image list is created on this container, so it is disposed together with the
            // user box's components.
            userBox.Components = new System.ComponentModel.Container();
            txtPhone.CountryFlags = new System.Windows.Forms.ImageList(userBox.Components);

            IEnumerable<CountryPhoneCode> countries = null;

            var resCountries = MessageHelper.LoadFromResource<List<CountryPhoneCode>>("CountryPhoneCodes.xml", CountryPhoneCode.MoveFunction);
            if (supportedCountries == null)
                countries = resCountries
                .Where(c =>
                {
                    if (String.IsNullOrWhiteSpace(c.CountryCode))
                        return false;
                    if (String.IsNullOrWhiteSpace(c.PhoneMask))
                        return false;
                    // This lambda runs lazily each time countries is enumerated, both in Any and
                    // in the later OrderBy. It fills a missing phone code on the shared resource
                    // entry itself.
                    if (c.PhoneCode == null)
                        c.PhoneCode = c.PrasePhoneCode();
                    return true;
                });
            else
                countries = supportedCountries.Select(c =>
                    {
                        // When the resource list holds the same code twice, the first entry is
                        // used.
                        CountryPhoneCode cpc = resCountries.FirstOrDefault(r => String.Compare(r.CountryCode, c.CountryCode, true) == 0);
                        if (cpc != null)
                        {
                            // The supported list's phone code overrides the one from the resource
                            // file.
                            cpc.PhoneCode = c.PhoneCode;
                            return cpc;
                        }
                        // With no resource entry, the flag lookup relies on CountryCode alone, and
                        // the display name comes from the supplied item's ToString.
                        return new CountryPhoneCode {CountryCode = c.CountryCode, Country = c.ToString(), PhoneCode = c.PhoneCode};
                    });

            // Any enumerates the lazy query once, and OrderBy enumerates it again when the phone
            // box consumes it.
            if (countries != null && countries.Any())
                txtPhone.LoadCountryPhoneCodes(countries.OrderBy(c => c.Country), CountryFlags.ResourceManager);
        }

        #endregion


        #region Private common methods

        /// <summary>
        /// A DataSource that is an IList takes precedence over Items. When DisplayMember is set,
        /// that property is read by reflection from the item and a null property value yields null;
        /// otherwise the item's ToString is used. A negative or out-of-range index returns null.
        /// </summary>
        public static string GetDisplayValue(this ComboBox comboBox, Int32 index)
        {
            string value = null;

            System.Collections.IList items = comboBox.DataSource as System.Collections.IList ?? comboBox.Items;

            if (items != null && index >= 0 && index < items.Count)
            {
                Object item = items[index];

                if (!String.IsNullOrEmpty(comboBox.DisplayMember))
                    value = item.GetType().GetProperty(comboBox.DisplayMember).GetValue(item)?.ToString();
                else
                    value = item != null ? item.ToString() : null;
            }

            return value;
        }

        /// <summary>
        /// Rate is a fraction, so it is scaled to a percentage: 0.42 becomes 42. States without
        /// their own text return the size text alone.
        /// </summary>
        public static String GetDescription(this DownloadProcessing processing, decimal resourceSize)
        {
            var text = resourceSize.GetSizeText();

            switch (processing.State)
            {
                case DownloadStateEnum.Initializing:
                    return MessageHelper.GetResource("CmeInitializing", text);

                case DownloadStateEnum.Downloading:
                    return MessageHelper.GetResource("CmeDownloading", text, processing.Rate * 100F);

                case DownloadStateEnum.Extracting:
                    return MessageHelper.GetResource("CmeDecrypting", text);
            }

            return text;
        }

        /// <summary>
        /// A stored resource that is not yet downloaded shows its size in parentheses after the
        /// text.
        /// </summary>
        public static String GetDescription(this RdResource resource)
        {
            var text = ((decimal)resource.Size).GetSizeText();

            switch (resource.State)
            {
                case ResourceStatusEnum.rseStored:
                    return MessageHelper.GetResource("CmeNotDownloaded") + " (" + text + ")";

                case ResourceStatusEnum.rseDownloading:
                    return MessageHelper.GetResource("CmeDownloading", text, resource.ProcessingRate * 100D);

                case ResourceStatusEnum.rseUploading:
                    return MessageHelper.GetResource("CmeUploading", text, resource.ProcessingRate * 100D);
            }

            return text;
        }

        /// <summary>
        /// An empty string takes the size argument, so the same resource formats as GetDescription
        /// are reused without a size; unlisted states give null.
        /// </summary>
        public static String StatusAsInfo(this UploadProcessing processing)
        {
            switch (processing.State)
            {
                case UploadStateEnum.Initializing:
                    return MessageHelper.GetResource("CmeInitializing", "");
                case UploadStateEnum.Storing:
                    return MessageHelper.GetResource("CmeStoring", "");
                case UploadStateEnum.Uploading:
                    return MessageHelper.GetResource("CmeUploading", "", processing.Rate * 100F);
            }
                
            return null;
        }

        /// <summary>
        /// Recipients with a valid address are grouped by domain, largest group first, and every
        /// domain tied for the largest count is a candidate. A service's ServiceId is compared
        /// directly with these domain strings. The internal button is chosen when its ServiceId is
        /// a candidate; otherwise the first button matching any candidate is chosen. Fallbacks are
        /// the internal button, then any button. Example: a@x, b@x, c@y gives candidates {x}.
        /// </summary>
        internal static IRadioButton FindPreferredService(this IEnumerable<RecipientInfo> recipients, Func<Func<IRadioButton, bool>, IRadioButton> searchInotAvailableServices)
        {
            IRadioButton selected = null;

            var groups = recipients
                .Where(r => GetCompanyName(r.Address) != null)
                .GroupBy(r => GetCompanyName(r.Address))
                .OrderByDescending(r => r.Count())
                .ToList();

            // Looked up once because it serves both as the preferred match among the candidates
            // and as the first fallback.
            IRadioButton iRdButton = searchInotAvailableServices(b => b.Internal);

            if (groups.Any())
            {
                var srcGroup = groups.First();
                var maxCount = srcGroup.Count();

                // Ties keep every top domain: x with 2 and y with 2 gives candidates {x, y}.
                var allMaxCompanies = groups
                    .Where(g => g.Count() == maxCount)
                    .Select(g => g.Key)
                    .ToList();

                if (iRdButton != null && allMaxCompanies.Contains(iRdButton.ServiceId))
                    selected = iRdButton;
                else
                    selected = 
                    searchInotAvailableServices(b => allMaxCompanies.Contains(b.ServiceId));
            }

            if (selected == null)
                selected = iRdButton;

            if (selected == null)
                selected = searchInotAvailableServices(b => true );

            return selected;
        }


        public static String StatusAsInfo(this DownloadProcessing processing)
        {
            switch (processing.State)
            {
                case DownloadStateEnum.Initializing:
                    return MessageHelper.GetResource("CmeInitializing", "");
                case DownloadStateEnum.Downloading:
                    return MessageHelper.GetResource("CmeDownloading", "", processing.Rate * 100F);
                case DownloadStateEnum.Extracting:
                    return MessageHelper.GetResource("CmeDecrypting", "");
                case DownloadStateEnum.Attachments:
                    // This is the only state that passes the rate without a size argument, and a
                    // NaN rate is shown as 0.
                    return MessageHelper.GetResource("CmeDownloadAttachments", (float.IsNaN(processing.Rate) ? 0F : processing.Rate) * 100F);
            }

            return null;
        }

        /// <summary>
        /// Without any processing state, the progress is 0.
        /// </summary>
        public static Double AsPercent(this DownloadProcessing? processing)
        {
            if(processing == null)
                return 0D;

            return processing.Value.AsPercent();
        }

        /// <summary>
        /// A NaN rate is treated as 0. Downloading spans 0.1 to 0.9, so a rate of 0.5 gives 0.5;
        /// Extracting is fixed at 0.93. Attachments gives 1 plus the rate, so the result can exceed
        /// 1 (up to 2 at rate 1). Unlisted states give 1.
        /// </summary>
        public static Double AsPercent(this DownloadProcessing processing)
        {
            float rate = float.IsNaN(processing.Rate) ? 0F : processing.Rate;

            switch (processing.State)
            {
                case DownloadStateEnum.Initializing:
                    return 0.05D;

                case DownloadStateEnum.Downloading:
                    return 0.1D + 0.8D * rate;

                case DownloadStateEnum.Extracting:
                    return 0.93D;

                case DownloadStateEnum.Attachments:
                    return 1D + rate;
            }

            return 1D;
        }

        public static Double AsPercent(this UploadProcessing? processing)
        {
            if (processing == null)
                return 0D;

            return processing.Value.AsPercent();
        }

        /// <summary>
        /// Storing is fixed at 0.25, and Uploading spans 0.30 to 1.0, so a rate of 0.5 gives 0.65.
        /// A NaN rate counts as 0, and unlisted states give 1.
        /// </summary>
        public static Double AsPercent(this UploadProcessing processing)
        {
            float rate = float.IsNaN(processing.Rate) ? 0F : processing.Rate;

            switch (processing.State)
            {
                case UploadStateEnum.Initializing:
                    return 0.05D;

                case UploadStateEnum.Storing:
                    return 0.25D;

                case UploadStateEnum.Uploading:
                    return 0.30D + 0.70D * rate;
            }

            return 1D;
        }

        /// <summary>
        /// ToList evaluates the filter once and returns a fixed list. Here a null info or a null
        /// domain list throws, while the IAccountInfo overload returns an empty list.
        /// </summary>
        internal static IEnumerable<UserServiceDomain> GetPreferedDomains(this IClientInfo info)
        {
            return info.UserServiceDomains.Where(d => d.IsPrefered).ToList();
        }

        internal static IEnumerable<UserServiceDomain> GetPreferedDomains(this IAccountInfo info)
        {
            if (info == null || info.UserServiceDomains == null)
                return new List<UserServiceDomain>();

            return info.UserServiceDomains.Where(d => d.IsPrefered).ToList();
        }

        /// <summary>
        /// This adapter reads through to the wrapped account on every access, so it reflects later
        /// changes to that account. Its caption and colour are public members outside IClientInfo,
        /// and TryGetConnectState reaches them through a type test.
        /// </summary>
        private class AccountClientInfo : IClientInfo
        {
            private IAccountInfo info;
            public AccountClientInfo(IAccountInfo info)
            {
                this.info = info;
            }

            public Color GetConnectStateColor { get { return info.GetConnectStateColor(); } }
            public string GetConnectStateText { get { return info.GetConnectState(); } }

            IClientKey IClientInfo.Key { get { return info; } }

            RegistrationStatusEnum IClientInfo.RegisterState { get { return info.RegisterState; } }

            /// <summary>
            /// Only AccountType Internal counts as internal; Undefined and External do not.
            /// </summary>
            bool IClientInfo.IsInternal { get { return info.AccountType == (AccountTypeEnum.Internal); } }

            IEnumerable<UserServiceDomain> IClientInfo.UserServiceDomains { get { return info.UserServiceDomains; } }

            IClientSettings IClientInfo.Settings { get { return info.Settings; } }
        }

        /// <summary>
        /// Only wrappers made by AsClientInfo yield true. Any other IClientInfo gives false, with
        /// the default colour and null text.
        /// </summary>
        public static bool TryGetConnectState(this IClientInfo info, out Color color, out String text)
        {
            color = default(Color);
            text  = null;

            AccountClientInfo accInfo = info as AccountClientInfo;
            if (accInfo == null)
                return false;

            color = accInfo.GetConnectStateColor;
            text = accInfo.GetConnectStateText;

            return true;
        }

        public static IClientInfo AsClientInfo(this IAccountInfo info)
        {
            return new AccountClientInfo(info);
        }

        /// <summary>
        /// Used for log text; a null account prints as "[NULL]".
        /// </summary>
        public static String AsString(this IAccountInfo info)
        {
            if (info == null)
                return "[NULL]";

            return String.Format("AccountInfo({0}, {1}, {2})"
                , info.ServiceId
                , info.Account
                , info.ClientState);
        }

        /// <summary>
        /// Deleted takes precedence over unregistered, and only a registered, undeleted account
        /// shows its client-state text.
        /// </summary>
        public static String GetConnectState(this IAccountInfo info)
        {
            string resKey = null;

            if (info.IsDeleted)
                resKey = "AccState01_Deleted";
            else if (info.RegisterState != RegistrationStatusEnum.On)
                resKey = "AccState03_Unregistered";
            else
                return info.ClientState.AsString();
            

            return MessageHelper.GetResource(resKey);
        }

        /// <summary>
        /// The text of a client state, from the AccState resources.
        /// </summary>
        public static String AsString(this ClientStateEnum state)
        {
            // Several states share one caption: LoggedOut and cseClosed read as disconnected, the
            // password and code steps read as connecting, and any unlisted state falls to the
            // initializing text.
            switch (state)
            {
                case ClientStateEnum.Unregistered:
                    return MessageHelper.GetResource("AccState03_Unregistered");
                case ClientStateEnum.Disconnected:
                case ClientStateEnum.LoggedOut:
                case ClientStateEnum.cseClosed:
                    return MessageHelper.GetResource("AccState04_Disconnected");
                case ClientStateEnum.Connecting:
                case ClientStateEnum.Reconnecting:
                case ClientStateEnum.csApproveCode:
                case ClientStateEnum.esPasswordChange:
                case ClientStateEnum.csCheckPassword:
                    return MessageHelper.GetResource("AccState05_Connecting");
                case ClientStateEnum.Connected:
                    return MessageHelper.GetResource("AccState06_Connected");
                case ClientStateEnum.Error:
                case ClientStateEnum.ConnectFail:
                    return MessageHelper.GetResource("AccState07_ConnectFail");
                default:
                    return MessageHelper.GetResource("AccState00_Initializing");
            }
        }

        /// <summary>
        /// The key is built from the enum member name, e.g. Internal becomes
        /// "AccountType_Internal", so renaming a member changes the key that is looked up.
        /// </summary>
        public static String AsString(this AccountTypeEnum type)
        {
            return MessageHelper.GetResource("AccountType_" + type);
        }

        internal static String AsString(this UserCheckResultEnum result)
        {
            return MessageHelper.GetResource("UserCheck_" + result);
        }

        internal static String AsString(this UserSetResultEnum result)
        {
            return MessageHelper.GetResource("UserSet_" + result);
        }

        /// <summary>
        /// Only a deleted account or an Off registration gets the error colour; an Undefined
        /// registration falls through to the client-state colours.
        /// </summary>
        public static Color GetConnectStateColor(this IAccountInfo info)
        {
            if (info.IsDeleted || info.RegisterState == RegistrationStatusEnum.Off)
                return SettingsManager.Clr_Theme_Text_Error;

            switch (info.ClientState)
            {
                case ClientStateEnum.Disconnected:
                    return SettingsManager.Clr_Text_Secondary;
                case ClientStateEnum.Connected:
                    return SettingsManager.Clr_Secured_Background;
                default:
                    return SettingsManager.Clr_Text_Primary;
            }
        }

        /// <summary>
        /// A null or unregistered account offers Register, Connected offers Disconnect and
        /// Disconnected offers Login. Every other client state, such as connecting, offers Cancel.
        /// </summary>
        public static String GetConnectAction(this IAccountInfo accountInfo)
        {
            string resourceKey = null;
            if (accountInfo == null || accountInfo.RegisterState != RegistrationStatusEnum.On)
                resourceKey = "ActRegister_Text";
            else if (accountInfo != null && accountInfo.ClientState == ClientStateEnum.Connected)
                resourceKey = "ActDisconnect_Text";
            else if (accountInfo.ClientState == ClientStateEnum.Disconnected)
                resourceKey = "ActLogin_Text";
            else
                resourceKey = "ActCancel_Text";

            return MessageHelper.GetResource(resourceKey);
        }

        
        /// <summary>
        /// This relies on the numeric order of ClientStateEnum. States up to Disconnected map to
        /// disconnected, states between Disconnected and Connected map to connecting, and Connected
        /// maps to not loaded. Above Connected, cseClosed maps to unregistered and the rest to
        /// disconnecting.
        /// </summary>
        public static SecureMailStateEnum GetSecureState(this IAccountInfo info)
        {
            SecureMailStateEnum result = SecureMailStateEnum.smsUndefined;

            if (info.IsDeleted || info.RegisterState != RegistrationStatusEnum.On)
                result = SecureMailStateEnum.smsUnregistered;
            else if (info.ClientState <= ClientStateEnum.Disconnected)
                result = SecureMailStateEnum.smsDisconnected;
            else if (info.ClientState < ClientStateEnum.Connected)
                result = SecureMailStateEnum.smsConnecting;
            else if (info.ClientState == ClientStateEnum.Connected)
                result = SecureMailStateEnum.smsNotLoaded;
            else if (info.ClientState == ClientStateEnum.cseClosed)
                result = SecureMailStateEnum.smsUnregistered;
            else 
                result = SecureMailStateEnum.smsDisconnecting;

            return result;
        }

        /// <summary>
        /// The cast selects the IClientKey EqualTo rather than this overload, so the call does not
        /// recurse; a null source gives false.
        /// </summary>
        public static bool EqualTo(this IAccountInfo srcInfo, object cmp)
        {
            if (srcInfo == null)
                return false;

            return ((IClientKey)srcInfo).EqualTo(cmp);
        }

        /// <summary>
        /// This throws InvalidCastException when the account is not an AccountInfoHelper.
        /// </summary>
        public static void SetPassword(this IAccountInfo info, string password)
        {
            ((AccountInfoHelper)info).SetPassword(password);
        }

        /// <summary>
        /// A buffer is turned into text by EncodeString, and a file is read whole from FilePath;
        /// any other content type throws ArgumentException.
        /// </summary>
        internal static string ReadAsText(this ICryptocontent cryptocontent)
        {
            switch (cryptocontent.Type)
            {
                case CryptocontentTypeEnum.Buffer:
                    return cryptocontent.Content.EncodeString();
                case CryptocontentTypeEnum.File:
                    return File.ReadAllText(cryptocontent.FilePath);
            }

            throw new System.ArgumentException(String.Format("Cryptocontent type {0} filed", cryptocontent.Type));
        }

        /// <summary>
        /// Base64 is used as the text when it is non-null, otherwise the content is encoded. A
        /// plain body is escaped by AddEscapeChars, an HTML body is returned unchanged, and any
        /// other resource type throws ArgumentException.
        /// </summary>
        internal static string GetBodyHtmlText(this RdResource bodyResource)
        {
            var content = bodyResource.Base64 ?? bodyResource.Content.EncodeString();

            switch (bodyResource.Type)
            {
                case ResourceTypeEnum.rrteBodyPlain:
                    return content.AddEscapeChars();

                case ResourceTypeEnum.rrteBodyHtml:
                    return content;
            }

            throw new System.ArgumentException(String.Format("Resource type({0}) is failed value", bodyResource.Type));
        }

        /// <summary>
        /// The key is fetched first so it can appear in both the exception and the log lines. An
        /// account without IDeletedAccessor throws NotImplementedException, and logging happens
        /// only when a logger is supplied.
        /// </summary>
        public static void SetDeleted(this IAccountInfo info, Boolean isDeleted = true, ILogger logger = null)
        {
            ClientKey key = info.GetKey();

            IDeletedAccessor deletedInfo = info as IDeletedAccessor;
            if (deletedInfo == null)
                throw
                    new NotImplementedException(String.Format("{0}({1}): interface IDeletedAccessor is not implemented"
                        , info.GetType().Name
                        , key));

            deletedInfo.IsDeleted = isDeleted;

            if (isDeleted)
            {
                if (logger != null)
                    logger.Info(String.Format("DELETE: {0}", key));
            }
            else if (logger != null)
            {
                logger.Info(String.Format("RESTORE: {0}", key));
            }
        }

        /// <summary>
        /// This updates the account of the pair in place from its client and returns that same
        /// instance. The registration state becomes Undefined when there is no client. An error
        /// result stores its message; otherwise a stored message is cleared once the add-in version
        /// meets the required version. Only in the Connected state are the client's service mode
        /// and internal or external type copied.
        /// </summary>
        public static IAccountInfo GetAccountInfo(this KeyValuePair<IAccountInfo, IRdClient> value, ClientStateEnum state = default(ClientStateEnum), IResult casue = null)
        {
            IAccountInfo info = value.Key;
            // Every write goes through this cast, so an account of another IAccountInfo type
            // throws InvalidCastException.
            AccountInfoHelper helper = (AccountInfoHelper)info;

            // An explicit state wins; with the default state the client's own state is used. For
            // example, a default state with a client in Connecting gives Connecting.
            helper.ClientState = state != default(ClientStateEnum) ? state : value.Value?.State ?? state;
            var regState = value.Value?.RegisterState ?? RegistrationStatusEnum.Undefined;
            helper.RegisterState = regState;

            // This tests the state argument, not the resolved ClientState.
            if (info.AccountType == AccountTypeEnum.Undefined && state >= ClientStateEnum.Disconnected)
                helper.UpdateAccountType(value.Value);

            if (casue != null)
            {
                // The first AppVersion argument becomes the required version and the last becomes
                // the recommended one; a single version sets both.
                var versions = casue.Arguments.OfType<AppVersion>();

                if (versions.Any())
                {
                    if (info.VersionRequired != versions.First())
                        helper.VersionRequired = versions.First();

                    if (info.VersionRecommended != versions.Last())
                        helper.VersionRecommended = versions.Last();
                }
            }

            if (casue.IsError())
            {
                string errText = casue.GetMessage();
                helper.ErrorMessage = errText;
            }
            else if (ThisAddIn.Version >= info.VersionRequired && !String.IsNullOrEmpty(info.ErrorMessage))
                helper.ErrorMessage = null;

            if (state == ClientStateEnum.Connected)
            {
                if (info.ServiceMode != value.Value.ServiceMode)
                    helper.ServiceMode = value.Value.ServiceMode;

                AccountTypeEnum accType = value.Value.IsInternal
                    ? AccountTypeEnum.Internal
                    : AccountTypeEnum.External;

                if (info.AccountType != accType)
                    helper.AccountType = accType;
            }

            return info;
        }

        /// <summary>
        /// Returns the first body resource, or null when the sequence has none.
        /// </summary>
        internal static RdResource GetBody(this IEnumerable<RdResource> resources)
        {
            return resources.FirstOrDefault(r => r.IsBody);
        }

        /// <summary>
        /// ["x","y"] gives "{x, y}". An empty sequence gives an empty string, not "{}".
        /// </summary>
        public static String AsString(this IEnumerable<string> strings)
        {
            var sb = new StringBuilder();
            foreach (var s in strings)
            {
                if(sb.Length == 0)
                    sb.Append("{");
                else
                    sb.Append(", ");

                sb.Append(s);
            }

            if (sb.Length > 0) sb.Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Same layout in square brackets, with each address converted to its string form.
        /// </summary>
        public static String AsString(this IEnumerable<EmailAddress> strings)
        {
            var sb = new StringBuilder();
            foreach (var s in strings)
            {
                if (sb.Length == 0)
                    sb.Append("[");
                else
                    sb.Append(", ");

                sb.Append((string)s);
            }

            if (sb.Length > 0)
                sb.Append("]");

            return sb.ToString();
        }

        /// <summary>
        /// Keeps accounts whose Account is in emails and that pass the optional filter; null
        /// accounts give an empty set. SortedSet orders by Comparer&lt;T&gt;.Default, so T must be
        /// comparable, and items the comparer ranks equal collapse to one.
        /// </summary>
        internal static IEnumerable<T> GetOrderedAvailableClients<T>(this IEnumerable<EmailAddress> emails, IEnumerable<T> accounts, Func<T, bool> func = null) where T : IClientKey
        {
            return new SortedSet<T>(
                (accounts == null ? new T[] { } : accounts.Where(c => emails.Contains(c.Account) && (func == null || func(c)))).Distinct());
        }

        /// <summary>
        /// The matching accounts are sorted before joining, so the same accounts give the same hash
        /// regardless of input order. String hash codes should only be compared within the same
        /// running process.
        /// </summary>
        public static int CalcHashCode(this IEnumerable<EmailAddress> emails, IEnumerable<IClientKey> accounts)
        {
            return string.Join(Environment.NewLine, emails.GetOrderedAvailableClients(accounts)).GetHashCode();
        }

        /// <summary>
        /// Entries that compare equal to Info.Empty are dropped from the result.
        /// </summary>
        public static IEnumerable<Info> AsInfos(this IEnumerable<DeliveryInfo> deliveries)
        {
            return deliveries
                .Select(d => AsInfos(d))
                .Where(i => i != Info.Empty);
        }

        public static Info AsInfos(this DeliveryInfo delivery)
        {
            return new Info()
            {
                RecipientAddress = (string)delivery.Address,

                Status      = delivery.Status,
                Date        = delivery.Date,
                Device      = delivery.Device,
                Location    = delivery.Location,
                AppType     = delivery.AppType
            };
        }

        /// <summary>
        /// The key depends on the status and on whether the resource is an email or an attachment.
        /// Downloading maps to the Delivered keys, and an unlisted status uses the enum name itself
        /// as the key.
        /// </summary>
        private static String GetStatusString(this DeliveryInfo deliveryInfo, ClientTypes.ResourceTypeEnum type)
        {
            string s = null;

            switch(deliveryInfo.Status)
            {
                case DeliveryStatusEnum.Sent:

                    s = (type == ClientTypes.ResourceTypeEnum.Email) 
                        ? "DvryInfo_EmailSent"
                        : "DvryInfo_AttSent";
                    break;

                case DeliveryStatusEnum.RequestDenied:

                    s = (type == ClientTypes.ResourceTypeEnum.Email) 
                        ? "DvryInfo_EmailRequestDenied" 
                        : "DvryInfo_AttRequestDenied";
                    break;

                case DeliveryStatusEnum.Downloading:

                    s = (type == ClientTypes.ResourceTypeEnum.Email) 
                        ? "DvryInfo_EmailDelivered" 
                        : "DvryInfo_AttDelivered";
                    break;

                case DeliveryStatusEnum.Downloaded:

                    s = (type == ClientTypes.ResourceTypeEnum.Email) 
                        ? "DvryInfo_EmailDownloaded" 
                        : "DvryInfo_AttDownloaded";
                    break;

                case DeliveryStatusEnum.Read:

                    s = (type == ClientTypes.ResourceTypeEnum.Email) 
                        ? "DvryInfo_EmailSeen" 
                        : "DvryInfo_AttOpened";
                    break;

                default:

                    s = deliveryInfo.Status.ToString();
                    break;
            }

            return MessageHelper.GetResource(s);
        }

        #endregion


        #region Private - TSC_SecureMailAddin(frmSecureMail.cs)

        /// <summary>
        /// This returns null, not an empty list, while the client manager is not ready. Otherwise
        /// it returns the non-deleted accounts whose address equals this one, in sorted order.
        /// </summary>
        internal static IEnumerable<IAccountInfo> GetAvailableAccounts(this EmailAddress address)
        {
            if (!ClientFactory.IsClientManagerReady)
                return null;

            EmailAddress[] emails = new[] { address };

            IEnumerable<IAccountInfo> clients =
                Globals.ThisAddIn.Clients.Values.Select(v => v.Key);

            return emails.GetOrderedAvailableClients(clients, i => !i.IsDeleted);
        }

        /// <summary>
        /// The tests run in order: digit, length of at least 8, then two case tests. The third
        /// fails when lowercasing leaves the string unchanged, i.e. when it has no uppercase
        /// letter; the fourth fails when it has no lowercase letter. "abcdefg1" fails, while
        /// "Abcdefg1" passes.
        /// </summary>
        internal static Boolean CheckNewPasswordComplexity(this String password)
        {
            Boolean passwordIsNullOrEmpty = String.IsNullOrEmpty(password);

            //1. At least one number
            if (passwordIsNullOrEmpty || password.IndexOfAny(DIGITS.ToCharArray()) == -1)
                return false;

            //2. Minimum length
            if (passwordIsNullOrEmpty || password.Length < PASS_COMPLEXITIVE_MIN_LENGTH)
                return false;

            //3. Has lowercase latters
            if (passwordIsNullOrEmpty || password.ToLowerInvariant() == password)
                return false;

            //4. Has uppercase latters
            if (passwordIsNullOrEmpty || password.ToUpperInvariant() == password)
                return false;

            return true;
        }


        /// <summary>
        /// Units are powers of 1024. Bytes show no decimals, KB and MB show two, and GB and TB show
        /// three, so 1536 gives "1.50 KB" with the current culture's separator. Negative sizes use
        /// the bytes branch.
        /// </summary>
        internal static string GetSizeText(this decimal size)
        {
            if (size < 1024M)
                return $"{size:0} bytes";

            if (size < 1024M * 1024M)
                return $"{size / (1024M):.00} KB";

            if (size < 1024M * 1024M * 1024M)
                return $"{size / (1024M * 1024M):.00} MB";

            if (size < 1024M * 1024M * 1024M * 1024M)
                return $"{size / (1024M * 1024M * 1024M):.000} GB";

            return $"{size / (1024M * 1024M * 1024M * 1024M):.000} TB";
        }



        /// <summary>
        /// True for the three results that point at the phone number or its country.
        /// </summary>
        internal static Boolean IsPhoneIncorrect(this UserCheckResultEnum userCheckResult)
        {
            switch (userCheckResult)
            {
                case UserCheckResultEnum.PhoneRequired:
                case UserCheckResultEnum.PhoneInvalid:
                case UserCheckResultEnum.CountryNotSupport:
                    return true;
            }
            return false;
        }

        internal static IUserService FindPreferredService(IEnumerable<RecipientInfo> recipients, IEnumerable<IUserService> services)
        {
            return null;
        }

        /// <summary>
        /// The domain serves as the grouping key in FindPreferredService; an invalid address gives
        /// null and is skipped there.
        /// </summary>
        internal static String GetCompanyName(EmailAddress address)
        {
            return address.IsValid ? address.Domain : null;
        }

        /// <summary>
        /// Returns null when the link is invalid or the client manager is not ready.
        /// </summary>
        public static String GetServiceId(this StealthLink link)
        {
            return link.IsValid && ClientFactory.IsClientManagerReady 
                ? Globals.ThisAddIn.ClientsManager.ParseServiceId(link) 
                : null;
        }

        

        /// <summary>
        /// The setting is in megabytes, so 5 gives 5242880 bytes. A negative setting means no limit
        /// and returns Decimal.MaxValue, while 0 returns 0.
        /// </summary>
        internal static Decimal GetAutodownloadValue()
        {
            decimal limit_mb = SettingsManager.LimitMb_Autodownload;
            return limit_mb < 0 ? Decimal.MaxValue : limit_mb * 1024M * 1024M;
        }


        #endregion

        #region Private - CryptoSigner(CryptoSigner.cs)

        /// <summary>
        /// Returns the elements found in exactly one of the two sequences, using default equality;
        /// duplicates collapse and the order is not defined. For example, {1,2,3} and {2,3,4} give
        /// {1,4}.
        /// </summary>
        internal static IEnumerable<T> GetDifferences<T>(IEnumerable<T> list1, IEnumerable<T> list2)
        {
            HashSet<T> hsDifferences = new HashSet<T>(list1);

            hsDifferences.SymmetricExceptWith(list2);

            return hsDifferences.ToList();
        }

        #endregion
    }
}
