using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssetsCore;
using ICode;
using LitJson;
using UnityEngine;

/// <summary>
/// Runs the map of one chapter: gives each map point its model from the chapter's Model.json, opens games and
/// cartoons, records wins and closes games.
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Shown after a game is won; its button calls Back.
	/// </summary>
	[SerializeField]
	private GameObject _finalScreen;

	/// <summary>
	/// One map per chapter that has one, each named by its Chapter.map: Load shows the loaded chapter's and hides the rest.
	/// </summary>
	[SerializeField]
	private List<GameObject> _maps = new List<GameObject>();

	internal string _chapterId = string.Empty;
	private Chapter _chapter;
	private bool _loaded;
	private GameObject _gameObject;
	private AbstractGame _game;
	private GameEntityControl _entity;
	private bool _firstWin;
	private static JsonData _games;

	public static bool IsLoad { get; private set; }

	public static AchievementManager.AchievementType CurrentReward { get; private set; }

	private void Awake()
	{
		IsLoad = false;
		_games = null;
		CurrentReward = null;
	}

	/// <summary>
	/// Unless something loaded a chapter before, the first chapter that has a map is loaded once AchievementManager
	/// holds all the chapter's achievements (the stars' reward pictures, the saved wins).
	/// </summary>
	private IEnumerator Start()
	{
		var chapter = ChapterManager.Chapters.Find(it => !it.isCartoonsOnly);
		if (chapter == null) yield break;
		var file = chapter.path == null ? null : Path.Combine(chapter.path, "Model.json");
		var model = file != null && File.Exists(file) ? JsonMapper.ToObject(File.ReadAllText(file)) : new JsonData();
		var count = model.ContainsKey("achievements") ? model["achievements"].Count : 0;
		while (count > 0 && AchievementManager.Achievements.Count(it => it.chapterId == chapter.id) < count)
		{
			yield return null;
		}
		if (!_loaded)
		{
			Load(chapter);
		}
	}

	/// <summary>
	/// The chapter is looked up by id, so a Chapter holding only an id will do. Every game gets "root" (its type's
	/// folder in the chapter as a URL) and its "texture"/"textures" entries are made relative to it.
	/// </summary>
	public void Load(Chapter chapter)
	{
		var found = ChapterManager.Chapters.Find(it => it.id == chapter.id) ?? chapter;
		var file = found.path == null ? null : Path.Combine(found.path, "Model.json");
		if (file == null || !File.Exists(file))
		{
			Debug.LogError("GameManager: no model for chapter " + chapter.id);
			return;
		}

		var model = JsonMapper.ToObject(File.ReadAllText(file));
		var games = model.ContainsKey("games") ? model["games"] : new JsonData();
		games.SetJsonType(JsonType.Array);
		foreach (JsonData game in games)
		{
			var root = FileUtil.Path(found.path + "/" + (string) game["type"] + "/");
			game["root"] = root;
			if (game.ContainsKey("texture"))
			{
				game["texture"] = root + (string) game["texture"];
			}
			if (game.ContainsKey("textures"))
			{
				var textures = game["textures"];
				for (var i = 0; i < textures.Count; i++)
				{
					textures[i] = root + (string) textures[i];
				}
			}
		}

		_chapter = found;
		_chapterId = found.id;
		_games = games;
		_loaded = true;
		IsLoad = true;
		foreach (var map in _maps)
		{
			map.SetActive(map.name == found.map);
		}
		StartCoroutine(StartMarker());

		foreach (GameEntityControl entity in FindObjectsOfType(typeof(GameEntityControl)))
		{
			entity._manager = this;
			var entityModel = Find(entity.Id);
			if (entityModel != null)
			{
				entity.SetModel(entityModel);
			}
			else
			{
				entity.Check();
			}
		}
	}

	/// <summary>
	/// A frame after the map is shown, when its TrainmanStartpoint has started, its marker goes to its start point.
	/// </summary>
	private IEnumerator StartMarker()
	{
		yield return null;
		var startpoint = FindObjectOfType<TrainmanStartpoint>();
		if (startpoint)
		{
			startpoint.InToTheStartPoint();
		}
	}

	/// <summary>
	/// The loaded chapter's game model with that id, or null.
	/// </summary>
	public static JsonData Find(string id)
	{
		if (_games == null) return null;
		foreach (JsonData game in _games)
		{
			if ((string) game["id"] == id) return game;
		}
		return null;
	}

	public bool IsLocked(GameEntityControl entity)
	{
		return _chapter != null && !ChapterManager.IsPurchased(_chapter);
	}

	public static bool IsComplete(GameEntityControl entity)
	{
		return AchievementManager.IsComplete(entity.Id);
	}

	/// <summary>
	/// A chapter not bought (or bought but not downloaded) goes through ChapterManager.CheckPurchased, which opens the
	/// buy window or the download. Else the point becomes the last stage; a cartoon plays and counts as complete when
	/// it ends, any other type is made from GameFactory and loaded with its model.
	/// </summary>
	public void Open(GameEntityControl entity)
	{
		if (_chapter != null && !ChapterManager.CheckPurchased(_chapter)) return;

		var model = Find(entity.Id);
		if (model == null)
		{
			Debug.LogWarning("GameManager: no game " + entity.Id);
			return;
		}

		PlayerPrefs.SetString("LastStage" + _chapterId, entity.Id);
		PlayerPrefs.SetString("LastStage", entity.Id);
		_entity = entity;
		_firstWin = false;

		if (entity.IsCartoon)
		{
			CartoonManager.Play(model, () => Complete(model));
			return;
		}

		var type = (string) model["type"];
		var factory = GameFactory.Get(type);
		if (factory == null || factory.Prefab == null)
		{
			Debug.LogWarning("GameManager: no game prefab for " + type);
			return;
		}

		Close();
		_gameObject = Instantiate(factory.Prefab);
		_game = _gameObject.GetComponentInChildren<AbstractGame>();
		_game.Load(this, model);
	}

	/// <summary>
	/// Records the win, picks the reward ("reward", else the id), flags a first win for the map marker, refreshes the
	/// map points and shows the final screen when a game is open (else the marker walks at once).
	/// </summary>
	public void Complete(JsonData model)
	{
		var id = (string) model["id"];
		_firstWin = !AchievementManager.IsComplete(id);
		AchievementManager.Complete(id);
		AchievementManager.Action(id);
		CurrentReward = AchievementManager.FindTypeById(model.ContainsKey("reward") ? (string) model["reward"] : id);

		var startpoint = FindObjectOfType<TrainmanStartpoint>();
		if (startpoint)
		{
			startpoint.FirstTimeGame = _firstWin;
		}
		var fsm = FindObjectOfType<ICodeBehaviour>();
		if (_firstWin && fsm)
		{
			fsm.stateMachine.SetVariable("WinTheMiniGame", true);
		}

		foreach (GameEntityControl entity in FindObjectsOfType(typeof(GameEntityControl)))
		{
			entity.Check();
		}

		if (_game && _finalScreen)
		{
			_finalScreen.SetActive(true);
		}
		else
		{
			Walk();
		}
	}

	/// <summary>
	/// The final screen's button: closes the game, then the marker walks.
	/// </summary>
	public void Back()
	{
		if (_finalScreen)
		{
			_finalScreen.SetActive(false);
		}
		Close();
		Walk();
	}

	/// <summary>
	/// The marker walks to the point just played.
	/// </summary>
	private void Walk()
	{
		var startpoint = FindObjectOfType<TrainmanStartpoint>();
		if (startpoint && _entity)
		{
			startpoint.StartPosition = _entity.transform;
			startpoint.Winner(_firstWin);
			startpoint.InToTheStartPoint();
		}
	}

	private void Close()
	{
		if (_game)
		{
			_game.Back();
		}
		if (_gameObject)
		{
			Destroy(_gameObject);
		}
		_game = null;
		_gameObject = null;
	}
}
