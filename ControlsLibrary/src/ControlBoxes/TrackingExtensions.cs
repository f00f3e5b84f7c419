/*
 * Builds display strings and string keys for the tracking view. The ToString overloads turn dates
 * and statuses into text, using localized resources from SettingsManager with the enum name as
 * fallback. The other extensions compose keys from a recipient address, a Resource or a
 * TimelineInfo, with a prefix (l_, b_, i_ or p_) and a suffix naming the part. The withValue,
 * status and date variants append the current value after a colon, so the full string changes
 * whenever that value changes.
 */
using ClientTypes;
using System;

namespace ControlsLibrary.ControlBoxes
{
    internal static class TrackingExtensions
    {
        internal static string ToString(DateTime dateTime)
        {
            // HH gives a 24-hour clock while tt still appends the AM/PM designator; month names
            // and designators follow the current culture.
            return dateTime.ToString("yyyy MMM dd HH:mmtt");
        }

        internal static string ToString(ResourceStatusEnum status)
        {
            string resKey = null;
            // Only Sent, Delivered and Seen have resource keys; other statuses, and a null lookup
            // result, fall back to the enum name.
            switch (status)
            {
                case ResourceStatusEnum.Sent:
                    resKey = "DvryStatus_Sent";
                    break;
                case ResourceStatusEnum.Delivered:
                    resKey = "DvryStatus_Delivered";
                    break;
                case ResourceStatusEnum.Seen:
                    resKey = "DvryStatus_Seen";
                    break;
                default:
                    return status.ToString();
            }
            return SettingsManager.GetResourceString(resKey) ?? status.ToString();
        }

        internal static string ToString(ResourceTypeEnum type, DeliveryStatusEnum status)
        {
            string resKey = null;
            switch (status)
            {
                case DeliveryStatusEnum.Sent:
                    resKey = type == ResourceTypeEnum.Email ? "DvryStatus_EmailSent" : "DvryStatus_AttachSent";
                    break;
                case DeliveryStatusEnum.RequestDenied:
                    resKey = type == ResourceTypeEnum.Email ? "DvryStatus_EmailDenied" : "DvryStatus_AttachDenied";
                    break;
                case DeliveryStatusEnum.Downloading:
                    resKey = type == ResourceTypeEnum.Email ? "DvryStatus_EmailDownloading" : "DvryStatus_AttachDownloading";
                    break;
                case DeliveryStatusEnum.Downloaded:
                    resKey = type == ResourceTypeEnum.Email ? "DvryStatus_EmailDownloaded" : "DvryStatus_AttachDownloaded";
                    break;
                case DeliveryStatusEnum.Read:
                    resKey = type == ResourceTypeEnum.Email ? "DvryStatus_EmailSeen" : "DvryStatus_AttachSeen";
                    break;
                case DeliveryStatusEnum.Screenshot:
                    resKey = type == ResourceTypeEnum.Email ? "DvryStatus_EmailScreenshot" : "DvryStatus_AttachScreenshot";
                    break;
                case DeliveryStatusEnum.ScreenshotPrevented:
                    resKey = type == ResourceTypeEnum.Email ? "DvryStatus_EmailScreenshotPrevented" : "DvryStatus_AttachScreenshotPrevented";
                    break;
                default:
                    return status.ToString();
            }
            // If the lookup returns null the enum names are joined, e.g. Email and Sent give
            // "EmailSent".
            return SettingsManager.GetResourceString(resKey) ?? type.ToString() + status.ToString();
        }

        /// <summary>
        /// Returns an empty string for a missing resource, an Email resource or one with no Name,
        /// so keys for the message itself reduce to the address-only form; an attachment at Index 2
        /// adds "|2_" followed by its Name.
        /// </summary>
        private static string GetKey(Resource? res)
        {
            if (res == null || res.Value.Type == ResourceTypeEnum.Email || res.Value.Name == null) return "";
            return $"|{res.Value.Index}_{res.Value.Name}";
        }

        internal static string GetTitleLabel(this string address)
        {
            return $"l_{address}_Title";
        }

        internal static string GetSubtitleLabel(this string address)
        {
            return $"l_{address}_Subtitle";
        }

        internal static string GetTimelineLabel(this string address)
        {
            return $"l_{address}_Timeline";
        }

        internal static string GetLoadMoreBtn(this string address)
        {
            return $"b_{address}_LoadMore";
        }

        /// <summary>
        /// Empty when Account is null or Date is unset, which puts all such entries on the same i_
        /// keys; otherwise joins Index, Account and Date, with Date in the current culture's
        /// default format.
        /// </summary>
        private static string GetKey(this TimelineInfo info)
        {
            if (info.Account == null || info.Date == DateTime.MinValue) return "";
            return $"{info.Index}_{info.Account}_{info.Date}";
        }

