using System.Collections.Generic;

/// <summary>
/// The parents' data from the server: the studio's other apps and the store review links.
/// </summary>
public class ForParentsData
{
	public List<ApplicationData> apps = new List<ApplicationData>();
	public ReviewLinks reviewLinks = new ReviewLinks();
}
