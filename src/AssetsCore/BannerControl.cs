using UnityEngine;

namespace AssetsCore
{
	/// <summary>
	/// A banner object: a tap on it opens the banner's link.
	/// </summary>
	public class BannerControl : MonoBehaviour
	{
		private Banner _banner;

		public void Set(Banner banner)
		{
			_banner = banner;
		}

		private void OnEnable()
		{
			EasyTouch.On_SimpleTap += OnTap;
		}

		private void OnDisable()
		{
			EasyTouch.On_SimpleTap -= OnTap;
		}

		private void OnTap(Gesture gesture)
		{
			if (gesture.pickObject == gameObject && _banner != null && !string.IsNullOrEmpty(_banner.Link))
			{
				Marketplace.Open(_banner.Link, null);
			}
		}
	}
}
