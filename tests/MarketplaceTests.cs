using System;
using System.IO;
using AssetsCore;
using UnityEngine;
using Xunit;

/// <summary>
/// The marketplace: its data and images from the server stand-in, the carousel of big banners and the categories.
/// </summary>
public class MarketplaceTests
{
	static string Banner(string id, string title, string image)
	{
		return "{\"Id\":\"" + id + "\",\"Title\":\"" + title + "\",\"Image\":\"" + image + "\",\"Link\":\"http://app/" + id + "\"}";
	}

	/// <summary>Serves the marketplace data and its images (b.png 4x2, i.png 2x2), in a world with a 1024x768 screen and a main camera.</summary>
	static Camera World(string json)
	{
		Support.NewWorld();
		Host.SetScreen(1024, 768);
		Support.StartServer();
		var dir = Path.Combine(Support.ServerRoot, "market");
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "market.json"), json);
		File.WriteAllBytes(Path.Combine(dir, "b.png"), Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAIAAADwyuo0AAAAEElEQVR42mM4YWQERwzIHAB+qglhJEATrwAAAABJRU5ErkJggg=="));
		File.WriteAllBytes(Path.Combine(dir, "i.png"), Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR42mMwMjoBRAwQCgAehgSxtGUBJwAAAABJRU5ErkJggg=="));
		var camera = new GameObject("Main Camera").AddComponent<Camera>();
		camera.tag = "MainCamera";
		camera.orthographicSize = 3.84f;
		camera.transform.position = new Vector3(0, 0, -10);
		return camera;
	}

	/// <summary>A w x h quad with a matching collider, a BannerControl and a title child.</summary>
	static GameObject Prefab(float w, float h, bool banner = true)
	{
		var go = new GameObject("Prefab");
		go.tag = "Carousel";
		go.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { new Vector3(-w / 2, -h / 2), new Vector3(w / 2, h / 2) } };
		go.AddComponent<MeshRenderer>();
		if (banner)
		{
			go.AddComponent<BoxCollider>().size = new Vector3(w, h, 1);
			go.AddComponent<BannerControl>();
		}
		var title = new GameObject("Title");
		title.transform.parent = go.transform;
		title.AddComponent<MeshRenderer>();
		title.AddComponent<TextMesh>().characterSize = 0.1f;
		Host.MakePrefab(go);
		return go;
	}

	static Carousel NewCarousel(Camera camera)
	{
		var go = new GameObject("Carousel");
		go.AddComponent<BoxCollider>();
		var carousel = go.AddComponent<Carousel>();
		Support.Set(carousel, "_camera", camera, "_movedObjPrefab", Prefab(4, 2), "_bannerOffset", 0.05f);
		Assert.True(Support.RunUntil(() => go.transform.childCount > 0));
		Host.Run(1);
		return carousel;
	}

	const string BigBannersStart = "{\"RatingUrl\":\"http://rate\",\"BigBanners\":[";

	[Fact]
	public void LoadsFromServerAndBuildsCarousel()
	{
		var camera = World(BigBannersStart + Banner("a", "A title far too long to fit on one banner at all, even on a big wide one", "b.png") + "," + Banner("b", "B", "b.png") + "]}");
		var strip = NewCarousel(camera).transform;
		Assert.Equal(8, strip.childCount);
		Assert.Equal(4, strip.GetChild(0).GetComponent<Renderer>().sharedMaterial.mainTexture.width);
		Assert.EndsWith("...", strip.GetChild(2).GetChild(0).GetComponent<TextMesh>().text);
		Assert.Equal("B", strip.GetChild(3).GetChild(0).GetComponent<TextMesh>().text);
		EasyTouch.HostTap(strip.GetChild(3).gameObject);
		Assert.Equal("OpenURL http://app/b", Host.Log[Host.Log.Count - 1]);

		new GameObject("ForParents").AddComponent<ForParentsController>().Like();
		Assert.Equal("OpenURL http://rate", Host.Log[Host.Log.Count - 1]);
	}

	[Fact]
	public void NoBigBannersBuildNoCarousel()
	{
		var camera = World(BigBannersStart + "]}");
		var go = new GameObject("Carousel");
		go.AddComponent<BoxCollider>();
		Support.Set(go.AddComponent<Carousel>(), "_camera", camera, "_movedObjPrefab", Prefab(4, 2));
		var run = System.Threading.Tasks.Task.Run(() =>
		{
			Support.RunUntil(() => Marketplace.IsLoad);
			Host.Run(1);
		});
		Assert.True(run.Wait(20000));
		Assert.Equal(0, go.transform.childCount);
	}

	/// <summary>8 banners 4 wide, 4.05 apart, banner 4 centred: a drag over 0.4 snaps to the neighbour on the side it came from,
	/// a shorter one back to the nearest; the banner pushed past an edge goes one slot beyond the far end.</summary>
	[Theory]
	[InlineData(-100, 5, 0, 12.15f)]
	[InlineData(100, 3, 7, -16.2f)]
	[InlineData(-30, 4, -1, 0)]
	public void CarouselSnapsAndWraps(float dx, int centred, int wrapped, float wrappedX)
	{
		var camera = World(BigBannersStart + Banner("a", "A", "b.png") + "," + Banner("b", "B", "b.png") + "]}");
		var strip = NewCarousel(camera).transform;
		var before = new float[8];
		for (int i = 0; i < 8; i++)
		{
			before[i] = strip.GetChild(i).position.x;
		}
		Assert.Equal(0, before[4], 3);

		EasyTouch.HostDrag(strip.GetChild(4).gameObject, new Vector2(dx, 0));
		Host.Run(0.7f);
		Assert.Equal(0, strip.GetChild(centred).position.x, 3);
		for (int i = 0; i < 8; i++)
		{
			var x = strip.GetChild(i).position.x;
			Assert.Equal(i == wrapped ? wrappedX : before[i] + (4 - centred) * 4.05f, x, 3);
		}
	}

	/// <summary>Only "general"/"other" categories are shown; 5.12 units of screen take 3 banners a line. Each category
	/// adds its header (0.45), 1.6 per line plus 0.1, and the title height (0.13) for each line after the first.</summary>
	[Fact]
	public void CategoriesLaidOutInLines()
	{
		const int perLine = 3;
		var general = "";
		for (int i = 0; i < 7; i++)
		{
			general += (i > 0 ? "," : "") + Banner("g" + i, "App " + i, "i.png");
		}
		var camera = World("{\"Categories\":[{\"Id\":\"general\",\"Title\":\"Ours\",\"Banners\":[" + general + "]},"
			+ "{\"Id\":\"featured\",\"Banners\":[" + Banner("f", "F", "i.png") + "]},{\"Id\":\"other\",\"Banners\":[" + Banner("o", "O", "i.png") + "]}]}");
		Host.SetScreen(512, 768);
		camera.gameObject.AddComponent<tk2dCamera>();
		var root = new GameObject("Categories");
		var categories = root.AddComponent<MarketCategories>();
		var scroll = new GameObject("Scroll").AddComponent<tk2dUIScrollableArea>();
		Support.Set(categories, "_categoryPrefab", Prefab(10, 0.4f, false), "_bannerPrefab", Prefab(1.5f, 1.5f), "_scrollArea", scroll);
		Assert.True(Support.RunUntil(() => root.transform.childCount > 0));

		Assert.Equal(10, root.transform.childCount);
		Assert.Null(root.transform.Find("Banner_featured_f"));
		Assert.Equal(5.81f + 1.95f, scroll.ContentLength, 3);
		Transform first = root.transform.Find("Banner_general_g0"), last = root.transform.Find("Banner_general_g" + (perLine - 1));
		Transform next = root.transform.Find("Banner_general_g" + perLine), other = root.transform.Find("Banner_other_o");
		Assert.True(first.position.y + 0.75f < root.transform.GetChild(0).position.y - 0.2f);
		Assert.Equal(first.position.y, last.position.y, 3);
		Assert.Equal(first.position.x, next.position.x, 3);
		Assert.True(next.position.y < first.position.y - 1.5f);
		Assert.True(other.position.y < root.transform.Find("Banner_general_g6").position.y - 1.5f);
	}
}
