/*
 * Plays flappy, memory and paint to their wins in scenes built by hand. World writes chapter c1's
 * model and files, adds the managers and a main camera, and returns a GameManager. Each test then
 * attaches the components and private fields a scene would hold and opens or starts the game.
 * Input comes from Tap, EasyTouch.HostTap and host frames, and results are read from
 * AchievementManager.IsComplete and from component state, some of it private and reached by
 * reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Flappy, memory (pairs and logic) and paint played to their wins, wired as the example's scenes hold them.
/// </summary>
public class FlappyMemoryPaintTests
{
	static GameObject Child(string name, GameObject parent, float y = 0)
	{
		// localPosition is set after parenting, so y is relative to the parent.
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = new Vector3(0, y, 0);
		return go;
	}

	static T Add<T>(string name, GameObject parent, float y = 0) where T : Component => Child(name, parent, y).AddComponent<T>();

	/// <summary>A 32-bit BMP, rows from the bottom (the texture loader decodes it as it does a PNG): lines black, the rest white.</summary>
	static byte[] Bmp(int w, int h, Func<int, int, bool> line)
	{
		var o = new BinaryWriter(new MemoryStream());
		// BMP header: "BM", file size 54 + 4·w·h, reserved 0, pixel offset 54, info header size
		// 40, width, height, then planes 1 and 32 bits per pixel packed into one int. Positive
		// height means rows run bottom-up, so i / w is y from the bottom.
		o.Write((short)0x4D42); o.Write(54 + w * h * 4); o.Write(0); o.Write(54); o.Write(40); o.Write(w); o.Write(h); o.Write(0x200001);
		// Compression, image size, resolution and palette counts are all zero.
		o.Write(new byte[24]);
		for (var i = 0; i < w * h; i++)
			o.Write(line(i % w, i / w) ? 0xFF000000 : uint.MaxValue);
		// Each pixel is written as a little-endian uint in BGRA order: 0xFF000000 is opaque black,
		// uint.MaxValue opaque white.
		return ((MemoryStream)o.BaseStream).ToArray();
	}

	/// <summary>Managers, a camera, and chapter c1 holding the games and files; its GameManager.</summary>
	static GameManager World(string games, params (string, byte[])[] files)
	{
		Support.NewWorld();
		ChapterManager.Chapters.Clear();
		// Both managers are added at once. CleanData then clears any progress left by other tests.
		new GameObject("Managers", typeof(ChapterManager), typeof(AchievementManager));
		AchievementManager.CleanData();
		// The tag makes this the camera that Camera.main returns, which the paint test reads.
		var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
		camera.transform.position = new Vector3(0, 0, -10);
		var path = ChapterManager.DownloadPath + "/c1/";
		Directory.CreateDirectory(path);
		foreach (var (file, data) in files)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path + file));
			File.WriteAllBytes(path + file, data);
		}
		// Without "achievements", the model holds games only.
		File.WriteAllText(path + "Model.json", "{\"id\":\"c1\",\"games\":[" + games + "]}");
		ChapterManager.Chapters.Add(new Chapter { id = "c1", map = "m1", path = path });
		return new GameObject("GameManager").AddComponent<GameManager>();
	}

	[Theory]
	[InlineData(2)]
	[InlineData(0)]
	public void FlappyScoresPickupsMetOnTheWayUpAndWinsAtTheTargetUnlessItIsZero(int target)
	{
		// A target of 0 is the case where reaching the target does not win.
		World("{\"id\":\"flappy\",\"type\":\"flappy\",\"reward\":\"star1\",\"scoretowin\":" + target + "}");
		((List<AchievementManager.AchievementType>)typeof(AchievementManager).GetProperty("Types", BindingFlags.NonPublic | BindingFlags.Static)
			.GetValue(null)).Add(new AchievementManager.AchievementType { Id = "star1", Texture = new Texture2D(16, 16) });
		var game = new GameObject("FlappyGame").AddComponent<FlappyGame>();
		var man = new GameObject("Trainman", typeof(Rigidbody), typeof(BoxCollider), typeof(tk2dSpriteAnimator));
		// The trainman starts at y -3 without gravity, so taps alone move it.
		man.transform.position = new Vector3(0, -3, 0);
		man.GetComponent<Rigidbody>().useGravity = false;
		var arcady = game.Arcady = man.AddComponent<TrainmanController>();
		arcady.Scene = Add<Animator>("Scene", game.gameObject);
		arcady.Game = game;
		var pickups = new List<GameObject>();
		for (var i = 0; i < 3; i++)
		{
			// The pickups sit at y -1.8, -1.0 and -0.2 on layer 29 in the trainman's path upward.
			pickups.Add(Child("Pickup" + i, game.gameObject, -1.8f + 0.8f * i));
			pickups[i].layer = 29;
			pickups[i].AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 1);
		}
		game.Bar = Add<FlappyProgressBarController>("Bar", game.gameObject);
		game.Numbers = new GameObject("Numbers", typeof(TextMesh), typeof(Animator)).AddComponent<EventCaller>();
		game.Mixer = new AudioMixer();
		new GameObject("Starter").AddComponent<FlappyGameTest>();
		// Setup is finished only once the game has its sprite; the test waits at most 10.
		Assert.True(Support.RunUntil(() => game.sprite != null, 10));

		// 150 tapped frames are enough to reach all three pickups unless the game stops earlier.
		for (var i = 0; i < 150; i++)
		{
			arcady.Tap();
			Host.Frame();
		}
		// With target 2, the second pickup wins: the counter shows 2, the mixer switches to
		// NOTFLAPTIME and the third pickup stays active. With 0, all three are collected and no
		// win follows.
		Assert.Equal(target > 0, AchievementManager.IsComplete("flappy"));
		Assert.Equal(target > 0 ? "2" : "", game.Numbers.GetComponent<TextMesh>().text);
		Assert.Equal(target > 0 ? "NOTFLAPTIME" : "FLAPTIME", game.Mixer.HostCurrent.name);
		Assert.Equal(new[] { false, false, target > 0 }, pickups.ConvertAll(it => it.activeSelf));
	}

	[Fact]
	public void FlappyCarObstacleBurstsTheDebrisThatIsAssigned()
	{
		Support.NewWorld();
		var man = new GameObject("Trainman", typeof(Rigidbody), typeof(BoxCollider));
		man.GetComponent<Rigidbody>().useGravity = false;
		var arcady = man.AddComponent<TrainmanController>();
		arcady.Car = Add<ParticleSystem>("Car", man);
		arcady.Bolts = Add<ParticleSystem>("Bolts", man);
		// A collider on layer 31 placed at the origin overlaps the trainman at once.
		new GameObject("Car", typeof(BoxCollider)).layer = 31;
		Host.Frame();
		// One frame of contact sets both assigned systems to emit at 20.
		Assert.Equal((20f, 20f), (arcady.Car.emissionRate, arcady.Bolts.emissionRate));
	}

	[Theory]
	[InlineData("memory", 2)]
	[InlineData("logic", 4)]
	public void MemoryPairsCardsByTypeClosesWrongPairsAndCompletesWhenAllFlewToTheFinalSpot(string type, int count)
	{
		var range = Enumerable.Range(0, count);
		// Texture i is (2+i)x(2+i), so a card face's width minus 2 gives its texture index. memory
		// uses 2 textures and logic 4 on a 2x2 board.
		var manager = World("{\"id\":\"m1\",\"type\":\"" + type + "\",\"textures\":[" + string.Join(",", range.Select(i => "\"" + i + ".png\"")) + "]}",
			range.Select(i => (type + "/" + i + ".png", Bmp(2 + i, 2 + i, (x, y) => false))).ToArray());
		var prefab = new GameObject("MemoryGame");
		var cell = new GameObject("Cell", typeof(BoxCollider), typeof(Animator), typeof(MeshRenderer), typeof(MemoryCell));
		Host.MakePrefab(cell);
		var back = new Texture2D(1, 1);
		Support.Set(prefab.AddComponent<MemoryGame>(), "_width", 2, "_height", 2, "_cellPrefab", cell,
			"_cellBackground", back, "_final", Child("Final", prefab, 3).transform);
		Support.Open(manager, "m1", type, prefab);
		Host.Run(1);

		var game = Object.FindObjectOfType<MemoryGame>();
		var ids = (List<int>)Support.Get(game, "_cells");
		var cells = (List<GameObject>)Support.Get(game, "_cellObjects");
		// The face's width minus 2 gives the texture index, e.g. a 4x4 face is texture 2.
		Func<int, int> face = i => ((Texture2D)Support.Get(cells[i].GetComponent<MemoryCell>(), "_face")).width - 2;
		Func<int, Texture> shown = i => cells[i].GetComponent<Renderer>().sharedMaterial.mainTexture;
		Action<int, int> play = (a, b) =>
		{
			EasyTouch.HostTap(cells[a]);
			Host.Run(0.5f);
			EasyTouch.HostTap(cells[b]);
			Host.Run(1);
		};
		// other is the first cell with a different id, so the first play is a wrong pair.
		var other = ids.FindIndex(it => it != ids[0]);
		for (var i = 1; i < 4; i++)
			if (ids[i] == ids[0])
				Assert.Equal(type == "logic" ? face(0) ^ 1 : face(0), face(i));
		play(0, other);
		Assert.Same(back, shown(0));
		// Both cards of the wrong pair are turned back to the shared back texture.
		Assert.Same(back, shown(other));

		foreach (var id in new HashSet<int>(ids))
			play(ids.IndexOf(id), ids.LastIndexOf(id));
		Host.Run(2);
		Assert.True(AchievementManager.IsComplete("m1"));
		// Every cell has ended up at Final's height of 3.
		Assert.All(cells, it => Assert.Equal(3f, it.transform.position.y, 2));
	}

	[Fact]
	public void PaintFillsRegionsButNotLinesOrTinyHolesTurnsCompleteOnUnderTenPercentAndCompletesWhenAllAreFilled()
	{
		// 40x40: border, a split at x = 20, the right half split at y = 30, a 3x3 hole ringed at 5..9 (dropped).
		Func<int, int, bool> line = (x, y) => x % 39 == 0 || y % 39 == 0 || x == 20 || (x > 20 && y == 30)
			|| Math.Max(Math.Abs(x - 7), Math.Abs(y - 7)) == 2;
		// The preview file must be present too, so it is written as a copy of the picture.
		var manager = World("{\"id\":\"paint1\",\"type\":\"paint\",\"texture\":\"1.png\"}",
			("paint/1.png", Bmp(40, 40, line)), ("paint/1.png.preview", Bmp(40, 40, line)));
		var root = new GameObject("PaintGame");
		var picture = Child("Picture", root);
		picture.AddComponent<MeshRenderer>();
		picture.AddComponent<BoxCollider>().size = new Vector3(4, 4, 0.1f);
		Add<BoxCollider>("Best", picture);
		var paint = picture.AddComponent<PaintGame>();
		// ColorButton is a private nested type, so the pencil list is built by reflection as a
		// List of it.
		var type = typeof(PaintGame).GetNestedType("ColorButton", BindingFlags.NonPublic);
		var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
		foreach (var (name, color) in new[] { ("Red", Color.red), ("Green", Color.green) })
		{
			var pencil = Add<Animator>(name, root).gameObject;
			Child("Tip", pencil);
			var entry = Activator.CreateInstance(type);
			type.GetField("Button").SetValue(entry, pencil);
			type.GetField("Color").SetValue(entry, color);
			list.Add(entry);
		}
		var template = Add<Image>("Template", Child("Preview", root));
		template.gameObject.AddComponent<Animator>();
		var complete = Add<Button>("Complete", root).gameObject;
		complete.AddComponent<Image>();
		complete.AddComponent<Animator>();
		// The private fields are set as the scene holds them, with Red as the default pencil.
		Support.Set(paint, "_camera", Camera.main, "_template", template, "_templateButton", Add<Image>("PreviewButton", root),
			"_preloader", Child("Preloader", root), "_colorButton", list, "_defaultPencil", root.transform.Find("Red").gameObject,
			"_completeButton", complete, "_scrollbar", Add<Scrollbar>("Zoom", root));
		Support.Open(manager, "paint1", "paint", root);
		// The three regions are the left half and the right half below and above y = 30; the small
		// hole does not count.
		Assert.True(Support.RunUntil(() => Host.Log.Contains("Paint regions: 3"), 10));

		var game = Object.FindObjectOfType<PaintGame>();
		var canvas = (Texture2D)game.GetComponent<Renderer>().sharedMaterial.mainTexture;
		Action<int, int> tap = (x, y) =>
		{
			// The collider is 4 units across for 40 pixels, so pixel (x, y) maps to its centre at
			// -2 + (x + 0.5)·0.1, e.g. x = 20 maps to 0.05.
			EasyTouch.HostTap(game.gameObject, new Vector3(-2 + (x + 0.5f) * 0.1f, -2 + (y + 0.5f) * 0.1f, 0));
			Host.Run(0.1f);
		};
		var button = game.transform.parent.Find("Complete").GetComponent<Button>();
		// Tapping the tip selects green instead of the default red.
		EasyTouch.HostTap(game.transform.parent.Find("Green/Tip").gameObject);
		// (20, 10) is on the split line, (7, 7) inside the dropped hole, (10, 20) in the left half
		// and (30, 10) in the lower right region.
		tap(20, 10);
		tap(7, 7);
		tap(10, 20);
		tap(30, 10);
		Assert.Equal(new Color32(0, 0, 0, 253), (Color32)canvas.GetPixel(20, 10));
		// The dropped hole stays fully transparent.
		Assert.Equal(0, ((Color32)canvas.GetPixel(7, 7)).a);
		Assert.Equal(Color.green, canvas.GetPixel(10, 20));
		// Only the upper right region, 18x8 = 144 of the picture's 1600 pixels (9%), is left, and
		// that is enough to unlock the button.
		Assert.True(button.interactable);
		Assert.False(AchievementManager.IsComplete("paint1"));

		// Filling the last region completes the game.
		tap(30, 35);
		Assert.True(AchievementManager.IsComplete("paint1"));
	}
}
