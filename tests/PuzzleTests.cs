/*
 * Plays three tile games to their win on chapter c1, each built by World from a fresh world, the
 * chapter and achievement managers, an orthographic camera, registered particle prefabs and a
 * Model.json that holds a single game. The rotating-tile puzzle is played by taps and checked
 * through Quarters. The rotator's sliding strips are aligned by Align from their texture offsets,
 * and the vertical strips are moved between slots by Drag and located with Slot. Each test checks
 * that the Win listener or the achievement fires only at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The puzzle (rotating tiles), the puzzle rotator (sliding strips) and the vertical strip puzzle, each played
/// to its win on a chapter of its own, as the example's scenes and the map's factory hold them.
/// </summary>
public class PuzzleTests
{
	/// <summary>
	/// Base64 PNG textures, one per game, written as 1.png under the game type's folder.
	/// </summary>
	const string Png32x16 = "iVBORw0KGgoAAAANSUhEUgAAACAAAAAQCAIAAAD4YuoOAAAAHUlEQVR42mM4YWNDU8QwasGoBaMWjFowasFQsAAAj8uAH1lEQkQAAAAASUVORK5CYII=";
	const string Png48x32 = "iVBORw0KGgoAAAANSUhEUgAAADAAAAAgCAIAAADbtmxLAAAAMElEQVR42u3OQQkAAAgEsAt2/TGWLcTHYAGWaV+JkJCQkJCQkJCQkJCQkJCQkNClBVYRgGpy0/A7AAAAAElFTkSuQmCC";
	const string Png32x32 = "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAIAAAD8GO2jAAAAKUlEQVR42u3NsQkAAAgDsB7W//Esr3AQAtmTaU9FIBAIBAKBQCAQfAkWAwwATPGfc7wAAAAASUVORK5CYII=";

	/// <summary>Managers, a camera of 100 pixels a unit, the placeholder prefabs, and chapter c1 holding the one game.</summary>
	static GameManager World(string type, string id, string png, string more = "")
	{
		Support.NewWorld();
		Host.SetScreen(1024, 768);
		ChapterManager.Chapters.Clear();
		var managers = new GameObject("Managers");
		managers.AddComponent<ChapterManager>();
		managers.AddComponent<AchievementManager>();
		AchievementManager.CleanData();
		var camera = new GameObject("Main Camera").AddComponent<Camera>();
		camera.transform.position = new Vector3(0, 0, -10);
		camera.gameObject.tag = "MainCamera";
		camera.orthographic = true;
		// A 768-pixel screen with half-height 3.84 gives 768 / 2 / 100 = 3.84, so one world unit
		// is 100 pixels; the drag distances below rely on this.
		camera.orthographicSize = 3.84f;
		// Each name is registered both as a prefab and as a loadable resource with a
		// ParticleSystem.
		foreach (var name in new[] { "StarDust", "QuadShadowOuter", "NotQuadShadowOuter" })
		{
			var prefab = new GameObject(name);
			prefab.AddComponent<ParticleSystem>();
			Host.MakePrefab(prefab);
			Host.RegisterResource(name, prefab);
		}
		var path = ChapterManager.DownloadPath + "/c1";
		Directory.CreateDirectory(path + "/" + type);
		File.WriteAllBytes(path + "/" + type + "/1.png", Convert.FromBase64String(png));
		// more is spliced into the game's JSON object, so it must begin with a comma, as in
		// ",\"size\":2".
		File.WriteAllText(path + "/Model.json", "{\"id\":\"c1\",\"games\":[{\"id\":\"" + id + "\",\"type\":\"" + type + "\",\"texture\":\"1.png\"" + more + "}]}");
		// Chapters was cleared above, so c1 is the only chapter.
		ChapterManager.Chapters.Add(new Chapter { id = "c1", map = "m1", path = path });
		return new GameObject("GameManager").AddComponent<GameManager>();
	}

	static Material Mat()
	{
		return new Material(Shader.Find("Unlit/Transparent"));
	}

	static int Quarters(GameObject quad)
	{
		// The z angle in quarter turns modulo 4: 270° gives 3, and 360° rounds to 4, which wraps
		// to 0.
		return Mathf.RoundToInt(quad.transform.eulerAngles.z / 90) % 4;
	}

	[Fact]
	public void PuzzleTurnsATileAQuarterPerTapLeavesTheStartTileAndWinsOnce()
	{
		World("puzzle", "puzzle1", Png32x16, ",\"size\":2");
		var game = new GameObject("PuzzleGame").AddComponent<PuzzleGame>();
		game.mat = Mat();
		game.QuadOverlay = Mat();
		game.QuadMesh = new Mesh();
		// StartQuad (1,1) is the tile named "1_1", the only one that starts unrotated.
		game.StartQuad = new Vector2(1, 1);
		var wins = 0;
		game.Win.AddListener(() => wins++);
		new GameObject("Starter").AddComponent<PuzzleGameTest>();
		Assert.True(Support.RunUntil(() => game.Quads != null));

		Assert.Equal(new[] { 4, 2 }, new[] { game.Quads.GetLength(0), game.Quads.GetLength(1) });
		foreach (var quad in game.Quads)
		{
			Assert.Equal(quad.name != "1_1", Quarters(quad) != 0);
		}
		foreach (var quad in game.Quads)
		{
			// Each pair of HostTap calls plus a second of frames must lower the tile's quarters by
			// one, and no win may fire before the last tile is straight.
			for (var left = Quarters(quad); left > 0; left--)
			{
				Assert.Equal(0, wins);
				EasyTouch.HostTap(quad);
				EasyTouch.HostTap(quad);
				Host.Run(1);
				Assert.Equal(left - 1, Quarters(quad));
			}
		}
		Assert.Equal(1, wins);
		Assert.True(AchievementManager.IsComplete("puzzle1"));

		// Four more taps on a tile after the win leave it at zero quarters and fire no second win.
		for (var i = 0; i < 4; i++)
		{
			EasyTouch.HostTap(game.Quads[0, 0]);
			Host.Run(1);
		}
		Assert.Equal(0, Quarters(game.Quads[0, 0]));
		Assert.Equal(1, wins);
	}

	static float Offset(PuzzleGameLineController strip)
	{
		return strip.GetComponent<MeshRenderer>().material.GetTextureOffset("_MainTex").x;
	}

	/// <summary>Drags the strip until its picture offset matches the other's (drag 600 pixels: one whole offset).</summary>
	static void Align(PuzzleGameLineController strip, PuzzleGameLineController to)
	{
		// Only the fractional part of the offset difference is dragged, scaled by 600 pixels: d =
		// 0.25 drags 150 pixels, and d = 0.7 becomes -0.3, which drags -180.
		var d = Offset(strip) - Offset(to);
		EasyTouch.HostDrag(strip.gameObject, new Vector2((d - Mathf.Round(d)) * 600, 0));
		Host.Run(2);
	}

	[Fact]
	public void RotatorJoinsAlignedStripsMergesGroupsAndCompletesWhenAllShareStripZerosGroup()
	{
		World("rpuzzle", "rpuzzle1", Png48x32);
		var game = new GameObject("PuzzleRotatorGame").AddComponent<PuzzleRotatorGame>();
		game.size = 6;
		game.mat = Mat();
		game.LineOverlay = Mat();
		var wins = 0;
		game.Win.AddListener(() => wins++);
		new GameObject("Starter").AddComponent<PuzzleRotatorGameTest>();
		Assert.True(Support.RunUntil(() => game.Lines != null && game.Lines.Length == 6));
		// Runs three more seconds before any offset is read.
		Host.Run(3);

		var strips = game.Lines.Select(it => it.GetComponent<PuzzleGameLineController>()).ToArray();
		Assert.Equal(6, strips.Select(Offset).Distinct().Count());
		// An _appended of -1 marks a strip that belongs to no group.
		Assert.All(strips, it => Assert.Equal(-1, it._appended));

		Align(strips[1], strips[0]);
		var a = strips[0]._appended;
		Assert.True(a >= 0 && a == strips[1]._appended && strips[a].GroupParent);
		Align(strips[3], strips[2]);
		var b = strips[2]._appended;
		Assert.True(b >= 0 && b != a && b == strips[3]._appended && strips[b].GroupParent);
		Assert.Equal(-1, strips[4]._appended);

		// Aligning group b's parent with strip 1 merges both groups into one id, with a single
		// GroupParent, and only the parent's collider stays enabled.
		Align(strips[b], strips[1]);
		var group = strips.Take(4).ToArray();
		Assert.All(group, it => Assert.Equal(strips[0]._appended, it._appended));
		Assert.Single(group, it => it.GroupParent);
		Assert.All(group, it => Assert.Equal(it.GroupParent, it.GetComponent<BoxCollider>().enabled));
		Assert.Equal(0, wins);

		Align(strips[4], strips[3]);
		// The win fires once, when strips 4 and 5 have joined the group of strip 0.
		Align(strips[5], strips[4]);
		Assert.Equal(1, wins);
		Assert.True(AchievementManager.IsComplete("rpuzzle1"));
	}

	static int Slot(Transform strip)
	{
		// Slots are 0.25 apart locally; with the root's scale of 5 and 100 pixels a unit, that is
		// 125 pixels. For example, x = 0.75 gives slot 3.
		return Mathf.RoundToInt(strip.localPosition.x * 4);
	}

	/// <summary>Drags the strip onto a slot (125 pixels apart) and lets the tweens end.</summary>
	static void Drag(Transform strip, int slot)
	{
		EasyTouch.HostDrag(strip.gameObject, new Vector2((slot - Slot(strip)) * 125, 0));
		Host.Run(1);
	}

	[Fact]
	public void VerticalStripsSlideToShuffledSlotsLockThoseInTheirOwnAndSwapUntilAllAre()
	{
		var manager = World("vpuzzle", "vpuzzle1", Png32x32);
		var prefab = new GameObject("VPuzzleGame");
		prefab.transform.localScale = new Vector3(5, 5, 1);
		var game = prefab.AddComponent<VPuzzleGame>();
		// _linesCount and _material are private, so they are set by reflection.
		Support.Set(game, "_linesCount", 4, "_material", Mat());
		game.Overlay = Mat();
		Support.Open(manager, "vpuzzle1", "vpuzzle", prefab);
		Host.Run(1);
		var root = Object.FindObjectOfType<VPuzzleGame>().transform;
		var strips = Enumerable.Range(0, root.childCount).Select(root.GetChild).ToArray();
		Assert.Equal(4, strips.Length);
		// After the first second, every strip still stands in its own slot.
		Assert.All(strips, it => Assert.Equal(Array.IndexOf(strips, it), Slot(it)));

		Host.Run(3.5f);
		// Once the shuffle ends, the strips left in their own slot are home and have their overlay
		// hidden.
		var home = strips.Where((it, k) => Slot(it) == k).ToArray();
		Assert.NotEmpty(home);
		foreach (var strip in strips)
		{
			Assert.Equal(!home.Contains(strip), strip.Find("overlay").gameObject.activeSelf);
		}
		foreach (var strip in home)
		{
			// A home strip dragged to the next slot must stay put.
			Drag(strip, (Slot(strip) + 1) % 4);
			Assert.Equal(Array.IndexOf(strips, strip), Slot(strip));
		}
		var loose = strips.First(it => !home.Contains(it));
		var from = Slot(loose);
		// A loose strip dropped onto a home strip's slot is sent back, and the home strip does not
		// move.
		Drag(loose, Slot(home[0]));
		Assert.Equal(from, Slot(loose));
		Assert.Equal(Array.IndexOf(strips, home[0]), Slot(home[0]));
		Assert.False(AchievementManager.IsComplete("vpuzzle1"));

		// Dragging each misplaced strip to its own slot swaps strips until all are home, which
		// completes the achievement and sets every part's AtPlace.
		for (var k = 0; k < strips.Length; k++)
		{
			if (Slot(strips[k]) != k)
			{
				Drag(strips[k], k);
			}
		}
		Assert.All(strips, it => Assert.Equal(Array.IndexOf(strips, it), Slot(it)));
		Assert.True(AchievementManager.IsComplete("vpuzzle1"));
		Assert.All(strips, it => Assert.True(it.Find("overlay").GetComponent<vpuzzlepart>().AtPlace));
	}
}
