/*
 * Turns resource names and error codes into localized text and shows that text in message boxes or
 * form controls. Lookups go through GetResourceValue, using SettingsManager.Localization when it
 * is set and the default resource lookup otherwise. A name with no plain resource falls back to an
 * "Err_" error entry via GetExceptionResource, and ApplyFormat fills in the arguments. RunAsync
 * runs work on a pool thread and reports the result on the calling thread's synchronization
 * context. TryCloseMailItem asks the user to save, discard or cancel before an unsaved Outlook
 * mail item closes.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using ClientTypes;
using ControlsLibrary.Controls;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.Properties;
using Outlook2016AddIn.Utils;

#endregion

namespace Outlook2016AddIn.Helpers
{
    /// <summary>
    /// Static helpers, many of them extension methods on string, TimeSpan, IResult,
    /// BaseClientException and Control, so callers can write "name.GetResource(args)" or
    /// "label.ShowError(code)".
    /// </summary>
    public static class MessageHelper
    {
        #region Restricted Files

        /// <summary>
        /// Upper-case file extensions separated by '|', handed out as an array by
        /// GetRestrictedFiles. Callers comparing names against it must upper-case the extension
        /// first.
        /// </summary>
        private const string RestrictedFilesUppered = ".EXE|.PIF|.APPLICATION|.GADGET|.MSI|.MSP|.COM|.SCR|.HTA|.CPL|.MSC|.JAR|.BAT|.CMD|.VB|.VBS|.VBE|.JS|.JSE|.WS|.WSF|.WSC|.WSH|.PS1|.PS1XML|.PS2|.PS2XML|.PSC1|.PSC2|.MSH|.MSH1|.MSH2|.MSHXML|.MSH1XML|.MSH2XML|.SCF|.LNK|.INF|.REG";

        #endregion

        #region Messages helpers

        /// <summary>
        /// Resolves display text for a control. It tries a plain resource first, then an error
        /// resource keyed by the argument count. If both come back empty, the input text itself is
        /// returned, so literal text passed in is shown unchanged.
        /// </summary>
        private static string GetResourceMessage(string text, params object[] args)
        {
            // Null or empty input returns null, which ShowText treats as "hide the control".
            if (String.IsNullOrEmpty(text))
            {
                return null;
            }
            var message = GetResourceValue(text);
            var result = message == null
                ? GetExceptionResource(text, (args != null) ? args.Length : 0, args)
                : GetFormattedMessage(message, args);
            if (String.IsNullOrEmpty(result))
            {
                result = text;
            }
            return result;
        }

        /// <summary>
        /// Returns null when the resource manager has no entry for the name. Every caller relies on
        /// that null to try the "Err_" fallback.
        /// </summary>
        private static string GetResourceValue(string name)
        {
            string value = null;
            var resources = global::Outlook2016AddIn.Properties.Resources.ResourceManager;
            var culture = SettingsManager.Localization;
            if (culture == null)
            {
                value = resources.GetString(name);
            }
            else
            {
                value = resources.GetString(name, culture);
            }
            return value;
        }

        /// <summary>
        /// Formats a remaining time with the first unit whose total exceeds one, rounding the
        /// total. For example, 36 hours gives TotalDays 1.5, which rounds to "2 days", and 90
        /// minutes gives "2 hours".
        /// </summary>
        private static string AsString(this TimeSpan timeSpan)
        {
            var timeCount = 0;
            var timeRecord = string.Empty;
            // The test is strictly greater than one, so exactly one day falls through to the hours
            // branch and shows as "24 hours".
            if (timeSpan.TotalDays > 1)
            {
                timeCount = (Int32) Math.Round(timeSpan.TotalDays); timeRecord = Resources.MsgDAYS;
            }
            else if (timeSpan.TotalHours > 1)
            {
                timeCount = (Int32) Math.Round(timeSpan.TotalHours); timeRecord = Resources.MsgHOURS;
            }
            else if (timeSpan.TotalMinutes > 1)
            {
                timeCount = (Int32) Math.Round(timeSpan.TotalMinutes); timeRecord = Resources.MsgMINUTES;
            }
            else
            {
                // Below one minute the seconds component is bumped by one, so 30.4 seconds shows
                // as "31 seconds". A negative span, such as a deadline already past, also lands
                // here.
                timeCount = timeSpan.Seconds + 1; timeRecord = Resources.MsgSECONDS;
            }
            return $"{timeCount} {timeRecord}";
        }

        /// <summary>
        /// Culture-aware form used when a localization is set. It takes the whole component of the
        /// chosen unit rather than rounding the total, then adds one in every branch. For example,
        /// 1 day 20 hours gives Days = 1 and shows "2 days", and 90 minutes gives Hours = 1 and
        /// shows "2 hours".
        /// </summary>
        private static string AsString(this TimeSpan timeSpan, CultureInfo culture)
        {
            var resources = global::Outlook2016AddIn.Properties.Resources.ResourceManager;
            var timeCount = 0;
            var timeRecord = string.Empty;
            if (timeSpan.TotalDays > 1)
            {
                timeCount = timeSpan.Days; timeRecord = "MsgDAYS";
            }
            else if (timeSpan.TotalHours > 1)
            {
                timeCount = timeSpan.Hours; timeRecord = "MsgHOURS";
            }
            else if (timeSpan.TotalMinutes > 1)
            {
                timeCount = timeSpan.Minutes; timeRecord = "MsgMINUTES";
            }
            else
            {
                timeCount = timeSpan.Seconds; timeRecord = "MsgSECONDS";
            }
            // Unit names are looked up by key in the chosen culture, so the number and the unit
            // word share one culture.
            return string.Format(culture, "{0} {1}", timeCount + 1, resources.GetString(timeRecord, culture));
        }

        /// <summary>
        /// Fills a format string. String arguments that name a resource are replaced by that
        /// resource's text. A trailing DateTime or IClientKey argument is expanded into several
        /// placeholders.
        /// </summary>
        private static string ApplyFormat(string message, params object[] args)
        {
            if (message == null)
            {
                return null;
            }
            var result = String.Empty;
            // Only the last argument is checked. A DateTime there means a deadline, and an
            // IClientKey there means a service/account pair.
            var dateEndLine = ((args != null) ? args.LastOrDefault() : null) as DateTime?;
            var clientKey = ((args != null) ? args.LastOrDefault() : null) as IClientKey;
            List<object> arguments;
            if (args != null)
            {
                arguments = new List<object>();
                foreach (var arg in args)
                {
                    var resource = arg as string;
                    if (resource != null)
                    {
                        // A string argument that names no resource stays as it is.
                        var argument = GetResource(resource);
                        arguments.Add(argument ?? arg);
                    }
                    else
                    {
                        arguments.Add(arg);
                    }
                }
            }
            else
            {
                arguments = args.ToList();
            }
            if (dateEndLine.HasValue)
            {
                var timespan = dateEndLine.Value.Subtract(DateTime.Now);
                // The deadline is dropped and replaced by three values: remaining time, short date
                // and short time. With args ("X", deadline), placeholders {0}..{3} receive X, e.g.
                // "2 days", the date and the time.
                arguments = arguments.Take(args.Length - 1).ToList();
                var culture = SettingsManager.Localization;
                if (culture == null)
                {
                    arguments.Add(AsString(timespan));
                    arguments.Add(dateEndLine.Value.ToString("d"));
                    arguments.Add(dateEndLine.Value.ToString("t"));
                }
                else
                {
                    arguments.Add(AsString(timespan, culture));
                    arguments.Add(dateEndLine.Value.ToString("d", culture));
                    arguments.Add(dateEndLine.Value.ToString("t", culture));
                }
                result = string.Format(message, arguments.ToArray());
            }
            else if (clientKey != null)
            {
                // The key object is replaced by two values, ServiceId then Account, at the last
                // two placeholder positions.
                arguments = arguments.Take(args.Length - 1).ToList();
                arguments.Add(clientKey.ServiceId); arguments.Add(clientKey.Account);
                result = string.Format(message, arguments.ToArray());
            }
            else
            {
                // Only this plain branch tolerates a message whose placeholders don't match the
                // arguments; on a FormatException it returns the unformatted text.
                try
                {
                    result = string.Format(message, arguments.ToArray());
                }
                catch (FormatException)
                {
                    result = message;
                }
            }
            return result;
        }

        /// <summary>
        /// Formats only when there is text and at least one argument. Otherwise the message is
        /// returned as is, null included.
        /// </summary>
        private static string GetFormattedMessage(string message, params object[] args)
        {
            if (!String.IsNullOrEmpty(message) && args != null && args.Any())
            {
                return ApplyFormat(message, args);
            }
            return message;
        }

        /// <summary>
        /// Looks up "Err_{name}_{count}" and steps the count down until something is found. With
        /// name "Timeout" and two arguments, it tries Err_Timeout_2, then Err_Timeout_1, then
        /// Err_Timeout. The result may be null.
        /// </summary>
        private static string GetExceptionResource(string name, int argsCount, params object[] args)
        {
            var message = GetResourceValue((argsCount == 0)
                ? "Err_" + name
                : $"Err_{name}_{argsCount}");
            if ((message == null) && (argsCount > 0))
            {
                return GetExceptionResource(name, argsCount - 1, args);
            }
            // A variant found at a lower count still receives all the arguments; string.Format
            // ignores any that have no placeholder.
            if (argsCount > 0)
            {
                return GetFormattedMessage(message, args);
            }
            return message;
        }

        internal static string AsString(this BaseClientException exception)
        {
            return GetMessage(exception);
        }

        /// <summary>
        /// Builds a new array on each call, so callers may change it freely.
        /// </summary>
        internal static string[] GetRestrictedFiles()
        {
            return RestrictedFilesUppered.Split('|');
        }

        #endregion

        #region Resource helpers

        internal static string GetResource(ResultsEnum result, params object[] args)
        {
            return GetResource(result.ToResource(), args);
        }

        /// <summary>
        /// Used both as an extension on a resource name and, through the ResultsEnum overload, with
        /// a result code. When no plain resource exists it falls back to the error-resource chain.
        /// </summary>
        internal static string GetResource(this string resource, params object[] args)
        {
            var message = GetResourceValue(resource);
            if (message == null)
            {
                message = GetExceptionResource(resource, args.Length, args);
            }
            return GetFormattedMessage(message, args);
        }

        /// <summary>
        /// Splits on the given delimiters ('|' when none are given) if any occur in the message;
        /// otherwise it splits into lines. "a|b" gives [a, b], and "a" + NewLine + "b" gives [a,
        /// b].
        /// </summary>
        internal static string[] GetArray(string message, params char[] delimiters)
        {
            if ((delimiters == null) || !delimiters.Any())
            {
                delimiters = new[] { '|' };
            }
            if (message.IndexOfAny(delimiters) >= 0)
            {
                return message.Split(delimiters);
            }
            return message.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        internal static string[] GetArrayResource(string resourceName, params char[] delimiters)
        {
            return GetArray(GetResourceValue(resourceName), delimiters);
        }

        /// <summary>
        /// Three localized web strings are passed to the email resources accessor, which builds the
        /// HTML table around the link, the logo content id and the version.
        /// </summary>
        internal static string GetDefaultHtmlTemplate(StealthLink pridetiaLink, string logoCid, AppVersion version)
        {
            var decryptionInfo = Resources.Web_DecryptInfo;
            var about = Resources.Web_About;
            var viewer = Resources.Web_Viewer;
            return Globals.ThisAddIn.ClientsManager.EmailResourcesAccessor.EmailHTMLTable(version, pridetiaLink, logoCid, decryptionInfo, about, viewer);
        }

        /// <summary>
        /// A cancelled result gives null, so callers show nothing. Otherwise the error code and its
        /// arguments go through the "Err_" lookup, and the result's own ToString is used when no
        /// text is found.
        /// </summary>
        internal static string GetMessage(this IResult result)
        {
            if (result.IsEqualError(TypesExt.ErrCancelled))
            {
                return null;
            }
            var error = GetExceptionResource(result.ErrorCode, result.Arguments.Length, result.Arguments);
            if (String.IsNullOrEmpty(error))
            {
                error = result.ToString();
            }

            return error;
        }

        /// <summary>
        /// Returns false for non-error results and leaves error null. For errors, it reports
        /// whether the code means a blocked account or device, and hands back the error to display.
        /// </summary>
        internal static bool TryParseError(IResult result, out IResult error, out bool isBlocked)
        {
            isBlocked = false;
            error = null;
            if (!result.IsError())
            {
                return false;
            }
            var type = ResultsEnum.UNDEFINED;
            // Unparseable codes keep UNDEFINED, which is not blocked.
            TypesExt.TryParseResult(result.ErrorCode, out type);
            switch (type)
            {
                case ResultsEnum.Err_AccountState:
                case ResultsEnum.Err_DeviceInvalid:
                case ResultsEnum.Err_ByBlock:
                    isBlocked = true; break;
            }
            // An Err_Failed result carrying more than one argument is rebuilt through
            // TypesExt.CreateError from those arguments. Every other error is passed on unchanged.
            if ((ResultsEnum.Err_Failed == type) && result.Arguments.Length > 1)
            {
                error = TypesExt.CreateError(type, result.Arguments);
            }
            else
            {
                error = result;
            }
            return true;
        }

        /// <summary>
        /// Must be called on a thread with a synchronization context, such as the UI thread,
        /// because the continuation is scheduled there. The process runs on the default pool
        /// scheduler, and final runs on that pool thread. Apply then receives the result and a
        /// cancelled flag back on the calling context. The caller cancels through the returned
        /// source.
        /// </summary>
        internal static CancellationTokenSource RunAsync(Func<IResult> process, Action final, Action<IResult, bool> apply)
        {
            var cts = new CancellationTokenSource();
            var ct = cts.Token;
            // FromCurrentSynchronizationContext throws when the calling thread has no
            // synchronization context.
            var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Func<object, Tuple<Action<IResult, bool>, IResult, bool>> function = state =>
            {
                var parameters = (Tuple<CancellationToken, Func<IResult>, Action, Action<IResult, bool>>)state;
                var token = parameters.Item1;
                var work = parameters.Item2;
                var finish = parameters.Item3;
                var action = parameters.Item4;
                var isCancelled = false;
                IResult result = null;
                CancellationTokenRegistration? register = null;
                try
                {
                    try
                    {
                        // Cancelling the token aborts the worker thread in the middle of the work.
                        // The catch below turns that abort into a cancelled result.
                        register = token.Register(Thread.CurrentThread.Abort);
                        result = work();
                        if (result.IsEqualError(TypesExt.ErrCancelled))
                        {
                            isCancelled = true;
                        }
                    }
                    finally
                    {
                        // Final runs whether the work finished, returned, threw or was aborted.
                        // The registration is removed afterwards so a later cancel can no longer
                        // abort this pool thread.
                        finish();
                        if (register != null)
                        {
                            register.Value.Dispose();
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    isCancelled = true;
                    // ResetAbort stops the abort from propagating further, so the function returns
                    // normally and the continuation sees a completed task with isCancelled set.
                    Thread.ResetAbort();
                }
                // The apply delegate travels inside the result tuple, and the continuation calls
                // it from there.
                return Tuple.Create(action, result, isCancelled);
            };
            Action<Task<Tuple<Action<IResult, bool>, IResult, bool>>> controller = task =>
            {
                if (task.IsFaulted || task.IsCanceled)
                {
                    // Work that threw is reported as an error result; a task cancelled before it
                    // ran is reported as cancelled.
                    var error = task.Exception?.GetBaseException();
                    apply(error as IResult ?? error?.CreateError(), task.IsCanceled);
                    return;
                }
                var result = task.Result;
                var action = result.Item1;
                var someResult = result.Item2;
                var isCancelled = result.Item3;
                action(someResult, isCancelled);
            };
            // Passing the token to StartNew lets a cancel before the work starts mark the task
            // Canceled. The controller then reports that as a cancelled call with no result.
            Task.Factory.StartNew(function, Tuple.Create(ct, process, final, apply), ct, TaskCreationOptions.None, TaskScheduler.Default)
                .ContinueWith(controller, taskScheduler);

            return cts;
        }

        /// <summary>
        /// Every dialog here uses the product name as its caption.
        /// </summary>
        internal static DialogResult ShowQuestion(IWin32Window owner, string message, MessageBoxButtons buttons)
        {
            return MessageBox.Show(owner, message, ThisAddIn.ProductName, buttons, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Client exceptions are shown through their IResult error code and localized text. Any
        /// other exception shows its Message.
        /// </summary>
        internal static void ShowError(IWin32Window owner, Exception exception)
        {
            var cknownError = exception as BaseClientException;
            if (cknownError != null)
            {
                ShowError(owner, (IResult)cknownError);
                return;
            }
            ShowError(owner, exception.Message);
        }

        /// <summary>
        /// A null owner selects the MessageBox overload without an owner window.
        /// </summary>
        internal static void ShowError(IWin32Window owner, IResult error)
        {
            var message = GetMessage(error);
            if (owner == null)
            {
                MessageBox.Show(message, ThisAddIn.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show(owner, message, ThisAddIn.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The resource text is used directly as a format string, with no resource lookup.
        /// </summary>
        internal static void ShowError(IWin32Window owner, string resource, params object[] args)
        {
            var message = string.Format(resource, args);
            if (owner == null)
            {
                MessageBox.Show(message, ThisAddIn.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show(owner, message, ThisAddIn.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        internal static void ShowWarning(IWin32Window owner, string resource, params object[] args)
        {
            var message = string.Format(resource, args);
            MessageBox.Show(owner, message, ThisAddIn.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        internal static void ShowInfo(IWin32Window owner, string resource, params object[] args)
        {
            var message = string.Format(resource, args);
            MessageBox.Show(owner, message, ThisAddIn.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        internal static void ShowInfo(IWin32Window owner, string message)
        {
            MessageBox.Show(owner, message, ThisAddIn.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Tries the error-resource text for the code and falls back to the raw code. That string
        /// then goes through the string overload's own "Err_" lookup with no arguments.
        /// </summary>
        internal static void ShowError(this Control error, IResult ex)
        {
            var message = GetExceptionResource(ex.ErrorCode, ex.Arguments.Length, ex.Arguments);
            ShowError(error, message ?? ex.ErrorCode);
        }

        /// <summary>
        /// When no "Err_" entry exists, the message and arguments go to ShowText, which tries a
        /// plain resource and then the literal text. A found error text is shown without further
        /// formatting.
        /// </summary>
        internal static void ShowError(this Control error, string message = null, params object[] arguments)
        {
            var errorMessage = GetExceptionResource(message, arguments.Length, arguments);
            if (errorMessage == null)
            {
                ShowText(error, SettingsManager.Clr_Theme_Text_Error, message, arguments);
            }
            else
            {
                ShowText(error, SettingsManager.Clr_Theme_Text_Error, errorMessage);
            }
        }

        internal static void ShowTextPrimary(this Control control, string text = null, params object[] args)
        {
            ShowText(control, SettingsManager.Clr_Theme_Text_Primary, text, args);
        }

        internal static void ShowText(this Control control, string message = null, params object[] arguments)
        {
            ShowText(control, null, message, arguments);
        }

        /// <summary>
        /// A message that resolves to null or empty hides the control. Otherwise the control is
        /// shown with the text. SwpRichTextBox controls receive the arguments as well, for their
        /// link formatting.
        /// </summary>
        internal static void ShowText(this Control control, Color? foreColor, string text = null, params object[] args)
        {
            var message = GetResourceMessage(text, args);
            if (String.IsNullOrEmpty(message))
            {
                control.Visible = false;
            }
            else
            {
                // The color is assigned only when it differs, avoiding a needless property change
                // and repaint.
                if (foreColor != null && control.ForeColor != foreColor.Value)
                {
                    control.ForeColor = foreColor.Value;
                }
                control.Visible = true;
                var textBox = control as SwpRichTextBox;
                if (textBox != null)
                {
                    textBox.FormatTextWithLinks(message, args);
                }
                else
                {
                    control.Text = message;
                }
            }
        }

        /// <summary>
        /// Rich-text form: a null message hides the box. Otherwise "&lt;br/&gt;" markers in the
        /// resolved text become line breaks before link formatting.
        /// </summary>
        internal static void ShowText(SwpRichTextBox textBox, Color textColor, string message = null, params object[] arguments)
        {
            if (message == null)
            {
                textBox.Visible = false;
                return;
            }
            message = GetResourceMessage(message, arguments);
            message = message.Replace("<br/>", Environment.NewLine);
            textBox.FormatTextWithLinks(message, arguments);
            textBox.ForeColor = textColor;
            textBox.Visible = true;
        }

        /// <summary>
        /// Reads from the resources of the object's runtime type, such as a form's own resx, rather
        /// than the shared Resources class. It formats only when the text is non-empty and
        /// arguments are given.
        /// </summary>
        internal static string GetResourceString(this object resourcedObject, string name, params object[] args)
        {
            var componentResources = new ComponentResourceManager(resourcedObject.GetType());
            string message = null;
            var culture = SettingsManager.Localization;
            if (culture == null)
            {
                message = componentResources.GetString(name);
            }
            else
            {
                message = componentResources.GetString(name, culture);
            }
            return (!String.IsNullOrEmpty(message) && args != null && args.Any())
                ? String.Format(message, args)
                : message;
        }

        /// <summary>
        /// Returns a non-string resource such as an image, from the given manager or from the
        /// shared Resources by default.
        /// </summary>
        internal static object GetResourceObject(string name, ResourceManager resources = null)
        {
            object value = null;
            if (resources == null)
            {
                resources = global::Outlook2016AddIn.Properties.Resources.ResourceManager;
            }
            var culture = SettingsManager.Localization;
            if (culture == null)
            {
                value = resources.GetObject(name);
            }
            else
            {
                value = resources.GetObject(name, culture);
            }
            return value;
        }

        /// <summary>
        /// Reads an embedded resource under the pictures folder into a byte array. It returns null
        /// on any failure, including a missing resource whose stream is null.
        /// </summary>
        internal static byte[] GetResourceArray(string resourceName)
        {
            MemoryStream memoryStream = null;
            var resourcePath = "Outlook2016AddIn.Resources.pictures." + resourceName;
            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
                {
                    memoryStream = stream as MemoryStream;
                    memoryStream = memoryStream ?? new MemoryStream();
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// The image is copied into a second Bitmap before the stream is disposed. A GDI+ Bitmap
        /// built on a stream needs that stream to stay open, so the copy stays valid on its own.
        /// </summary>
        internal static Image GetResourceImage(string resourceName)
        {
            var resourcePath = "Outlook2016AddIn.Resources.pictures." + resourceName;
            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
                using (var source = new Bitmap(stream))
                {
                    return new Bitmap(source);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        internal static string GetResourceText(string resourceName)
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var resourcesType = typeof(Resources);
                // The prefix is the namespace before "Properties". For
                // "Outlook2016AddIn.Properties" it becomes "Outlook2016AddIn.", giving
                // "Outlook2016AddIn.Resources.text." + name.
                var resourcePath = resourcesType.Namespace.Substring(0, resourcesType.Namespace.IndexOf("Properties")) + "Resources.text." + resourceName;
                using (var stream = assembly.GetManifestResourceStream(resourcePath))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            if (reader != null)
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Loads an embedded XML text resource into T. When a localization is set, it also loads
        /// the culture variant and lets moveAction copy localized values into the default instance.
        /// The default instance is always the one returned.
        /// </summary>
        internal static T LoadFromResource<T>(string defaultName, Action<T, T> moveAction = null) where T : new()
        {
            var xmlDefault = MessageHelper.GetResourceText(defaultName);
            var setsDefault = xmlDefault.XmlDeserialize<T>();
            var culture = SettingsManager.Localization;
            if (culture != null)
            {
                var cultureName = string.Empty;
                // The language code goes before the last extension: "Settings.xml" with German
                // becomes "Settings_de.xml", and "Settings" becomes "Settings_de".
                var lastDot = defaultName.LastIndexOf('.');
                if (lastDot < 0)
                {
                    cultureName = defaultName + "_" + culture.TwoLetterISOLanguageName;
                }
                else
                {
                    cultureName = defaultName.Substring(0, lastDot) + "_" + culture.TwoLetterISOLanguageName + defaultName.Substring(lastDot);
                }
                var xmlLocalized = MessageHelper.GetResourceText(cultureName);
                var setsLocalized = xmlLocalized.XmlDeserialize<T>();
                // Without a move action, or without a localized resource, the defaults are
                // returned as loaded.
                if (moveAction != null && setsLocalized != null)
                {
                    moveAction(setsDefault, setsLocalized);
                }
            }
            return setsDefault;
        }
        #endregion

        #region Write Outlook Email

        /// <summary>
        /// The handler may set cancel to true to stop the save that follows.
        /// </summary>
        internal delegate void WriteAction(ref bool cancel);

        /// <summary>
        /// Intended for a mail item's close handling. Cancel is set only when the user presses
        /// Cancel or the write action vetoes the save. A saved item returns OK without prompting.
        /// Choosing No closes the item and discards changes through the _MailItem interface. The
        /// cast is needed because on MailItem, Close names both a method and an event.
        /// </summary>
        internal static DialogResult TryCloseMailItem(MailItem mailItem, ref bool Cancel, WriteAction writeAction = null)
        {
            var closeResult = DialogResult.OK;
            // Pending sending state for the item is cleared before anything else, whatever the
            // user chooses next.
            OutlookHelper.ClearSendingAsync(mailItem);
            if (!mailItem.Saved)
            {
                // The using scope wraps only the dialog, so the named operation covers the time
                // the user spends answering.
                using (var cdc = CodeDurationCalc.CreateOperationCalc("MailItem_Close_SaveRequest")) // Save request on close 
                {
                    closeResult = MessageBox.Show(MessageHelper.GetResource("MsgSaveChanges"), "Microsoft Outlook", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation);
                }
                if (closeResult == DialogResult.Cancel)
                {
                    Cancel = true;
                }
                else if (closeResult == DialogResult.Yes)
                {
                    if (writeAction != null)
                    {
                        writeAction(ref Cancel);
                    }
                    // Save is skipped when the write action cancelled, leaving the item unsaved
                    // and the close stopped.
                    if (!Cancel)
                    {
                        mailItem.Save();
                    }
                }
                else if (closeResult == DialogResult.No)
                {
                    ((_MailItem)mailItem).Close(OlInspectorClose.olDiscard);
                }
            }
            return closeResult;
        }

        #endregion

    }
}
