/*
 * Holds one account's registration, version and service data as a serializable record that is
 * filled from IAccountInfo, IClientKey or IClientInfo sources. Reinit and SetClientInfo copy
 * values across, and both hand domain and settings copying to SetServiceDomains and
 * SetClientSettings. XmlDeserialize reads a list of these records, then adjusts each one's
 * register state and error message. XmlSerialize wraps every account in a fresh copy before
 * writing. A password is kept only as a hash that depends on the current process.
 */
using ClientTypes;
using ControlsLibrary;
using ControlsLibrary.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Outlook2016AddIn.Helpers
{
    [Serializable]
    public class AccountInfoHelper : IAccountInfo, IClientKey, IComparable, Interfaces.IDeletedAccessor
    {
        public bool IsDeleted { get; set; }
        public EmailAddress Account { get; set; }
        public string ServiceId { get; set; }
        public AccountTypeEnum AccountType { get; set; }
        public AppVersion VersionRequired { get; set; }
        public AppVersion VersionRecommended { get; set; }
        public List<UserServiceDomain> ServiceDomains { get; set; }
        public ClientSettings Settings { get; set; }
        [XmlIgnore] public string PhoneHint { get; set; }
        [XmlIgnore] IEnumerable<UserServiceDomain> IAccountInfo.UserServiceDomains => ServiceDomains;
        [XmlIgnore] IClientSettings IAccountInfo.Settings => Settings;
        [XmlIgnore] public string ErrorMessage { get; set; }
        public RegistrationStatusEnum RegisterState { get; set; }
        [XmlIgnore] public ClientStateEnum ClientState { get; set; }
        [XmlIgnore] public ServiceModeEnum ServiceMode { get; set; }
        private byte[] storedPasswordHash;

        public AccountInfoHelper()
        {
        }
        /// <summary>
        /// Only the key fields are copied; every other property keeps its default.
        /// </summary>
        public AccountInfoHelper(IClientKey key)
        {
            Account = key.Account;
            ServiceId = key.ServiceId;
        }
        public AccountInfoHelper(IAccountInfo info)
        {
            Reinit(info);
        }
        /// <summary>
        /// [ControlsLibrary.AccountTypeEnum]: "Account!=registred, 0-unknown; Internal, 1; External, 2"
        /// </summary>
        public void UpdateAccountType(IRdClient client)
        {
            // For example, state On with IsInternal false gives External, and any state other than
            // On gives Undefined whatever IsInternal is.
            AccountType = client.RegisterState == RegistrationStatusEnum.On ?
                    (client.IsInternal ? AccountTypeEnum.Internal : AccountTypeEnum.External) : AccountTypeEnum.Undefined;
        }
        public void Reinit(IAccountInfo info)
        {
            IsDeleted = info.IsDeleted;
            Account = info.Account;
            // Null strings become empty here, but Account is copied as given.
            ServiceId = info.ServiceId ?? string.Empty;
            AccountType = info.AccountType;
            PhoneHint = info.PhoneHint ?? string.Empty;
            RegisterState = info.RegisterState;
            ClientState = info.ClientState;
            ErrorMessage = info.ErrorMessage ?? string.Empty;
            ServiceMode = info.ServiceMode;
            VersionRequired = info.VersionRequired;
            VersionRecommended = info.VersionRecommended;
            // A null source leaves these as null instead of becoming empty copies.
            if(info.UserServiceDomains != null)
                SetServiceDomains(info.UserServiceDomains);
            else
                ServiceDomains = null;
            if(info.Settings != null)
                SetClientSettings(info.Settings);
            else
                Settings = null;
        }

        #region IComparable
        int IComparable.CompareTo(object obj)
        {
            return ClientKeyExt.CompareTo(this, obj);
        }
        #endregion //IComparable

        #region SetData
        internal void SetPassword(string password)
        {
            storedPasswordHash = ComputeHash(password);
        }
        internal void SetClientInfo(IClientInfo newInfo)
        {
            RegisterState = newInfo.RegisterState;
            // Unlike UpdateAccountType, this never yields Undefined, whatever RegisterState is.
            AccountType = newInfo.IsInternal ? AccountTypeEnum.Internal : AccountTypeEnum.External;
            // Both calls need non-null input: Where throws on a null sequence, and
            // SetClientSettings reads properties of settings directly.
            SetServiceDomains(newInfo.UserServiceDomains);
            SetClientSettings(newInfo.Settings);
        }
        internal void SetServiceDomains(IEnumerable<UserServiceDomain> userServiceDomains)
        {
            // Only preferred domains are kept, each as a new object. With three domains of which
            // one is preferred, the list holds one copy; with none preferred it is empty, not
            // null.
            ServiceDomains = new List<UserServiceDomain>(userServiceDomains.Where(usd => usd.IsPrefered).Select(
                usd => new UserServiceDomain { Description = usd.Description, Domain = usd.Domain, IsPrefered = usd.IsPrefered }));
        }
        internal void SetClientSettings(IClientSettings settings)
        {
            Settings = new ClientSettings
            {
                LimitResource = settings.LimitResource,
                PasswordMax = settings.PasswordMax,
                PasswordMin = settings.PasswordMin
            };
        }
        #endregion //SetData

        public override string ToString()
        {
            string deleted = IsDeleted ? "DELETED, " : "";
            return string.Format("{0}{1}, {2}, {3}, Register:{4}, Mode:{5}", deleted, Account, ServiceId, ClientState, RegisterState, ServiceMode);
        }

        /// <summary>
        /// The hash mixes in the process id, product name and add-in version, so the same password
        /// hashes differently in another process or version.
        /// </summary>
        private static byte[] ComputeHash(string password)
        {
            string type = ThisAddIn.ProductName;
            int? proccessId = Process.GetCurrentProcess()?.Id;
            AppVersion version = ThisAddIn.Version;
            // For example, a password "p" gives "_{id}_{product}_{version}_p". A null process id
            // leaves an empty segment between the first two underscores.
            string text = $"_{proccessId}_{type}_{version}_{password}";
            var hasher = SHA256.Create();
            byte[] bytes = text.DecodeBytes();
            return hasher.ComputeHash(bytes);
        }

        public static List<IAccountInfo> XmlDeserialize(string content, ILogger logger)
        {
            // Null or empty input logs a warning and returns null, not an empty list.
            if(string.IsNullOrEmpty(content))
            {
                logger.Warn("XmlDeserialize<IAccountInfo>(content): content is empty");
                return null;
            }
            // These name pairs go to the deserializer, so a value stored under Company ends up in
            // ServiceId.
            var names = new Dictionary<string, string> { { "Company", "ServiceId" }, { "PhoneHint", "PhoneHint" } };
            var accounts = content.XmlDeserializeAsList<AccountInfoHelper>(names, logger);
            if(accounts != null)
            {
                accounts.ForEach(c =>
                {
                    // An account stored as Off whose recommended version is below AppVersion(1, 5,
                    // -1, -1) is turned On. One stored as On is never changed here.
                    if(c.RegisterState == RegistrationStatusEnum.Off)
                        if(c.VersionRecommended < new AppVersion(1, 5, -1, -1))
                            c.RegisterState = RegistrationStatusEnum.On;
                    // If an account needs a newer version than the running add-in, it gets a
                    // version error message.
                    if(c.VersionRequired > ThisAddIn.Version)
                        c.ErrorMessage = MessageHelper.GetResource(ResultsEnum.Err_VersionInvalid, c.VersionRequired);
                });
            }
            // The new list holds the same deserialized objects, typed as IAccountInfo.
            return accounts == null ? null : new List<IAccountInfo>(accounts.Cast<IAccountInfo>());
        }

        public static string XmlSerialize(IEnumerable<IAccountInfo> accounts)
        {
            // Each account is copied through Reinit. As a result, null strings are written as
            // empty and only preferred domains are kept.
            return accounts.Select(acc => new AccountInfoHelper(acc)).ToList().XmlSerialize((ILogger)null);
        }

        [Serializable]
        public class ClientSettings : IClientSettings
        {
            /// <summary>
            /// XmlAttribute makes these values attributes of the settings element, not child
            /// elements.
            /// </summary>
            [XmlAttribute] public int LimitResource { get; set; }
            [XmlAttribute] public int PasswordMin { get; set; }
            [XmlAttribute] public int PasswordMax { get; set; }
        }
    }
}
