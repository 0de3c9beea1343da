using lemon;
using Xunit;

public class StatisticsTests
{
	[Fact]
	public void AddToAverageTakesTheNewValueIntoTheMean()
	{
		Assert.Equal(3f, StatisticsUtils.AddToAverage(2f, 2, 5f));
	}
}
