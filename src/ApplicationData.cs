/// <summary>
/// One app of the parents' data: its icon (base64 of a dimensioned PNG) and a link per store.
/// </summary>
public class ApplicationData : ReviewLinks
{
	public string image = string.Empty;
}
