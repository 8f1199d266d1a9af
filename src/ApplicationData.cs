/// <summary>
/// One app of the parents' data: its icon (base64 of a dimensioned PNG) and a link per store.
/// </summary>
public class ApplicationData
{
	public string image = string.Empty;
	public string appStore = string.Empty;
	public string playMarket = string.Empty;
	public string amazon = string.Empty;
	public string samsung = string.Empty;
	public string windowsphone = string.Empty;
	public string windows8 = string.Empty;
}
