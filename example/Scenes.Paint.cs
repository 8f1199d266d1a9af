/*
 * Builds the paint mini-game's object tree and hands each part to the PaintGame component.
 * MakePaintGame creates the camera, the tappable picture with its Best overlay, the colour
 * buttons, the preview, the complete button, the zoom scrollbar and a background collider. It
 * wires the UI events to PaintGame's methods, then assigns PaintGame's private fields by name
 * through Program.Set before returning the root.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The picture (PaintGame on PaintGame/Picture, 5.12 units square at the root: a texture pixel is 0.08 units), its own
	/// camera, the palette (Colors/&lt;colour&gt;, tapped on its Tip), the preview, the zoom scrollbar (wired to Zoom) and the
	/// complete button (wired to Complete).
	/// </summary>
	private static GameObject MakePaintGame()
	{
		var root = Obj("PaintGame");
		var camera = Add<Camera>("Camera", root);
		camera.transform.localPosition = new Vector3(0, 0, -10);
		camera.orthographicSize = 3.84f;

		var picture = Obj("Picture", root);
		picture.AddComponent<MeshRenderer>();
		picture.AddComponent<BoxCollider>().size = new Vector3(5.12f, 5.12f, 0.1f);
		var best = Obj("Best", picture);
		best.AddComponent<MeshRenderer>();
		best.AddComponent<BoxCollider>().size = new Vector3(5.12f, 5.12f, 0.1f);
		var game = picture.AddComponent<PaintGame>();

		var colors = Obj("Colors", root, 4, 0);
		// ColorButton is a non-public nested type, so both the entries and the List<ColorButton>
		// that holds them are created and filled through reflection.
		var type = typeof(PaintGame).GetNestedType("ColorButton", System.Reflection.BindingFlags.NonPublic);
		var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type));
		var palette = new[] { ("Red", Color.red), ("Green", Color.green), ("Blue", Color.blue), ("Yellow", new Color(1, 0.92f, 0.016f)) };
		foreach (var (name, color) in palette)
		{
			// Each button sits one unit below the one before it: list.Count runs 0 to 3 here,
			// which gives y = 1.5, 0.5, -0.5 and -1.5 under Colors.
			var button = Obj(name, colors, 0, 1.5f - list.Count);
			button.AddComponent<Animator>();
			Obj("Tip", button);
			var entry = Activator.CreateInstance(type);
			type.GetField("Button").SetValue(entry, button);
			type.GetField("Color").SetValue(entry, color);
			list.Add(entry);
		}

		var preview = Obj("Preview", root);
		var template = Add<Image>("Template", preview);
		template.gameObject.AddComponent<Animator>();
		preview.SetActive(false);
		var templateButton = Add<Image>("PreviewButton", root, -4, 3);
		templateButton.gameObject.AddComponent<Button>().onClick.AddListener(game.Preview);

		var complete = Obj("Complete", root, 4, -3);
		complete.AddComponent<Image>();
		complete.AddComponent<Animator>();
		complete.AddComponent<Button>().onClick.AddListener(game.Complete);

		var scrollbar = Add<Scrollbar>("Zoom", root, -4, 0);
		scrollbar.onValueChanged.AddListener(v => game.Zoom = v);

		var zoomHelp = Obj("ZoomHelp", root);
		zoomHelp.SetActive(false);
		var screen = Add<BoxCollider>("Screen", root);
		// The collider spans 10.24 by 7.68 units, which is twice the 3.84 orthographic size in
		// height, and its centre sits at z = 1, farther from the camera (at z = -10) than the
		// picture's colliders.
		screen.size = new Vector3(10.24f, 7.68f, 0.1f);
		screen.center = new Vector3(0, 0, 1);

		// The field names are plain strings, so each one must match a private field of PaintGame
		// exactly.
		Program.Set(game, "_camera", camera);
		Program.Set(game, "_template", template);
		Program.Set(game, "_templateButton", templateButton);
		Program.Set(game, "_preloader", Obj("Preloader", root));
		Program.Set(game, "_colorButton", list);
		// Child 0 is the Red button, because the palette loop creates it first.
		Program.Set(game, "_defaultPencil", colors.transform.GetChild(0).gameObject);
		Program.Set(game, "_zoomHelp", zoomHelp);
		Program.Set(game, "_screen", screen);
		Program.Set(game, "_completeButton", complete);
		Program.Set(game, "_scrollbar", scrollbar);
		Program.Set(game, "_completeGreen", Sprite.Create(new Texture2D(2, 2) { name = "Green" }, new Rect(0, 0, 2, 2), Vector2.zero));
		Program.Set(game, "_completeGray", Sprite.Create(new Texture2D(3, 3) { name = "Gray" }, new Rect(0, 0, 3, 3), Vector2.zero));
		return root;
	}
}
