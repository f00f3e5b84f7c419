using Xunit;
namespace Tests.ClientTypes
{
	public class SmokeTests
	{
		[Fact]
		public void Runs() { Assert.True(true); }
	}
}
