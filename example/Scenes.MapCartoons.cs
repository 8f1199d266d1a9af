/*
 * Builds the cartoon panel under the map root and keeps it hidden. The panel holds a hint, a
 * PageScroll with one dot per chapter, a CartoonPart that is given a page prefab and the scroll,
 * and a three-slide carousel. An EnableStateSensor calls the part's Reload whenever the panel is
 * activated. CartoonPage builds that prefab: five tiles with name labels, lock text, two hidden
 * tickets and a download button, all linked into a Cartoons component.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// "GameMap/CartoonPanel" (hidden; its button's `call` is SetActive True): CartoonPart over a PageScroll with one
	/// "Navigation" dot per chapter, reloaded on enable; the page prefab holds Cartoons, five CartoonControl tiles, the
	/// lock, the two tickets and the download button. A CartoonCarousel of three slides beside it.
	/// </summary>
	private static void BuildMapCartoons(GameObject root)
	{
		var panel = Obj("CartoonPanel", root);
		Obj("Hint", panel, 0, 3).AddComponent<TextMesh>().text = "Мультики";
		var scroll = Obj("Scroll", panel).AddComponent<PageScroll>();
		scroll.Pages = new List<PageScroll.Page>();
		scroll.MaxSpeed = 3;
		var dots = Obj("Navigation", scroll.gameObject, 0, -2.2f);
		// Every chapter gets a dot, cartoons-only ones included. The dots sit 0.3 apart and each
		// "On" renderer starts disabled.
		for (var i = 0; i < ChapterManager.Chapters.Count; i++)
		{
			Obj("On", Obj("Dot" + i, dots, i * 0.3f, 0)).AddComponent<MeshRenderer>().enabled = false;
		}

		var part = panel.AddComponent<CartoonPart>();
		// The page prefab is fully built and made a prefab before the part receives it.
		Program.Set(part, "_pagePrefab", CartoonPage());
		Program.Set(part, "_scroll", scroll);
		Program.Set(part, "_pageNumber", Add<TextMesh>("PageNumber", panel, 0, 2.5f));
		Program.Set(panel.AddComponent<EnableStateSensor>(), "_onEnable", Ev(part.Reload));

		Slides(panel, -3);
		// The panel starts inactive, so Reload first runs when it is activated.
		panel.SetActive(false);
	}

	private static GameObject CartoonPage()
	{
		var page = Obj("Page");
		page.tag = "Page";
		page.AddComponent<BoxCollider>().size = new Vector3(7, 5, 1);
		var cartoons = page.AddComponent<Cartoons>();
		var material = new Material(Shader.Find("Unlit/Texture")) { name = "Tile", mainTexture = new Texture2D(8, 8) };
		var controls = new List<CartoonControl>();
		for (var i = 0; i < 5; i++)
		{
			// Tiles sit at x -2.6, -1.3, 0, 1.3 and 2.6, and all of them share one material.
			var tile = Obj("Tile" + (i + 1), page, -2.6f + i * 1.3f, 0.5f);
			tile.AddComponent<MeshRenderer>().sharedMaterial = material;
			var control = tile.AddComponent<CartoonControl>();
			Program.Set(control, "_text", Add<TextMesh>("Name", tile, 0, -0.7f));
			Add<TextMesh>("Number", tile, 0, 0.7f);
			controls.Add(control);
		}
		Program.Set(cartoons, "_controls", controls);
		Program.Set(cartoons, "_locker", Add<TextMesh>("Lock", page, 0, -1).gameObject);
		// The lock's text is set through a lookup of its child by name.
		page.transform.Find("Lock").GetComponent<TextMesh>().text = "Locked";
		foreach (var ticket in new[] { "_chapterTicket", "_videoTicket" })
		{
			// Dropping the leading underscore names the object after its field: "_chapterTicket"
			// becomes "chapterTicket".
			var go = Obj(ticket.Substring(1), page, 2, -1.5f);
			Add<TextMesh>("Price", go).text = "Buy";
			Program.Set(cartoons, ticket, go);
			go.SetActive(false);
		}
		var button = Add<TextMesh>("Download", page, 0, -1.5f);
		button.text = "Download";
		Program.Set(cartoons, "_button", button.gameObject);
		// The page becomes a prefab only after all its children and references are in place.
		Host.MakePrefab(page);
		return page;
	}
}
