/*
 * Loads each chapter's achievement definitions, images and sounds when ChapterManager signals its
 * load phase, counts how often each action string fires, and saves progress as JSON under the
 * persistent data path. Awake makes the first instance the owner of the static state. Load then
 * runs one DoLoad coroutine per non-cartoon chapter, and each coroutine appends to the shared
 * Types and Achievements lists. Action raises a counter, marks achievements whose threshold is
 * reached, saves and notifies listeners. Completion is kept both on each Achievement and in the
 * _complete id list, and Save merges the two.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(ChapterManager))]
public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// This is the first instance to wake; later copies return early in Awake and do not
    /// unsubscribe in OnDestroy.
    /// </summary>
    private static AchievementManager _instance;
    /// <summary>
    /// Holds the number of Action calls per action id; it is replaced wholesale by the saved score
    /// when the data file is read.
    /// </summary>
    private static Dictionary<string, int> _score = new Dictionary<string, int>();
    public static Action<Achievement> OnComplete;
    public static Action OnChanged = () => { };

    /// <summary>
    /// Holds ids marked through Complete or read from the saved file, even when no loaded
    /// Achievement has that id.
    /// </summary>
    private static List<string> _complete = new List<string>();

    public static string Dir
    {
        get
        {
            // The trailing slash lets callers append file names such as "data" directly.
            return Path.GetFullPath(string.Format("{0}/{1}/", Application.persistentDataPath, "achievements"));
        }
    }

    internal static List<AchievementType> Types { get; private set; }

    public static List<Achievement> Achievements { get; private set; }

    private void Awake()
    {
        if (_instance != null)
        {
            return;
        }
        _instance = this;
        // Only the first instance subscribes, so each load phase triggers a single reload.
        ChapterManager.OnLoadPhaseComplete += Load;
        Achievements = new List<Achievement>();
        Types = new List<AchievementType>();
        if (!Directory.Exists(Dir))
        {
            Directory.CreateDirectory(Dir);
        }
    }

    private void OnDestroy()
    {
        if (this != _instance) return;
        ChapterManager.OnLoadPhaseComplete -= Load;
    }

    public void Clean()
    {
        CleanData();
    }

    private void Load()
    {
        // Clearing first keeps repeated load phases from duplicating entries; the coroutines
        // started below then refill both lists, interleaved as their downloads finish.
        Achievements.Clear();
        Types.Clear();
        foreach (var it in ChapterManager.Chapters)
        {
            if (it.isCartoonsOnly) continue;
            StartCoroutine(DoLoad(it));
        }
    }
    
    internal IEnumerator DoLoad(Chapter chapter)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Load achievements for: " + chapter.id);
        }
        var dir = ChapterManager.FilePath(chapter, string.Empty);
        if (Debug.isDebugBuild)
        {
            Debug.Log("Chapter Load: " + dir);
        }
        var adir = dir + "achievements/";
        { //Achievements
            var www = new WWW(dir + "Model.json");
            yield return www;
            var root = JsonMapper.ToObject(www.text);
            foreach (JsonData aData in root["achievements"])
            {
                var achievement = new Achievement();
                achievement.chapterId = chapter.id;
                achievement.id = (string)aData["id"];
                achievement.type = (string)aData["type"];
                // Without an "action" key, an action equal to the achievement's own id triggers
                // it. Without "value", a single action call completes it.
                if (aData.Contains("action"))
                {
                    achievement.action = (string) aData["action"];
                }
                else
                {
                    achievement.action = achievement.id;
                }
                if (aData.Contains("value"))
                {
                    achievement.value = (int)aData["value"];
                }
                else
                {
                    achievement.value = 1;
                }
                var aType = new AchievementType
                {
                    Id = achievement.id,
                    Data = achievement
                };
                // The image defaults to the id plus ".png" in the chapter's achievements folder;
                // for example, id "star" gives adir + "star.png".
                var image = aData.Contains("image") ? (string)aData["image"] : (achievement.id + ".png");
                aType.TextureUrl = adir + image;
                // Gifts load a ".thumbnail" variant and fall back to a 1x1 texture on error; other
                // types take whatever texture WWW returns.
                if (achievement.type == "gift")
                {
                    var imageWWW = new WWW(aType.TextureUrl + ".thumbnail");
                    yield return imageWWW;
                    aType.Texture = !string.IsNullOrEmpty(imageWWW.error) ? new Texture2D(1, 1) : imageWWW.texture;
                }
                else
                {
                    var imageWWW = new WWW(aType.TextureUrl);
                    yield return imageWWW;
                    aType.Texture = imageWWW.texture;
                }
                aType.Texture.Compress(true);
                var sound = aData.Contains("sound") ? (string)aData["sound"] : (achievement.id + ".mp3");
                var soundWWW = new WWW(adir + sound);
                {
                    yield return StartCoroutine(AssetsCore.WWWUtil.Wait(soundWWW));
                }
                // A failed sound leaves Clip null, which Reward.Play treats as nothing to play.
                if (string.IsNullOrEmpty(soundWWW.error))
                {
                    aType.Clip = soundWWW.GetAudioClip(false, true);
                }

                Types.Add(aType);
                Achievements.Add(achievement);
            }
            // Load Files
            if (File.Exists(Dir + "data"))
            {
                // Every chapter's coroutine rereads the same saved file, so complete flags are set
                // only on achievements already in the list at that moment.
                var data = JsonMapper.ToObject<ControlData>(File.ReadAllText(Dir + "data"));
                _score = data.score;
                _complete = data.complete;
                foreach (var it in Achievements)
                {
                    it.complete = data.complete.Contains(it.id);
                }
            }
        }
    }

    public void OnAction(string id)
    {
        Action(id);
    }

    public static void Complete(string id)
    {
        // The check keeps one entry per id when Complete is called repeatedly.
        if (!_complete.Contains(id))
        {
            _complete.Add(id);
        }
    }

    public static bool IsComplete(string id)
    {
        return _complete.Contains(id);
    }

    public static void Action(string id)
    {
        int value;
        // The counter starts at 1. For example, the third Action("jump") sets value 3 and
        // completes each incomplete achievement whose action is "jump" and whose value is 3 or
        // less.
        if (_score.TryGetValue(id, out value))
        {
            value = value + 1;
            _score[id] = value;
        }
        else
        {
            value = 1;
            _score[id] = value;
        }
        var list = Achievements.FindAll(it => !it.complete && it.action == id && it.value <= value);
        foreach (var it in list)
        {
            it.complete = true;
            // OnComplete fires once per newly completed achievement, before saving; OnChanged
            // fires once per call even when nothing completed.
            if (OnComplete != null) OnComplete(it);
        }
        Save();
        OnChanged();
    }

    public static void CleanData()
    {
        // Scores are zeroed rather than removed, so saved keys remain with value 0. ToList copies
        // the keys because the dictionary is written during the loop.
        foreach (var it in _score.Keys.ToList())
        {
            _score[it] = 0;
        }
        _complete.Clear();
        foreach (var it in Achievements)
        {
            it.complete = false;
        }
        foreach (var it in ChapterManager.Chapters)
        {
            // Also forgets the remembered last stage per chapter and overall.
            PlayerPrefs.DeleteKey("LastStage" + it.id);
        }
        PlayerPrefs.DeleteKey("LastStage");
        Save();
    }

    public static List<AchievementType> GetComplete()
    {
        var result = new List<AchievementType>();
        // Returns an empty list until an instance has woken.
        if (_instance == null) return result;
        if (Achievements != null)
        {
            foreach (var it in Achievements)
            {
                AchievementType a = Types.Find(x => x.Id == it.id);
                // Skips completed achievements without a matching type and avoids duplicate ids.
                if (it.complete && a != null && !result.Any(aa => aa.Id == a.Id))
                {
                    result.Add(a);
                }
            }
        }
        return result;
    }
    
    public static List<AchievementType> Get(Chapter chapter)
    {
        // Collects the ids belonging to the chapter, then returns each type carrying one of them.
        var achivements = Achievements.Where(it => it.chapterId == chapter.id).Select(it => it.id).ToList();
        return Types.FindAll(it => achivements.Contains(it.Id));
    }

    public static AchievementType FindTypeById(string id)
    {
        return Types.Find(it => it.Id == id);
    }

    private static void Save()
    {
        // The complete list starts from achievement flags and is then extended with _complete ids
        // not yet present, so ids given only to Complete are saved too.
        var data = new ControlData
        {
            score = _score,
            complete = Achievements.Where(it => it.complete).Select(it => it.id).ToList(),
        };
        if (_complete.Count > 0)
        {
            data.complete.AddRange(_complete.FindAll(it => !data.complete.Contains(it)));
        }
        // Overwrites the whole file on every call.
        File.WriteAllText(Dir + "data", JsonMapper.ToJson(data));
    }
    
    public class Achievement
    {
        public string id;
        public string chapterId;
        public string action;
        public string type;
        public int value;
        public bool complete;
    }
    public class AchievementType
    {
        public string Id;
        public Achievement Data;
        public AudioClip Clip;
        public Texture2D Texture;
        public string TextureUrl;
    }

    public struct ControlData
    {
        public Dictionary<string, int> score;
        public List<string> complete;
    }
}
