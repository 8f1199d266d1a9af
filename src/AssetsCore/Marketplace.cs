using System;
using System.Collections;
using System.Collections.Generic;
using BuildSystem;
using LitJson;
using UnityEngine;

namespace AssetsCore
{
	/// <summary>
	/// The marketplace of the studio's apps. The app's start (or else the first use) starts loading its data
	/// (categories, big banners, the rating URL) from the build config's "market.url", then every banner image.
	/// </summary>
	public static class Marketplace
	{
		/// <summary>The shape of the marketplace data.</summary>
		private class Data
		{
			public string RatingUrl;
			public List<Banner> BigBanners;
			public List<MarketCategory> Categories;
		}

		/// <summary>Runs the load; the loaded state lives as long as it does.</summary>
		private class Loader : MonoBehaviour
		{
		}

		private const float RetryDelay = 10f;

		private static Loader _loader;
		private static Data _data;
		private static bool _isLoad;
		private static readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();

		public static bool IsLoad
		{
			get { Load(); return _isLoad; }
		}

		public static List<Banner> BigBanners
		{
			get { Load(); return _isLoad ? _data.BigBanners : null; }
		}

		public static List<MarketCategory> Categories
		{
			get { Load(); return _isLoad && _data.Categories != null ? _data.Categories : new List<MarketCategory>(); }
		}

		public static string RatingUrl
		{
			get { Load(); return _isLoad ? _data.RatingUrl : null; }
		}

		/// <summary>Null when the banner's image did not load.</summary>
		public static Texture2D Texture(Banner banner)
		{
			Texture2D texture;
			return banner.Image != null && _textures.TryGetValue(banner.Image, out texture) ? texture : null;
		}

		public static string Title(Banner banner)
		{
			return banner.Title ?? string.Empty;
		}

		public static string Title(MarketCategory category)
		{
			return category.Title ?? string.Empty;
		}

		public static void Open(string link, Action callback)
		{
			Application.OpenURL(link);
			if (callback != null)
			{
				callback();
			}
		}

		/// <summary>Starts loading the data, unless it is loading or loaded; the splash calls it as the app starts.</summary>
		public static void Load()
		{
			if (_loader != null)
			{
				return;
			}

			_isLoad = false;
			_data = null;
			_textures.Clear();
			var go = new GameObject("Marketplace");
			go.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(go);
			_loader = go.AddComponent<Loader>();
			_loader.StartCoroutine(DoLoad(BuildConfigUtil.Get("market.url", string.Empty)));
		}

		private static IEnumerator DoLoad(string url)
		{
			while (_data == null)
			{
				var www = new WWW(url);
				yield return www;

				if (string.IsNullOrEmpty(www.error))
				{
					try
					{
						_data = JsonMapper.ToObject<Data>(www.text);
					}
					catch (JsonException e)
					{
						Debug.LogError("Marketplace data unreadable: " + e.Message);
					}
				}
				else
				{
					Debug.Log("Marketplace data not loaded: " + www.error);
				}

				if (_data == null)
				{
					yield return new WaitForSeconds(RetryDelay);
				}
			}

			var banners = new List<Banner>();
			if (_data.BigBanners != null)
			{
				banners.AddRange(_data.BigBanners);
			}
			if (_data.Categories != null)
			{
				foreach (var category in _data.Categories)
				{
					banners.AddRange(category.Banners);
				}
			}

			foreach (var banner in banners)
			{
				if (string.IsNullOrEmpty(banner.Image) || _textures.ContainsKey(banner.Image))
				{
					continue;
				}

				var www = new WWW(new Uri(new Uri(url), banner.Image).ToString());
				yield return www;

				if (string.IsNullOrEmpty(www.error))
				{
					_textures[banner.Image] = www.texture;
				}
				else
				{
					Debug.Log("Banner image not loaded: " + banner.Image + " " + www.error);
				}
			}

			_isLoad = true;
		}
	}
}
