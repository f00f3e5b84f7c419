/*
 * Checks the text chosen for each resource type and delivery status by a non-public static
 * ToString in TrackingExtensions, reached by reflection. A stub resource manager answers each key
 * with the key itself, so the expected strings are the keys the helper asks for. Screenshot keys
 * answer null to force the fallback path. The stub is installed before the checks and removed in
 * finally.
 */
using System;
using System.Globalization;
using System.Resources;
using ClientTypes;
using ControlsLibrary;
using Xunit;

namespace Tests.ControlsLibrary
{
	public class TrackingTests
	{
		/// <summary>
		/// Answers every key but the screenshot ones with the key itself.
		/// </summary>
		private class KeyResources : ResourceManager
		{
			/// <summary>
			/// Returning null makes any key containing "Screenshot" look missing from the
			/// resources.
			/// </summary>
			public override string GetString(string name, CultureInfo culture) => name.Contains("Screenshot") ? null : name;
		}

		private static string StatusText(ResourceTypeEnum type, DeliveryStatusEnum status)
		{
			// GetType returns null if the full type name changes, and the next line would then
			// throw NullReferenceException.
			var extensions = typeof(SettingsManager).Assembly.GetType("ControlsLibrary.ControlBoxes.TrackingExtensions");
			// Static | NonPublic reaches a non-public static method, and the parameter-type array
			// picks this overload among the ToString methods.
			var toString = extensions.GetMethod("ToString", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null,
				new[] { typeof(ResourceTypeEnum), typeof(DeliveryStatusEnum) }, null);
			return (string)toString.Invoke(null, new object[] { type, status });
		}

		[Fact]
		public void EachDeliveryStatusHasItsText()
		{
			SettingsManager.InitSettings(null, new KeyResources(), CultureInfo.InvariantCulture);
			try
			{
				// None yields the plain enum name, not a resource key.
				Assert.Equal("None", StatusText(ResourceTypeEnum.Email, DeliveryStatusEnum.None));
				Assert.Equal("DvryStatus_EmailSent", StatusText(ResourceTypeEnum.Email, DeliveryStatusEnum.Sent));
				Assert.Equal("DvryStatus_AttachDenied", StatusText(ResourceTypeEnum.Attachment, DeliveryStatusEnum.RequestDenied));
				Assert.Equal("DvryStatus_EmailDownloading", StatusText(ResourceTypeEnum.Email, DeliveryStatusEnum.Downloading));
				Assert.Equal("DvryStatus_AttachDownloaded", StatusText(ResourceTypeEnum.Attachment, DeliveryStatusEnum.Downloaded));
				Assert.Equal("DvryStatus_EmailSeen", StatusText(ResourceTypeEnum.Email, DeliveryStatusEnum.Read));
				// A text missing from the resources falls back to the type and status names.
				Assert.Equal("EmailScreenshot", StatusText(ResourceTypeEnum.Email, DeliveryStatusEnum.Screenshot));
				Assert.Equal("AttachmentScreenshotPrevented", StatusText(ResourceTypeEnum.Attachment, DeliveryStatusEnum.ScreenshotPrevented));
			}
			finally
			{
				// Resetting with nulls keeps the stub from leaking into later tests.
				SettingsManager.InitSettings(null, null, null);
			}
		}
	}
}
