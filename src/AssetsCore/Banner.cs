namespace AssetsCore
{
	/// <summary>
	/// A marketplace banner: its title, image (a URL, relative to the marketplace data) and link.
	/// </summary>
	public class Banner
	{
		public string Id;
		public string Title;
		public string Image;
		public string Link;
	}
}
