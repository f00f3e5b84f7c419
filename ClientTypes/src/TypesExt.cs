using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ClientTypes
{
	/// <summary>
	/// Results, errors, content and the conversions the client parts share. It is generic on
	/// purpose: an error code is the text of whatever value names it (an enum member, a number,
	/// a string) or an exception's message.
	/// </summary>
	public static class TypesExt
	{
		public static readonly IResult ErrCancelled = ResultsEnum.Err_Cancelled.CreateError();
		public static readonly IResult ErrByTimeout = ResultsEnum.Err_ByTimeout.CreateError();
		public static readonly IResult ErrConnectFail = ResultsEnum.Err_ConnectFail.CreateError();
		public static readonly IResult ErrObtainedLinkInvalid = ResultsEnum.Err_ObtainedLinkInvalid.CreateError();

		private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		#region results
		public static IResult CreateError<T>(this T code, params object[] arguments)
		{
			var errorCode = code is Exception exception
				? (exception as IResult)?.ErrorCode ?? exception.Message
				: code?.ToString();
			return new Result(errorCode, arguments);
		}

		public static IResult<T> CreateError<T>(this string code, params object[] arguments)
		{
			return new Result<T>(default(T), code, arguments);
		}

		public static IResult<T> CreateResult<T>(this T value)
		{
			return new Result<T>(value, null, null);
		}

		public static IResult<T1, T2> CreateResult<T1, T2>(this T1 value, T2 secondValue)
		{
			return new Result<T1, T2>(value, secondValue);
		}

		/// <summary>
		/// The same result typed for another value: its own value when it has one of that type,
		/// else the default value; error code and arguments are kept.
		/// </summary>
		public static IResult<T> Cast<T>(this IResult result, T defaultValue)
		{
			var value = result is IResult<T> typed ? typed.Value : defaultValue;
			return new Result<T>(value, result?.ErrorCode, result?.Arguments);
		}

		public static IResult<T> Cast<T>(this IResult result)
		{
			return result.Cast(default(T));
		}

		/// <summary>
		/// No result at all is no error.
		/// </summary>
		public static bool IsError(this IResult result)
		{
			return !string.IsNullOrEmpty(result?.ErrorCode);
		}

		public static bool IsEqualError(this IResult result, IResult other)
		{
			return result.IsError() && other.IsError() && result.ErrorCode == other.ErrorCode;
		}

		public static bool IsEqual(this ResultsEnum result, string errorCode)
		{
			return result.ToResource() == errorCode;
		}

		public static string ToResource(this ResultsEnum result)
		{
			return result.ToString();
		}

		public static bool TryParseResult(this string errorCode, out ResultsEnum result)
		{
			return Enum.TryParse(errorCode, out result) && Enum.IsDefined(typeof(ResultsEnum), result);
		}

		public static BaseClientException CreateException(this string errorCode, string message, params object[] arguments)
		{
			return new BaseClientException(errorCode, message, arguments);
		}
		#endregion

		#region content
		public static ICryptocontent CreateCryptocontent(this byte[] content, RestrictionsEnum restrictions = RestrictionsEnum.Undeined)
		{
			return new Cryptocontent(content, null, restrictions);
		}

		public static ICryptocontent CreateCryptocontent(this string filePath, RestrictionsEnum restrictions = RestrictionsEnum.Undeined)
		{
			return new Cryptocontent(null, filePath, restrictions);
		}

		public static DownloadProcessing CreateProcessing(DownloadStateEnum state, float rate)
		{
			return new DownloadProcessing(state, rate);
		}

		public static UploadProcessing CreateProcessing(this StealthLink obtainedLink, UploadStateEnum state, float rate)
		{
			return new UploadProcessing(obtainedLink, state, rate);
		}

		/// <summary>
		/// Restrictions are permission bits; Undeined has every bit and so permits everything.
		/// </summary>
		public static bool CanCopy(this RestrictionsEnum restrictions) { return (restrictions & RestrictionsEnum.CanCopy) != 0; }
		public static bool CanForward(this RestrictionsEnum restrictions) { return (restrictions & RestrictionsEnum.CanForward) != 0; }
		public static bool CanReply(this RestrictionsEnum restrictions) { return (restrictions & RestrictionsEnum.CanReply) != 0; }
		public static bool CanAll(this RestrictionsEnum restrictions) { return (restrictions & RestrictionsEnum.FullAccess) == RestrictionsEnum.FullAccess; }
		public static bool CanNothing(this RestrictionsEnum restrictions) { return (restrictions & RestrictionsEnum.FullAccess) == 0; }
		#endregion

		#region states
		/// <summary>
		/// Failures are the negative values.
		/// </summary>
		public static bool IsInvalid(this UserCheckResultEnum result)
		{
			return result < UserCheckResultEnum.SuccessInternal;
		}

		/// <summary>
		/// Between a registered account's ready state and the entered session.
		/// </summary>
		public static bool IsConnectingState(this ClientStateEnum state)
		{
			return state > ClientStateEnum.Disconnected && state < ClientStateEnum.Connected;
		}
		#endregion

		/// <summary>
		/// Runs the action on the value, as in `value?.Let(v => ...)`.
		/// </summary>
		public static void Let<T>(this T value, Action<T> action)
		{
			action(value);
		}

		#region conversions
		/// <summary>
		/// Dates of the client core: milliseconds since 1970-01-01 UTC, given back in local time.
		/// </summary>
		public static DateTime AsDateTime(this ulong value)
		{
			return unixEpoch.AddMilliseconds(value).ToLocalTime();
		}

		public static DateTime ToUtcDateTime(this DateTime value)
		{
			return value.ToUniversalTime();
		}

		/// <summary>
		/// Text to its UTF-8 bytes; null stays null.
		/// </summary>
		public static byte[] DecodeBytes(this string text)
		{
			return text == null ? null : Encoding.UTF8.GetBytes(text);
		}

		/// <summary>
		/// UTF-8 bytes to text; null stays null.
		/// </summary>
		public static string EncodeString(this byte[] bytes)
		{
			return bytes == null ? null : Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// Escapes the characters HTML gives a meaning, so plain text can stand in a page.
		/// </summary>
		public static string AddEscapeChars(this string text)
		{
			return WebUtility.HtmlEncode(text);
		}
		#endregion

		#region xml
		public static string XmlSerialize<T>(this T value, ILogger logger = null)
		{
			try
			{
				using (var writer = new StringWriter())
				{
					new XmlSerializer(typeof(T)).Serialize(writer, value);
					return writer.ToString();
				}
			}
			catch (InvalidOperationException ex)
			{
				logger?.Error(ex, $"XmlSerialize<{typeof(T).Name}>");
				return null;
			}
		}

		/// <summary>
		/// Default of T for empty or unreadable text; the failure is logged.
		/// </summary>
		public static T XmlDeserialize<T>(this string xml, ILogger logger = null)
		{
			if (string.IsNullOrEmpty(xml))
			{
				return default(T);
			}
			try
			{
				using (var reader = new StringReader(xml))
				{
					return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
				}
			}
			catch (InvalidOperationException ex)
			{
				logger?.Error(ex, $"XmlDeserialize<{typeof(T).Name}>");
				return default(T);
			}
		}

		/// <summary>
		/// Reads a list written by XmlSerialize, first renaming the elements of older layouts:
		/// names maps an old element name to the current one.
		/// </summary>
		public static List<T> XmlDeserializeAsList<T>(this string xml, IDictionary<string, string> names, ILogger logger = null)
		{
			if (string.IsNullOrEmpty(xml))
			{
				return null;
			}
			try
			{
				var document = XDocument.Parse(xml);
				foreach (var element in document.Descendants().ToList())
				{
					if (names != null && names.TryGetValue(element.Name.LocalName, out var name) && name != element.Name.LocalName)
					{
						element.Name = element.Name.Namespace + name;
					}
				}
				return document.ToString().XmlDeserialize<List<T>>(logger);
			}
			catch (XmlException ex)
			{
				logger?.Error(ex, $"XmlDeserializeAsList<{typeof(T).Name}>");
				return null;
			}
		}
		#endregion
	}
}
