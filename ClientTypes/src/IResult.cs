/*
 * Defines results as an error code with arguments, optionally carrying one or two typed values.
 */
namespace ClientTypes
{
	public interface IResult
	{
		string ErrorCode { get; }
		object[] Arguments { get; }
	}

	public interface IResultEventArgs<R>
	{
		R Result { get; set; }
	}

	public interface IResult<T> : IResult
	{
		T Value { get; }
	}

	public interface IResult<T1, T2> : IResult<T1>, IResult
	{
		T2 SecondValue { get; }
	}
}