        internal static string GetStatusKey(this TimelineInfo info)
        {
            return $"i_{info.GetKey()}|Stat";
        }
        internal static string GetStatusValue(this TimelineInfo info)
        {
            return $"{info.GetStatusKey()}:{info.Status}";
        }
        internal static string GetDateValue(this TimelineInfo info)
        {
            return $"i_{info.GetKey()}|Dte:{info.Date}";
        }

        internal static string GetNameLabel(this TimelineInfo info)
        {
            // Account is written before the key as well as inside it, so a keyed entry carries the
            // account twice.
            return $"i_{info.Account}{info.GetKey()}_Nam";
        }

        internal static string GetLocationLabel(this TimelineInfo info)
        {
            return $"i_{info.Account}{info.GetKey()}_Loc";
        }

        internal static string GetDeviceLabel(this TimelineInfo info)
        {
            return $"i_{info.Account}{info.GetKey()}_Dev";
        }

        /// <summary>
        /// The device appears only as the number returned by CalculateCRC, next to the app type's
        /// description.
        /// </summary>
        internal static string GetDeviceText(this TimelineInfo info)
        {
            var ctc = info.Device.CalculateCRC();
            return $"{info.AppType.GetDescription()}, Device #{ctc}";
        }

        internal static string GetNameLabel(this string address, Resource res)
        {
            return $"l_{address}{GetKey(res)}_Name";
        }

        internal static string GetStatusLabel(this string address, Resource res)
        {
            return $"l_{address}{GetKey(res)}|Status";
        }
        private static string GetStatusLabel(this string address, Resource res, ResourceStatusEnum status)
        {
            return $"{GetStatusLabel(address, res)}:{status}";
        }
        /// <summary>
        /// The address-only date label has no resource part, while the Resource overload below
        /// inserts GetKey(res).
        /// </summary>
        internal static string GetDateLabel(this string address)
        {
            return $"l_{address}|Date";
        }

        internal static string GetDateLabel(this string address, Resource res)
        {
            return $"l_{address}{GetKey(res)}|Date";
        }

        private static string GetDateLabel(this string address, DateTime date)
        {
            return $"{GetDateLabel(address)}:{date}";
        }
        private static string GetDateLabel(this string address, Resource res, DateTime date)
        {
            return $"{GetDateLabel(address, res)}:{date}";
        }

        /// <summary>
        /// The p_ status keys mirror the l_ status labels; the ResourceStatusEnum overloads append
        /// a colon and the status name, e.g. "p_{address}|Status:Seen".
        /// </summary>
        internal static string GetStatusKey(this string address)
        {
            return $"p_{address}|Status";
        }
        internal static string GetStatusKey(this string address, Resource res)
        {
            return $"p_{address}{GetKey(res)}|Status";
        }
        internal static string GetStatusKey(this string address, ResourceStatusEnum status)
        {
            return $"{GetStatusKey(address)}:{status}";
        }
        internal static string GetStatusKey(this string address, Resource res, ResourceStatusEnum status)
        {
            return $"{GetStatusKey(address, res)}:{status}";
        }

        internal static string GetExpandKey(this ReceiverBox box, bool withValue = false)
        {
            // With withValue the suffix becomes "ed:" plus IsExpanded, giving "|Expanded:True"
            // instead of "|Expand".
            return $"p_{box.Address}|Expand{(withValue ? $"ed:{box.IsExpanded}" : "")}";
        }

        internal static string GetTimelineKey(this ReceiverBox box, bool withValue = false)
        {
            // The value form uses On or Off rather than the bool's own text.
            return $"p_{box.Address}|Timeline{(withValue ? $":{(box.IsTimelineExpanded ? "On" : "Off")}" : "")}";
        }

        internal static string GetSeenByPCKey(this ReceiverBox box, bool withValue = false)
        {
            return $"p_{box.Address}|SeenByPC{(withValue ? $":{box.SeenByPC}" : "")}";
        }

        internal static string GetSeenByPhoneKey(this ReceiverBox box, bool withValue = false)
        {
            return $"p_{box.Address}|SeenByPhone{(withValue ? $":{box.SeenByPhone}" : "")}";
        }

        internal static string GetScreenshotKey(this ReceiverBox box, bool withValue = false)
        {
            // Screenshot is a nullable bool, so an unknown state produces a key ending in a bare
            // colon.
            return $"p_{box.Address}|Screenshot{(withValue ? $":{box.Screenshot}" : "")}";
        }

    }
}
