using System.Collections.Generic;

namespace AssetsCore
{
	/// <summary>
	/// A titled group of marketplace banners.
	/// </summary>
	public class MarketCategory
	{
		public string Id;
		public string Title;
		public List<Banner> Banners = new List<Banner>();
	}
}
