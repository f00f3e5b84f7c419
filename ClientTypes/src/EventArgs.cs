using System;

namespace ClientTypes
{
	public class EventArgs<T> : EventArgs
	{
		public EventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}

	/// <summary>
	/// A two-value form that is also the one-value form of its first value.
	/// </summary>
	public class EventArgs<T1, T2> : EventArgs<T1>
	{
		public EventArgs(T1 firstValue, T2 secondValue) : base(firstValue)
		{
			SecondValue = secondValue;
		}

		public T1 FirstValue { get { return Value; } }
		public T2 SecondValue { get; }
	}

	/// <summary>
	/// Arguments that carry an answer back to the one who raised the event.
	/// </summary>
	public class RequestEventArgs<T> : EventArgs
	{
		public RequestEventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; set; }
	}

	public static class EventArgsExt
	{
		public static EventArgs<T> Create<T>(this T value)
		{
			return new EventArgs<T>(value);
		}

		public static EventArgs<T1, T2> Create<T1, T2>(T1 firstValue, T2 secondValue)
		{
			return new EventArgs<T1, T2>(firstValue, secondValue);
		}
	}
}
