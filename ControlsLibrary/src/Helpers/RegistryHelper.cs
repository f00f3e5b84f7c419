/*
 * Reads and watches registry settings: Outlook profile accounts turned into email addresses, the
 * Office UI theme for versions 15 and 16, the Windows preview handler registered for file
 * extensions, and installed Internet Explorer and Click-to-Run Office versions. The watchers wrap
 * the same Office key paths the readers use in a RegistryMonitor, so a caller can re-read after a
 * change. Preview lookups first list the handlers under HKLM, index them by GUID, then resolve
 * each extension's shellex CLSID against that index. RegistrationData, PreviewHandlerInfo and
 * ExtensionInfo are plain holders for those results.
 */
using ClientTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using RegistryUtils;

namespace ControlsLibrary.Helpers
{
    public static class RegistryHelper
    {
        private const  string REG_OFFICE               = @"SOFTWARE\Microsoft\Office\";
        /// <summary>
        /// This path carries its hive because Registry.GetValue and RegistryMonitor take full
        /// paths.
        /// </summary>
        private const  string OfficeThemeKeyName       = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Office\{0}.0\Common\";
        /// <summary>
        /// No hive here because ReadOutlookAccounts opens it under Registry.CurrentUser; the
        /// watcher adds the HKEY_CURRENT_USER prefix itself.
        /// </summary>
        private const  string OfficeAccountsKeyName    = @"SOFTWARE\Microsoft\Office\{0}.0\Outlook\Profiles\{1}\9375CFF0413111d3B88A00104B2A6676\";
        
