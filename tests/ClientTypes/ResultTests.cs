/*
 * Checks the result helpers: errors made from enum values, exceptions and strings; null and
 * success results reading as no error; Cast carrying an error or a value into another result type;
 * and error codes parsing back to ResultsEnum. RestrictionsTests maps each restriction flag to its
 * permission check.
 */
using System;
using ClientTypes;
using Xunit;

namespace Tests.ClientTypes
{
	public class ResultTests
	{
		[Fact]
		public void ErrorsCarryTheirCodeAndArguments()
		{
			// The error code is the enum member's name, and the arguments are kept in order.
			var error = ResultsEnum.Err_InvalidCode.CreateError(3, "x");

			Assert.True(error.IsError());
			Assert.Equal("Err_InvalidCode", error.ErrorCode);
			Assert.Equal(new object[] { 3, "x" }, error.Arguments);
			// A plain exception gives its message as the code, while one made by CreateException
			// keeps the string it was made from.
			Assert.Equal("boom", new InvalidOperationException("boom").CreateError().ErrorCode);
			Assert.Equal("CODE", "CODE".CreateException("message").CreateError().ErrorCode);
			Assert.True(ResultsEnum.Err_InvalidCode.IsEqual(error.ErrorCode));
		}

		[Fact]
		public void SuccessAndNoResultAreNoError()
		{
			Assert.False(42.CreateResult().IsError());
			// A null result counts as no error and matches no error code, so callers may test
			// results without a null check.
			Assert.False(((IResult)null).IsError());
			Assert.False(((IResult)null).IsEqualError(TypesExt.ErrCancelled));
			Assert.True(ResultsEnum.Err_Cancelled.CreateError().IsEqualError(TypesExt.ErrCancelled));
		}

		[Fact]
		public void CastKeepsTheErrorAndTheValueOfItsType()
		{
			// Casting an error keeps its code and uses the given default as Value.
			var error = TypesExt.ErrByTimeout.Cast(DateTime.MinValue);
			IResult success = ((StealthLink)"svc/1").CreateResult();

			Assert.Equal(TypesExt.ErrByTimeout.ErrorCode, error.ErrorCode);
			Assert.Equal(DateTime.MinValue, error.Value);
			Assert.Equal((StealthLink)"svc/1", success.Cast(StealthLink.Empty).Value);
			// An error typed to a reference type has a null Value.
			Assert.Null("Disposed".CreateError<IDisposable>().Value);
			Assert.Equal("x", "x".CreateResult(2).Cast<string>().Value);
		}

		[Fact]
		public void ErrorCodesParseBackToResults()
		{
			Assert.True(ResultsEnum.Err_ByBlock.ToResource().TryParseResult(out var result));
			Assert.Equal(ResultsEnum.Err_ByBlock, result);
			// FAIL_ codes and numeric text are not ResultsEnum names, so parsing them fails.
			Assert.False("FAIL_BY_SOMETHING".TryParseResult(out _));
			Assert.False("99".TryParseResult(out _));
		}
	}

	public class RestrictionsTests
	{
		[Theory]
		[InlineData(RestrictionsEnum.NoAccess, false, false, false)]
		[InlineData(RestrictionsEnum.CanCopy, true, false, false)]
		[InlineData(RestrictionsEnum.CanForward | RestrictionsEnum.CanReply, false, true, true)]
		[InlineData(RestrictionsEnum.FullAccess, true, true, true)]
		[InlineData(RestrictionsEnum.Undeined, true, true, true)]
		public void EachBitPermitsItsAction(RestrictionsEnum restrictions, bool copy, bool forward, bool reply)
		{
			Assert.Equal(copy, restrictions.CanCopy());
			Assert.Equal(forward, restrictions.CanForward());
			Assert.Equal(reply, restrictions.CanReply());
			// CanAll holds only when all three actions are allowed, and CanNothing only when none
			// is.
			Assert.Equal(copy && forward && reply, restrictions.CanAll());
			Assert.Equal(!copy && !forward && !reply, restrictions.CanNothing());
		}
	}
}
