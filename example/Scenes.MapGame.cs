using System;
using System.Collections.Generic;
using System.IO;
using ICode;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The map's game part: GameManager with the final screen, GameFactory with a prefab per game type, a map per chapter
/// that has one (named by Chapter.map, scrolled on its own: its stages on a road, walked by its marker), the season
/// buttons that load a chapter's map, a Helper and the state machine holding "WinTheMiniGame".
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The game types of the chapters' models, each with the maker of its prefab object (the game component and its inner
	/// parts), from the mini-game parts' builders.
	/// </summary>
	private static readonly Dictionary<string, Func<GameObject>> GamePrefabs = new Dictionary<string, Func<GameObject>>
	{
		{ "puzzle", MakePuzzleGame },
		{ "rpuzzle", MakePuzzleRotatorGame },
		{ "vpuzzle", MakeVPuzzleGame },
		{ "flappy", MakeFlappyGame },
		{ "memory", MakeMemoryGame },
		{ "logic", MakeMemoryGame },
		{ "paint", MakePaintGame }
	};

	/// <summary>
	/// "GameMap": the map opened after the update screen, with the memory button (ClearData.FreeMemory deletes the
	/// downloaded chapters' media).
	/// </summary>
	private static void BuildGameMap()
	{
		MainCamera();
		var root = Obj("GameMap");
		BuildMapGame(root);
		BuildMapCartoons(root);
		BuildMapRewards(root);
		BuildMapPurchases(root);
		BuildMapQuest(root);
		BuildMapNavigation(root);
		Obj("ClearData", root).AddComponent<ClearData>();
	}

	private static void BuildMapGame(GameObject root)
	{
		var manager = Add<GameManager>("Manager", root);
		Program.Set(manager, "_finalScreen", BuildFinalScreen(root, manager.Back));

		var games = new List<GameFactory.Game>();
		foreach (var it in GamePrefabs)
		{
			var prefab = it.Value();
			Host.MakePrefab(prefab);
			games.Add(new GameFactory.Game { Type = it.Key, Prefab = prefab });
		}
		Program.Set(Add<GameFactory>("Factory", root), "_games", games);

		var map = Obj("Map", root);
		map.AddComponent<ThisWayGame>().RoadMaterial = new Material(Shader.Find("Particles/Additive")) { name = "Road" };
		var seasons = Obj("Seasons", root, -4, 3);
		var maps = new List<GameObject>();
		foreach (var chapter in ChapterManager.Chapters)
		{
			if (chapter.isCartoonsOnly) continue;
			var chosen = chapter;
			Press(Obj(chapter.id, seasons, 1.5f * seasons.transform.childCount), () => manager.Load(chosen));
			var file = Path.Combine(chapter.path, "Model.json");
			if (!File.Exists(file)) continue;
			maps.Add(BuildChapterMap(map, chapter.map, JsonMapper.ToObject(File.ReadAllText(file))["games"]));
		}
		Program.Set(manager, "_maps", maps);

		var fsm = Add<ICodeBehaviour>("Fsm", root);
		fsm.stateMachine.Variables.Add(new FsmBool { Name = "WinTheMiniGame" });
		var helper = Add<Helper>("Helper", root, 4, 3);
		helper.Name = "map_help";
		helper.arcady = helper.gameObject.AddComponent<Animator>();
	}

	/// <summary>
	/// A chapter's map, named by its Chapter.map: the marker's Trainman with a stage per game, and the road through them.
	/// </summary>
	private static GameObject BuildChapterMap(GameObject parent, string name, JsonData games)
	{
		var map = Obj(name, parent);
		map.AddComponent<MapScroller>();
		var trainman = Obj("Trainman", map);
		var startpoint = trainman.AddComponent<TrainmanStartpoint>();
		var stages = Obj("Stages", trainman);
		var marker = Obj("Marker", trainman, -4, 1);
		Add<TextMesh>("Label", marker).text = "Trainman";
		stages.AddComponent<MapWaypointsController>()._unit = marker;
		Program.Set(startpoint, "_wayPointObject", stages);
		var points = new List<Transform>();
		foreach (JsonData game in games)
		{
			points.Add(BuildStage(stages, (string) game["id"], -4 + 1.5f * points.Count).transform);
		}
		Program.Set(Obj("Road", map).AddComponent<ThisWayPath>(), "Points", points);
		return map;
	}

	/// <summary>
	/// A point on the road: Star (the reward's picture), Basic (not yet won), Inner (won), and a button opening it.
	/// </summary>
	private static StageController BuildStage(GameObject stages, string id, float x)
	{
		var stage = Add<StageController>(id, stages, x, -1);
		stage.Id = id;
		stage.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "SeasonClickMePoint" };
		Obj("Star", stage.gameObject, 0, 0.5f);
		Add<tk2dSprite>("Basic", stage.gameObject);
		Obj("Inner", stage.gameObject).SetActive(false);
		Press(stage.gameObject, stage.Activate);
		return stage;
	}

	/// <summary>
	/// Hidden until a game is won: the reward picture (a blank one when there is no reward) and the button closing the game.
	/// </summary>
	private static GameObject BuildFinalScreen(GameObject root, UnityAction close)
	{
		var screen = Obj("FinalScreen", root);
		var image = Add<Image>("Reward", screen, 0, 0.5f);
		image.sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
		Program.Set(screen.AddComponent<FinalScreen>(), "_reward", image);
		Press(Obj("Close", screen, 0, -2), close);
		screen.SetActive(false);
		return screen;
	}
}
