using Xunit;

public class SmokeTests
{
	[Fact]
	public void BuildConfigLoads()
	{
		Support.NewWorld();
		var config = BuildConfigLoader.LoadConfiguration();
		Assert.False(config.FreePurchases);
		Assert.NotNull(config.GetPurchase("All"));
	}
}
