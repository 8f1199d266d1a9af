/// <summary>
/// The app's review page per store, from the parents' data.
/// </summary>
public class ReviewLinks
{
	public string appStore = string.Empty;
	public string playMarket = string.Empty;
	public string amazon = string.Empty;
	public string samsung = string.Empty;
	public string windowsphone = string.Empty;
	public string windows8 = string.Empty;
}