        public static RegistryMonitor CreateThemeWatcher(string ver)
        {
            return new RegistryMonitor(string.Format(OfficeThemeKeyName, ver), false);
        }
        public static RegistryMonitor CreateOutlookAccountsWatcher(string ver, string profile)
        {
            return new RegistryMonitor(string.Format(@"HKEY_CURRENT_USER\" + OfficeAccountsKeyName, ver, profile), false);
        }

        /// <summary>
        /// Each account subkey may store Service Name, Email and Account Name as strings or as
        /// UTF-16 binary padded with NUL characters; binary values are decoded and stripped of
        /// NULs, and any other kind counts as absent. Email wins over Account Name. A missing
        /// profile key yields an empty list, and duplicates are kept.
        /// </summary>
        public static List<EmailAddress> ReadOutlookAccounts(string ver, string profile)
        {
            var emails = new List<EmailAddress>();
            using (var officeRegKey = Registry.CurrentUser.OpenSubKey(string.Format(OfficeAccountsKeyName, ver, profile)))
            {
                if (officeRegKey != null)
                {
                    foreach (var accountKeyName in officeRegKey.GetSubKeyNames())
                    {
                        using (var accountKey = officeRegKey.OpenSubKey(accountKeyName))
                        {
                            var unknownTypeValue = accountKey.GetValue("Service Name");
                            if (unknownTypeValue != null)
                            {
                                var objKind = accountKey.GetValueKind("Service Name");
                                if (objKind != RegistryValueKind.String)
                                {
                                    if (objKind == RegistryValueKind.Binary)
                                        unknownTypeValue = Encoding.Unicode.GetString((byte[])unknownTypeValue).Replace("\0", "");
                                    else
                                        unknownTypeValue = null;
                                }
                                if (unknownTypeValue != null)
                                {
                                    var strSeviceName = (string)unknownTypeValue;
                                    // Subkeys with one of these three service names are skipped
                                    // before Email or Account Name is read.
                                    if (strSeviceName == "CONTAB" || strSeviceName == "OMSAB" || strSeviceName == "MSUPST MS")
                                        continue;
                                }
                            }
                            unknownTypeValue = accountKey.GetValue("Email");
                            if (unknownTypeValue != null)
                            {
                                var objKind = accountKey.GetValueKind("Email");
                                if (objKind != RegistryValueKind.String)
                                {
                                    if (objKind == RegistryValueKind.Binary)
                                        unknownTypeValue = Encoding.Unicode.GetString((byte[])unknownTypeValue).Replace("\0", "");
                                    else
                                        unknownTypeValue = null;
                                }
                                if (unknownTypeValue != null)
                                {
                                    // The continue stops Account Name from adding a second entry
                                    // once Email was found.
                                    emails.Add((EmailAddress)(string)unknownTypeValue);
                                    continue;
                                }
                            }
                            // An Account Name of a kind other than string or binary ends up null
                            // here, so nothing is added.
                            unknownTypeValue = accountKey.GetValue("Account Name");
                            if (unknownTypeValue != null)
                            {
                                var objKind = accountKey.GetValueKind("Account Name");
                                if (objKind != RegistryValueKind.String)
                                {
                                    if (objKind == RegistryValueKind.Binary)
                                        unknownTypeValue = Encoding.Unicode.GetString((byte[])unknownTypeValue).Replace("\0", "");
                                    else
                                        unknownTypeValue = null;
                                }
                            }
                            // IndexOf('@') > 0 needs at least one character before the '@', so
                            // plain names and values starting with '@' are dropped.
                            if (unknownTypeValue != null && ((string)unknownTypeValue).IndexOf('@') > 0)
                                emails.Add((EmailAddress)(string)unknownTypeValue);
                        }
                    }
                }
            }
            return emails;
        }
        /// <summary>
        /// Only "15" and "16" are read; any other version returns Undefined. The stored value must
        /// be a DWORD, since a value of another type makes the unboxing (int) cast throw.
        /// </summary>
        public static OfficeThemesEnum ReadOfficeTheme(string ver)
        {
            var result = OfficeThemesEnum.Undefined;
            if (ver == "15" || ver == "16")
            {
                // Theme is tried first and UI Theme only when Theme is absent.
                var themeOffice = Registry.GetValue(string.Format(OfficeThemeKeyName, ver), "Theme", null)
                               ?? Registry.GetValue(string.Format(OfficeThemeKeyName, ver), "UI Theme", null);

                // A missing value counts as 0, which maps to White under 15 and Colorful under 16.
                if (themeOffice == null)
                    themeOffice = 0;
                switch (ver)
                {
                    case "15":
                        // Numbers without a case, such as 3 under 15 or 1 under 16, leave the
                        // result Undefined.
                        switch ((int)themeOffice)
                        {
                            case 0: result = OfficeThemesEnum.Office15_White;    break;
                            case 1: result = OfficeThemesEnum.Office15_LightGray;break;
                            case 2: result = OfficeThemesEnum.Office15_DarkGray; break;
                        }
                        break;
                    case "16":
                        switch ((int)themeOffice)
                        {
                            case 0: result = OfficeThemesEnum.Office16_Colorful;   break;
                            case 3: result = OfficeThemesEnum.Office16_DarkGray;   break;
                            case 4: result = OfficeThemesEnum.Office16_Black;      break;
                            case 5: result = OfficeThemesEnum.Office16_White;      break;
                        }
                        break;
                }
            }
            return result;
        }

        #region Windows OS Preview Handler
        
        private const string BaseRegistryKey           = @"SOFTWARE\Microsoft\Windows\CurrentVersion\PreviewHandlers";
        /// <summary>
        /// The doubled braces are string.Format escapes, so the key name keeps single literal
        /// braces around the GUID.
        /// </summary>
        private const string BaseClsIdKey              = @"HKEY_CLASSES_ROOT\{0}\shellex\{{8895b1c6-b41f-4c1c-a562-0d564250836f}}";
        private const string BaseClsIdKey2             = @"HKEY_CLASSES_ROOT\SystemFileAssociations\{0}\shellex\{{8895b1c6-b41f-4c1c-a562-0d564250836f}}";
        private const string BaseFileType              = @"HKEY_CLASSES_ROOT\{0}";
        private const string Perceived                 = "PerceivedType";
        
        /// <summary>
        /// Each value name under the HKLM PreviewHandlers key is parsed as the handler GUID and its
        /// data becomes the display name; a value name that is not a GUID makes new Guid throw.
        /// </summary>
        private static List<PreviewHandlerInfo> GetRegisteredHandlers()
        {
            var handlers = new List<PreviewHandlerInfo>();
            using (var handlersKey = Registry.LocalMachine.OpenSubKey(BaseRegistryKey))
            {
                if (handlersKey != null)
                {
                    // AddRange enumerates the lazy Select at once, which matters because the
                    // lambda reads handlersKey and must run before the using block disposes it.
                    handlers.AddRange(handlersKey.GetValueNames().Select(id => new PreviewHandlerInfo
                    {
                        Id = new Guid(id),
                        Name = handlersKey.GetValue(id, null) as string
                    }));
                }
            }

            // Named handlers are ordered by culture-sensitive string comparison, and handlers
            // without a name go after them.
            handlers.Sort((first, second) => first.Name != null ? second.Name != null ? first.Name.CompareTo(second.Name) : -1 : 1);
            return handlers;
        }
        /// <summary>
        /// The CLSID is searched in three steps: the extension's own shellex key, then the ProgID
        /// named by its default value, then its PerceivedType, each under both HKCR and
        /// SystemFileAssociations. For example, a ".txt" whose default is "txtfile" is next tried
        /// under HKCR\txtfile. The result holds every registered handler and a single extension
        /// entry whose Handler stays null when nothing resolves.
        /// </summary>
        public static RegistrationData LoadRegistrationInformation(string extension)
        {
            var handlers = GetRegisteredHandlers();

            var handlerMapping = new Dictionary<Guid, PreviewHandlerInfo>(handlers.Count);
            handlers.ForEach(handler => handlerMapping.Add(handler.Id, handler));

            var clsIdStr = (Registry.GetValue(string.Format(BaseClsIdKey,  extension), null, null) as string)
                        ?? (Registry.GetValue(string.Format(BaseClsIdKey2, extension), null, null) as string);

            if (clsIdStr == null)
            {
                var keyFileType = Registry.GetValue(string.Format(BaseFileType, extension), null, null) as string;
                clsIdStr = (Registry.GetValue(string.Format(BaseClsIdKey,  keyFileType), null, null) as string)
                        ?? (Registry.GetValue(string.Format(BaseClsIdKey2, keyFileType), null, null) as string);
            }

            if (clsIdStr == null)
            {
                var keyFileType = Registry.GetValue(string.Format(BaseFileType, extension), Perceived, null) as string;
                clsIdStr = (Registry.GetValue(string.Format(BaseClsIdKey,  keyFileType), null, null) as string)
                        ?? (Registry.GetValue(string.Format(BaseClsIdKey2, keyFileType), null, null) as string);
            }

            var mapping = new ExtensionInfo { Extension = extension };
            PreviewHandlerInfo handler;
            // A CLSID that is not among the registered handlers leaves Handler null, and a default
            // value that is not a GUID makes new Guid throw.
            if (clsIdStr != null && handlerMapping.TryGetValue(new Guid(clsIdStr), out handler))
                mapping.Handler = handler;

            return new RegistrationData { Handlers = handlers, Extensions = new List<ExtensionInfo> { mapping } };
        }
        /// <summary>
        /// Every HKCR subkey starting with "." is scanned, but only the direct and
        /// SystemFileAssociations keys are tried, without the ProgID and PerceivedType fallbacks of
        /// the single-extension overload. Every extension is listed, with a null Handler where none
        /// is found.
        /// </summary>
        internal static RegistrationData LoadRegistrationInformation()
        {
            var handlers = GetRegisteredHandlers();

            var handlerMapping = new Dictionary<Guid, PreviewHandlerInfo>(handlers.Count);
            handlers.ForEach(handler => handlerMapping.Add(handler.Id, handler));

            var extensionKeys = Registry.ClassesRoot.GetSubKeyNames();
            // The capacity is the count of all HKCR subkeys, an upper bound, since only
            // dot-prefixed ones are added.
            var extensions    = new List<ExtensionInfo>(extensionKeys.Length);
            foreach (var extensionInfo in extensionKeys.Where(key => key.StartsWith(".")).Select(extension => new ExtensionInfo { Extension = extension }))
            {
                var clsIdStr = (Registry.GetValue(string.Format(BaseClsIdKey,  extensionInfo.Extension), null, null) as string) 
                            ?? (Registry.GetValue(string.Format(BaseClsIdKey2, extensionInfo.Extension), null, null) as string);

                PreviewHandlerInfo handler;
                if (clsIdStr != null && handlerMapping.TryGetValue(new Guid(clsIdStr), out handler))
                    extensionInfo.Handler = handler;
                extensions.Add(extensionInfo);
            }

            return new RegistrationData { Handlers = handlers, Extensions = extensions };
        }

        #endregion

        #region Get Versions and Check Office/IE365

        public static bool IsIEVersionLessThan(string version)
        {
            using (var ieRegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer"))
            {
                // No key means no Internet Explorer (e.g. under Mono), so no older one either.
                if (ieRegKey == null)
                    return false;
                // svcVersion is preferred, and Version is read only when svcVersion is missing or
                // empty.
                var strIeVersion = ieRegKey.GetValue("svcVersion")?.ToString();
                if (string.IsNullOrEmpty(strIeVersion))
                    strIeVersion = ieRegKey.GetValue("Version")?.ToString();
                // If neither value exists or one is malformed, Version.Parse throws. The
                // comparison goes component by component: "11.0.9600" against "10.0" gives false.
                return Version.Parse(strIeVersion) < Version.Parse(version);
            }
        }
        /// <summary>
        /// Returns true only when ProductReleaseIds contains O365ProPlus (ordinal, case-sensitive)
        /// and VersionToReport starts with the digits of versionCode, e.g. 16 with "16.0.x".
        /// Because this is a prefix test, versionCode 1 would also match "16.0".
        /// </summary>
        public static bool GetOffice365(int versionCode, Guid productCode)
        {
            using (var officeRegKey = ExpGetKey(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Office\ClickToRun"))
            {
                if (officeRegKey != null)
                {
                    if (GetStringValue(officeRegKey, "Configuration", "ProductReleaseIds", out string productIds)
                     && GetStringValue(officeRegKey, "Configuration", "VersionToReport",   out string version))
                    {
                        if (productIds.Contains("O365ProPlus") && version.StartsWith(versionCode.ToString()))
                            return true;
                    }
                }
            }
            return false;

        }
        /// <summary>
        /// Tries the 64-bit registry view first, then the 32-bit one. The base keys are disposed
        /// here, but the returned subkey belongs to the caller, who must dispose it, as
        /// GetOffice365 does with using.
        /// </summary>
        private static RegistryKey ExpGetKey(RegistryHive hKey, string sSubKeyName)
        {
            using (var localMachineKey = RegistryKey.OpenBaseKey(hKey, RegistryView.Registry64))
            {
                var regKey = localMachineKey.OpenSubKey(sSubKeyName);
                if (regKey != null)
                    return regKey;
            }
            using (var localMachineKey = RegistryKey.OpenBaseKey(hKey, RegistryView.Registry32))
            {
                var regKey = localMachineKey.OpenSubKey(sSubKeyName);
                if (regKey != null)
                    return regKey;
            }
            return null;
        }
        /// <summary>
        /// Any exception, such as a denied access, is swallowed and reported as false. value is
        /// non-null only when the method returns true. ToString turns a DWORD into its decimal text
        /// and a binary value into its type name.
        /// </summary>
        internal static bool GetStringValue(RegistryKey baseKey, string subKey, string valueKey, out string value)
        {
            value = null;
            try
            {
                using (var key = baseKey.OpenSubKey(subKey))
                {
                    if (key != null)
                    {
                        value = key.GetValue(valueKey)?.ToString();
                        return value != null;
                    }
                }
            }
            catch {}
            return false;
        }

        #endregion
    }

    public class RegistrationData
    {
        public List<PreviewHandlerInfo> Handlers;
        public List<ExtensionInfo>      Extensions;
    }

    public class PreviewHandlerInfo
    {
        public string Name;
        public Guid   Id;

        public override string ToString()
        {
            // Falls back to the GUID text when Name is null or empty, so a list always shows
            // something.
            return !string.IsNullOrEmpty(Name) ? Name : Id.ToString();
        }
    }
    public class ExtensionInfo
    {
        public string            Extension;
        public PreviewHandlerInfo Handler;

        public override string ToString()
        {
            return Extension;
        }
    }
}
