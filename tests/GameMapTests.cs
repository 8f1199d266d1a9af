/*
 * Drives the game map end to end in the fake Unity host. Each test resets the world and managers
 * with NewManagers, writes chapter folders and models to disk with Chapter, then builds the
 * GameMap scene with Map and taps, reloads or inspects it. It checks stage states, rewards,
 * purchases and where the marker stands. ChapterManager.Chapters and the achievement data are
 * static and shared between tests, which is why NewManagers clears them before anything else runs.
 * The last test skips the map and builds only a road line.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using ICode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game map (GameManager, stages, factory, final screen, marker) built as the example's GameMap holds it.
/// </summary>
public class GameMapTests
{
	/// <summary>
	/// The game the factory creates for type "test"; its load coroutine ends at once, so a test can
	/// find the live game right after a tap.
	/// </summary>
	class TestGame : AbstractGame
	{
		protected override IEnumerator DoLoad()
		{
			yield break;
		}
	}

	/// <summary>
	/// Resets the world, empties the static chapter list and puts both managers on one object, then
	/// clears achievement data so no earlier test's progress leaks in.
	/// </summary>
	static AchievementManager NewManagers()
	{
		Support.NewWorld();
		ChapterManager.Chapters.Clear();
		var go = new GameObject("Managers");
		// Kept across Application.LoadLevel, so the managers survive when the restart test reloads
		// GameMap.
		Object.DontDestroyOnLoad(go);
		go.AddComponent<ChapterManager>();
		var achievements = go.AddComponent<AchievementManager>();
		AchievementManager.CleanData();
		return achievements;
	}

	/// <summary>
	/// Writes a chapter folder with an empty achievements folder and a Model.json, then registers
	/// the chapter. The games and achievements fragments are pasted verbatim into JSON arrays, so
	/// they must be comma-separated objects or empty. For example, id "c0" with games "" writes
	/// {"id":"c0","games":[],"achievements":[]}. Returns the folder so tests can add reward files.
	/// </summary>
	static string Chapter(string id, string map, string sku, string games, string achievements = "")
	{
		var path = ChapterManager.DownloadPath + "/" + id;
		Directory.CreateDirectory(path + "/achievements");
		File.WriteAllText(path + "/Model.json", "{\"id\":\"" + id + "\",\"games\":[" + games + "],\"achievements\":[" + achievements + "]}");
		ChapterManager.Chapters.Add(new Chapter { id = id, map = map, path = path, googleSKU = sku });
		return path;
	}

	/// <summary>
	/// Gives the object an AssetsCore.Button whose private _pressed event runs the action, so
	/// EasyTouch.HostTap on it calls that action.
	/// </summary>
	static void Press(GameObject go, UnityAction action)
	{
		var pressed = new UnityEvent();
		pressed.AddListener(action);
		Support.Set(go.AddComponent<AssetsCore.Button>(), "_pressed", pressed);
	}

	static GameObject Obj(string name, GameObject parent = null)
	{
		var go = new GameObject(name);
		go.transform.parent = parent ? parent.transform : null;
		return go;
	}

	/// <summary>The map scene: manager, factory ("test" games), final screen, a stage per id on the road, marker, scroller.</summary>
	static void Map(params string[] ids)
	{
		// The builder runs on every load of GameMap, so a reload rebuilds the whole scene while
		// the managers from NewManagers persist.
		Host.RegisterScene("GameMap", () =>
		{
			var screen = Obj("FinalScreen");
			var image = Obj("Reward", screen).AddComponent<Image>();
			image.sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
			Support.Set(screen.AddComponent<FinalScreen>(), "_reward", image);
			var manager = Obj("Manager").AddComponent<GameManager>();
			Support.Set(manager, "_finalScreen", screen);
			Press(Obj("Close", screen), manager.Back);
			// Starts hidden; GameObject.Find only sees active objects, so the first test can only
			// find it after the win shows it.
			screen.SetActive(false);

			var prefab = Obj("TestGame");
			prefab.AddComponent<TestGame>();
			Host.MakePrefab(prefab);
			Support.Set(Obj("Factory").AddComponent<GameFactory>(), "_games",
				new System.Collections.Generic.List<GameFactory.Game> { new GameFactory.Game { Type = "test", Prefab = prefab } });

			var map = Obj("Map");
			map.AddComponent<MapScroller>();
			var trainman = Obj("Trainman", map);
			var stages = Obj("Stages", trainman);
			var marker = Obj("Marker", trainman);
			// Local x -4 is away from every stage, which start at x 2, so finding the marker at a
			// stage's position proves it moved.
			marker.transform.localPosition = new Vector3(-4, 1, 0);
			stages.AddComponent<MapWaypointsController>()._unit = marker;
			Support.Set(trainman.AddComponent<TrainmanStartpoint>(), "_wayPointObject", stages);
			// Stage i sits at local (2 + 2i, -1): ids "g1" and "g2" land at x 2 and 4. Each stage
			// has Star, Basic and an initially inactive Inner child, which tests read as its shown
			// state.
			for (var i = 0; i < ids.Length; i++)
			{
				var stage = Obj(ids[i], stages).AddComponent<StageController>();
				stage.Id = ids[i];
				stage.transform.localPosition = new Vector3(2 + 2 * i, -1, 0);
				stage.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "SeasonClickMePoint" };
				Obj("Star", stage.gameObject);
				Obj("Basic", stage.gameObject);
				Obj("Inner", stage.gameObject).SetActive(false);
				// A tap calls Activate; in these tests that opens the stage's game or, for a
				// locked chapter, the buy window.
				Press(stage.gameObject, stage.Activate);
			}
			Obj("Fsm").AddComponent<ICodeBehaviour>().stateMachine.Variables.Add(new FsmBool { Name = "WinTheMiniGame" });
		});
		// Two frames let the new scene's components start up before tests query it.
		Application.LoadLevel("GameMap");
		Host.Frame();
		Host.Frame();
	}

	/// <summary>
	/// Transform.Find also returns inactive children, so tests can check Inner and Basic while they
	/// are hidden.
	/// </summary>
	static GameObject Child(string stage, string child)
	{
		return GameObject.Find("Map").transform.Find("Trainman/Stages/" + stage + "/" + child).gameObject;
	}

	[Fact]
	public void OpenedGameWonCompletesItsStageShowsTheRewardAndTheMarkerWalksThere()
	{
		var achievements = NewManagers();
		var path = Chapter("c1", "m1", null, "{\"id\":\"g1\",\"type\":\"test\",\"reward\":\"r1\"}", "{\"id\":\"r1\",\"type\":\"reward\",\"action\":\"g1\"}");
		File.WriteAllBytes(path + "/achievements/r1.png", Support.Png);
		File.WriteAllBytes(path + "/achievements/r1.mp3", new byte[64]);
		// DoLoad is private, so reflection starts it as a coroutine for chapter c1; RunUntil then
		// waits until reward r1 is registered, because the map and the reward checks need it.
		achievements.StartCoroutine((IEnumerator) typeof(AchievementManager).GetMethod("DoLoad", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(achievements, new object[] { ChapterManager.Chapters[0] }));
		Assert.True(Support.RunUntil(() => AchievementManager.FindTypeById("r1") != null));
		Map("g1");
		var stage = GameObject.Find("g1");

		EasyTouch.HostTap(stage);
		var game = Object.FindObjectOfType<TestGame>();
		Assert.NotNull(game);
		Assert.Equal("g1", PlayerPrefs.GetString("LastStage"));
		// Winning completes both the stage and r1, whose action names g1, and shows r1's texture
		// and sound on the final screen.
		game.Complete();

		var reward = AchievementManager.FindTypeById("r1");
		Assert.True(GameManager.IsComplete(stage.GetComponent<StageController>()) && reward.Data.complete);
		var screen = GameObject.Find("FinalScreen");
		Assert.Same(reward.Texture, screen.GetComponentInChildren<Image>().sprite.texture);
		Assert.True(screen.GetComponent<AudioSource>().isPlaying);
		Assert.False(Child("g1", "Basic").activeSelf);

		EasyTouch.HostTap(GameObject.Find("Close"));
		// Two seconds give the game time to close and the marker time to walk to g1.
		Host.Run(2);
		Assert.Null(Object.FindObjectOfType<TestGame>());
		Assert.Equal(stage.transform.position, GameObject.Find("Marker").transform.position);
		Assert.True(Child("g1", "Inner").activeSelf);
		// g1 has local x 2, so a world x of 0 shows the map was scrolled to bring it there.
		Assert.Equal(0, stage.transform.position.x, 2);
	}

	[Fact]
	public void LoadFindsTheChapterByIdAndMakesGamePathsFromItsTypeFolder()
	{
		NewManagers();
		// Chapter c0 is registered first, so loading must pick c1 by its id rather than take the
		// first entry.
		Chapter("c0", null, null, "");
		var path = Chapter("c1", "m1", null, "{\"id\":\"p\",\"type\":\"puzzle\",\"texture\":\"1.png\"}," +
			"{\"id\":\"m\",\"type\":\"memory\",\"textures\":[\"1/1.png\",\"1/2.png\"]},{\"id\":\"k\",\"type\":\"cartoon\",\"color\":\"FF8000\"}");
		Map("p", "k", "x");

		var root = "file://" + path + "/puzzle/";
		Assert.True(GameManager.IsLoad);
		Assert.Equal(root, (string) GameManager.Find("p")["root"]);
		Assert.Equal(root + "1.png", (string) GameManager.Find("p")["texture"]);
		Assert.Equal("file://" + path + "/memory/1/2.png", (string) GameManager.Find("m")["textures"][1]);
		Assert.Equal(GameEntityControl.EntityType.Cartoon, GameObject.Find("k").GetComponent<StageController>().Type);
		// Hex FF8000 gives 255, 128, 0, with alpha filled in as 255.
		Assert.Equal(new Color32(255, 128, 0, 255), (Color32) GameObject.Find("k").GetComponent<ColorControll>().PointsColor);
		// Stage x has no game in the model but still shows its Basic child.
		Assert.True(Child("x", "Basic").activeSelf);

		// An unknown chapter only logs "no model for chapter nope"; the games loaded from c1 stay
		// findable.
		Object.FindObjectOfType<GameManager>().Load(new Chapter { id = "nope" });
		Assert.Contains(Host.Log, l => l.Contains("no model for chapter nope"));
		Assert.NotNull(GameManager.Find("p"));
	}

	[Fact]
	public void UnboughtChapterIsLockedAndATapOpensTheBuyWindowUntilTheStoreReportsThePurchase()
	{
		NewManagers();
		Chapter("c2", "m2", "sku.c2", "{\"id\":\"g2\",\"type\":\"test\"}");
		Map("g2");
		var window = Obj("Window");
		window.SetActive(false);
		var buy = Obj("Buy");
		buy.AddComponent<MegaWindow>().Actor = window;
		Support.Set(buy.AddComponent<PurchaseControl>(), "_buy", buy.AddComponent<Text>());
		var stage = GameObject.Find("g2");

		// A chapter with a SKU that was not bought shows neither Basic nor Inner.
		Assert.False(Child("g2", "Basic").activeSelf || Child("g2", "Inner").activeSelf);
		EasyTouch.HostTap(stage);
		Assert.Null(Object.FindObjectOfType<TestGame>());
		Assert.True(window.activeSelf);
		Assert.Contains(Host.Log, l => l.Contains("Unlock Screen Open {chapter=c2}"));

		// sku.c2 is added to the build config's purchases and an IAP agent is created before the
		// store reports it; reloading c2 then shows the stage unlocked.
		BuildConfigLoader.LoadConfiguration().Purchases.Add(new BuildConfigCollection.PurchaseInfo("sku.c2")
			{ Type = BuildConfigCollection.PurchaseType.InApp, Sku = "sku.c2", Dynamic = true });
		Obj("Agent").AddComponent<SmartIAPEventAgent>();
		Support.StoreReports("sku.c2");
		Object.FindObjectOfType<GameManager>().Load(new Chapter { id = "c2" });
		Assert.True(Child("g2", "Basic").activeSelf);
		EasyTouch.HostTap(stage);
		Assert.NotNull(Object.FindObjectOfType<TestGame>());
	}

	[Fact]
	public void FirstLookAfterARestartWaitsForTheAchievementsAndShowsOnlyTheLoadedChaptersMap()
	{
		var achievements = NewManagers();
		var path = Chapter("c1", "Map", null, "{\"id\":\"g1\",\"type\":\"test\",\"reward\":\"r1\"},{\"id\":\"g2\",\"type\":\"test\"}",
			"{\"id\":\"r1\",\"type\":\"reward\",\"action\":\"g1\"}");
		Chapter("c2", "m2", null, "");
		File.WriteAllBytes(path + "/achievements/r1.png", Support.Png);
		// Saved data marks r1 and g1 complete before the private Load reads it, standing for
		// progress kept across a restart.
		File.WriteAllText(AchievementManager.Dir + "data", "{\"score\":{\"g1\":1},\"complete\":[\"r1\",\"g1\"]}");
		typeof(AchievementManager).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(achievements, null);
		Map("g1", "g2");
		Assert.True(Support.RunUntil(() => GameManager.IsLoad));

		// A completed reward's texture is put on the stage's Star through a tk2dSpriteFromTexture.
		Assert.NotNull(Child("g1", "Star").GetComponent<tk2dSpriteFromTexture>());
		Assert.True(Child("g1", "Inner").activeSelf && !Child("g1", "Basic").activeSelf);
		Assert.True(Child("g2", "Basic").activeSelf);
		var map = GameObject.Find("Map");
		var other = Obj("m2");
		var manager = Object.FindObjectOfType<GameManager>();
		// With two maps registered, loading a chapter shows the object whose name matches the
		// chapter's map ("m2" for c2, "Map" for c1) and hides the other.
		Support.Set(manager, "_maps", new System.Collections.Generic.List<GameObject> { map, other });
		manager.Load(new Chapter { id = "c2" });
		Assert.True(other.activeSelf && !map.activeSelf);
		manager.Load(new Chapter { id = "c1" });
		Assert.True(map.activeSelf && !other.activeSelf);
	}

	[Fact]
	public void AfterARestartTheMarkerStandsAtTheLastPlayedStage()
	{
		NewManagers();
		Chapter("c1", "Map", null, "{\"id\":\"g1\",\"type\":\"test\"},{\"id\":\"g2\",\"type\":\"test\"}");
		Map("g1", "g2");
		EasyTouch.HostTap(GameObject.Find("g2"));
		// For chapter c1 the last tapped stage is stored under "LastStagec1".
		Assert.Equal("g2", PlayerPrefs.GetString("LastStagec1"));

		// The reload rebuilds the scene while the managers and PlayerPrefs stay, and two seconds
		// let the marker reach g2.
		Application.LoadLevel("GameMap");
		Host.Run(2);
		Assert.Equal(GameObject.Find("g2").transform.position, GameObject.Find("Marker").transform.position);
	}

	[Fact]
	public void RoadLineRunsToItsEndWithItsWidthCutsACornerTowardANearNeighbourAndKeepsOneMesh()
	{
		Support.NewWorld();
		var filter = Obj("Road").AddComponent<MeshFilter>();
		var line = filter.gameObject.AddComponent<FUCKTHELINE>();
		Transform At(float x, float y)
		{
			var point = Obj("P").transform;
			point.position = new Vector3(x, y, 0);
			return point;
		}
		line.Points = new[] { At(0, 0), At(1, 0) };
		line.Build();
		var mesh = filter.mesh;
		// Two points 1 apart give a mesh that ends at x 1 and is 0.1 tall, so the width of 0.1 is
		// kept along the whole line.
		Assert.Equal((1, 0.1), (System.Math.Round(mesh.bounds.max.x, 3), System.Math.Round(mesh.bounds.size.y, 3)));

		// The second point is only 0.5 from the first before the line turns up, so the mesh must
		// stay within x 0.6 at that corner.
		line.Points = new[] { At(0, 0), At(0.5f, 0), At(0.5f, 3) };
		line.Build();
		// Build reuses the filter's existing mesh instead of assigning a new one.
		Assert.Same(mesh, filter.mesh);
		Assert.InRange(mesh.bounds.max.x, 0.5f, 0.6f);
	}
}
