using AssetsCore;
using UnityEngine;

/// <summary>
/// The market scene: the big-banner carousel at the top and the app banners by category below it,
/// both filled from the marketplace server.
/// </summary>
public static partial class Scenes
{
	private static void BuildMarket()
	{
		var camera = Camera.main;
		camera.gameObject.AddComponent<tk2dCamera>();

		var carousel = Add<Carousel>("Carousel", null, 0, 2.3f);
		carousel.gameObject.AddComponent<BoxCollider>();
		var big = MarketBanner("BigBanner", 4, 2, 0.2f);
		big.tag = "Carousel";
		Program.Set(carousel, "_camera", camera);
		Program.Set(carousel, "_movedObjPrefab", big);
		Program.Set(carousel, "_autoSlide", true);
		Program.Set(carousel, "_autoSlideSpeed", 3f);
		Program.Set(carousel, "_bannerOffset", 0.05f);

		var header = Obj("Category");
		header.AddComponent<MeshFilter>().mesh = Quad(10, 0.4f);
		header.AddComponent<MeshRenderer>();
		Add<MeshRenderer>("Title", header).gameObject.AddComponent<TextMesh>().characterSize = 0.2f;
		Host.MakePrefab(header);

		var categories = Add<MarketCategories>("Categories", null, -5.12f, 0.9f);
		var scroll = Add<tk2dUIScrollableArea>("Scroll");
		Program.Set(categories, "_categoryPrefab", header);
		Program.Set(categories, "_bannerPrefab", MarketBanner("AppBanner", 1.5f, 1.5f, 0.1f));
		Program.Set(categories, "_scrollArea", scroll);
	}

	/// <summary>A banner prefab: a w x h quad with a matching collider, a BannerControl and a title below.</summary>
	private static GameObject MarketBanner(string name, float w, float h, float characterSize)
	{
		var go = Obj(name);
		go.AddComponent<MeshFilter>().mesh = Quad(w, h);
		go.AddComponent<MeshRenderer>();
		go.AddComponent<BoxCollider>().size = new Vector3(w, h, 1);
		go.AddComponent<BannerControl>();
		Add<MeshRenderer>("Title", go, 0, -h / 2 - 0.2f).gameObject.AddComponent<TextMesh>().characterSize = characterSize;
		Host.MakePrefab(go);
		return go;
	}

	private static Mesh Quad(float w, float h)
	{
		return new Mesh
		{
			vertices = new[] { new Vector3(-w / 2, -h / 2), new Vector3(w / 2, -h / 2), new Vector3(-w / 2, h / 2), new Vector3(w / 2, h / 2) },
			triangles = new[] { 0, 2, 1, 2, 3, 1 },
		};
	}
}
