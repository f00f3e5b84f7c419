using System;

namespace ClientTypes
{
	/// <summary>
	/// A result is an error when it has an error code; Arguments then hold the values for its
	/// message.
	/// </summary>
	internal class Result : IResult
	{
		private static readonly object[] noArguments = new object[0];

		internal Result(string errorCode, object[] arguments)
		{
			ErrorCode = errorCode;
			Arguments = arguments ?? noArguments;
		}

		public string ErrorCode { get; }
		public object[] Arguments { get; }

		public override string ToString()
		{
			return string.IsNullOrEmpty(ErrorCode) ? "Success" : $"{ErrorCode}({string.Join(", ", Arguments)})";
		}
	}

	internal class Result<T> : Result, IResult<T>
	{
		internal Result(T value, string errorCode, object[] arguments) : base(errorCode, arguments)
		{
			Value = value;
		}

		public T Value { get; }

		public override string ToString()
		{
			return string.IsNullOrEmpty(ErrorCode) ? $"{Value}" : base.ToString();
		}
	}

	internal class Result<T1, T2> : Result<T1>, IResult<T1, T2>
	{
		internal Result(T1 value, T2 secondValue) : base(value, null, null)
		{
			SecondValue = secondValue;
		}

		public T2 SecondValue { get; }

		public override string ToString()
		{
			return $"{Value}, {SecondValue}";
		}
	}

	/// <summary>
	/// An exception that is also an error result, so it can be shown like any other error.
	/// </summary>
	[Serializable]
	public class BaseClientException : Exception, IResult
	{
		public BaseClientException(string errorCode, string message, params object[] arguments) : base(message)
		{
			ErrorCode = errorCode;
			Arguments = arguments ?? new object[0];
		}

		public string ErrorCode { get; }
		public object[] Arguments { get; }
	}
}
