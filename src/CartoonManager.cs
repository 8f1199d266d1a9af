/*
 * Builds a static list of cartoons from each chapter's Model.json once chapter loading finishes,
 * then raises OnLoad. Images are requested through LoadImage, which only queues a cartoon. Update
 * drains that queue each frame, either serving a cached texture or starting a download that fills
 * a small cache and raises OnLoadImage. Play turns a cartoon into a local path or a streaming
 * address. When the address is http it first asks the service for the real stream, then plays full
 * screen and runs the callback. All state is static, so every caller shares one list, queue and
 * cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssetsCore;
using I2.Loc;
using LitJson;
using UnityEngine;

public class CartoonManager : MonoBehaviour
{
    /// <summary>
    /// MaxLoad bounds two things: the cache size, and the number of cache hits allowed before
    /// UnloadImage asks Unity to free unused assets.
    /// </summary>
    private const int MaxLoad = 15;

    /// <summary>
    /// Counts images served straight from the cache; DoLoad and UnloadImage reset it to zero.
    /// </summary>
    private static int _loadCount;
    private static CartoonManager _instance;
    public string ServiceUrl { get; private set; }

    internal static Action<Cartoon, Texture2D> OnLoadImage = (s, d) => { };
    public static List<Cartoon> Cartoons { get; private set; }
    /// <summary>
    /// _query holds cartoons waiting for an image, and _download holds those with a request in
    /// flight, so one cartoon is fetched at most once at a time.
    /// </summary>
    private static List<Cartoon> _query = new List<Cartoon>();
    private static List<Cartoon> _download = new List<Cartoon>();
    /// <summary>
    /// Keys compare by reference, because Cartoon overrides GetHashCode but not Equals; a cartoon
    /// rebuilt by DoLoad is a new key.
    /// </summary>
    private static Dictionary<Cartoon, Texture2D> _cache = new Dictionary<Cartoon, Texture2D>();

    private void Awake()
    {
        // A second copy destroys itself, so the static state and the OnLoadPhaseComplete
        // subscription belong to a single instance.
        if (_instance)
        {
            Destroy(gameObject);
            return;
        }

        // ServiceUrl is a format string: DoLoad puts each cartoon id in place of {0} to build
        // streamingUrl.
        ServiceUrl = BuildConfigLoader.LoadConfiguration()["zenrivia.cartoonUrl"];

        Cartoons = new List<Cartoon>();
        _instance = this;
        ChapterManager.OnLoadPhaseComplete += Load;
    }

    private void OnDestroy()
    {
        // Only the live instance unsubscribes, because copies destroyed in Awake never subscribed.
        if (this != _instance)
        {
            return;
        }

        ChapterManager.OnLoadPhaseComplete -= Load;
    }

    internal static void ClearCache()
    {
        foreach (Texture2D texture2D in _cache.Values)
        {
            DestroyImmediate(texture2D);
        }
        _cache.Clear();
    }

    private void Update()
    {
        QueryJob();
    }

    private void QueryJob()
    {
        if(_query.Count < 1)
        {
            return;
        }
            
        // Loops over a copy because DoLoadImage removes each cartoon from _query during the loop.
        Cartoon[] clone = _query.ToArray();

        foreach (Cartoon cartoon in clone)
        {
            DoLoadImage(cartoon);
        }
    }

    private void DoLoadImage(Cartoon cartoon)
    {
        _query.Remove(cartoon);

        // A cache hit counts toward _loadCount and raises OnLoadImage at once. A miss starts
        // CacheImage, which raises it later only if the download succeeds.
        Texture2D texture = Image(cartoon);
        if (texture == null)
        {
            StartCoroutine(CacheImage(cartoon));
        }
        else
        {
            _loadCount++;
            OnLoadImage(cartoon, texture);
        }
    }

    public static Action<Cartoon> OnPlay = x => { };
    public static Action OnLoad = () => { };

    private void Load()
    {
        StartCoroutine(DoLoad());
    }

    private IEnumerator DoLoad()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("Load Cartoons");
        }

        Cartoons.Clear();
        _cache.Clear();
        _query.Clear();
        _download.Clear();
        _loadCount = 0;

        // idx keeps counting across chapters: if the first chapter has 3 cartoons, they get
        // numbers 1 to 3 and the next chapter starts at 4. Entries of other types take no number.
        int idx = 1;
        foreach (Chapter chapter in new List<Chapter>(ChapterManager.Chapters))
        {
            string dir = ChapterManager.FilePath(chapter);
            WWW www = new WWW(dir + "Model.json");
            // Waits for each chapter's Model.json in turn, so chapters are parsed one after
            // another and OnLoad fires only after the last.
            yield return www;

            JsonData root = JsonMapper.ToObject(www.text);
            foreach (JsonData cData in root["games"])
            {
                if ((string) cData["type"] != "cartoon")
                {
                    continue;
                }

                Cartoon cartoon = new Cartoon();
                cartoon.id = (string) cData["id"];
                cartoon.name = (string) cData["name"];
                cartoon.chapter = chapter;
                cartoon.number = (idx++).ToString();

                // Without a "url" field the video defaults to <id>.mp4 in the pack's video folder.
                // The image defaults to <id>.png in the same way. Without the file on disk url is
                // null, and the cartoon streams.
                cartoon.url = !cData.Contains("url") ? cartoon.id + ".mp4" : (string) cData["url"];
                cartoon.url = dir + "video/" + cartoon.url;
                // File.Exists needs a disk path, so the URL built from the chapter folder is
                // turned into one through Uri.LocalPath.
                if (!File.Exists(new Uri(cartoon.url).LocalPath))
                {
                    cartoon.url = null;
                }

                cartoon.streamingUrl = string.Format(ServiceUrl, cartoon.id);
                cartoon.image = !cData.Contains("image") ? cartoon.id + ".png" : (string) cData["image"];
                cartoon.image = dir + "video/" + cartoon.image;

                Cartoons.Add(cartoon);
            }
        }

        OnLoad();
    }

    private IEnumerator CacheImage(Cartoon cartoon)
    {
        // A cartoon already downloading is skipped. DoLoadImage has already taken it off _query,
        // so it comes back only through a new LoadImage call.
        if (_download.Contains(cartoon))
        {
            yield break;
        }

        _download.Add(cartoon);
        WWW wwwObject = new WWW(cartoon.image);
        yield return wwwObject;

        // A failed or empty download frees the cartoon for a later retry and raises no
        // OnLoadImage.
        if (!string.IsNullOrEmpty(wwwObject.error) || wwwObject.bytesDownloaded == 0)
        {
            _download.Remove(cartoon);
            yield break;
        }

        Texture2D tx = wwwObject.texture;
        tx.Compress(true);

        // One key is dropped once the cache holds more than MaxLoad entries, so it never grows
        // past 16. For example, a count of 16 drops to 15 and the new entry brings it back to 16.
        // Dictionary order is not defined, so the dropped key is not chosen by age.
        if (_cache.Count > MaxLoad)
        {
            _cache.Remove(_cache.Keys.First());
        }

        // Guards Add, which throws on a duplicate key.
        if (!_cache.ContainsKey(cartoon))
        {
            _cache.Add(cartoon, tx);
        }

        OnLoadImage(cartoon, tx);
        _download.Remove(cartoon);
    }

    /// <summary>
    /// Only reads the cache and never starts a download; it returns null on a miss or a null
    /// cartoon.
    /// </summary>
    public static Texture2D Image(Cartoon cartoon)
    {
        if (cartoon == null)
        {
            return null;
        }

        Texture2D tx;
        _cache.TryGetValue(cartoon, out tx);

        return tx;
    }

    public static void LoadImage(Cartoon cartoon)
    {
        if (cartoon == null)
        {
            return;
        }

        if (!_query.Contains(cartoon))
        {
            _query.Add(cartoon);
        }
    }

    public static void UnloadImage(Cartoon cartoon, Texture2D tx)
    {
        // Only textures whose cartoon is not a cache key are destroyed here; cached ones stay
        // until ClearCache.
        if (tx != null && !_cache.ContainsKey(cartoon))
        {
            DestroyImmediate(tx);
        }

        // When _loadCount passes MaxLoad (16 hits or more), unused assets are unloaded and the
        // count starts over.
        if (_loadCount > MaxLoad)
        {
            Resources.UnloadUnusedAssets();
            _loadCount = 0;
        }
    }

    public static void Play(JsonData model, Action callback = null)
    {
        string id = (string) model["id"];
        // Find returns null when no cartoon has this id, and the overload below then does nothing.
        Cartoon cartoon = Cartoons.Find(it => it.id == id);

        Play(cartoon, callback);
    }

    public static void Play(Cartoon cartoon, Action callback = null)
    {
        if (cartoon == null)
        {
            return;
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log("Cartoon: " + cartoon);
        }

        // OnPlay fires before any stream request, so it fires even if playback never starts.
        OnPlay(cartoon);
        // Url picks the local file for downloaded packs that hold it and the streaming address
        // otherwise.
        Play(cartoon.Url, callback);
    }

    public static void Play(string url, Action callback = null)
    {
        CoroutineUtil.Start(BeforePlay(url, callback));
    }
    
    private static IEnumerator BeforePlay(string url, Action callback = null)
    {
        // A URL containing "http" is a service request whose JSON reply carries the real stream in
        // "data"; a local path plays directly.
        if (url.Contains("http"))
        {
            WWW www = new WWW(url);
            yield return www;

            // A network error, a status other than 200 or unreadable JSON ends the coroutine
            // without playing or running the callback.
            if (!string.IsNullOrEmpty(www.error))
            {
                yield break;
            }

            try
            {
                JsonData obj = JsonMapper.ToObject(www.text);

                if ((int) obj["status"] != 200)
                {
                    yield break;
                }

                url = (string) obj["data"];

                if (Debug.isDebugBuild)
                {
                    Debug.Log("Stream: " + url);
                }
            }
            catch (Exception e)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogException(e);
                }

                yield break;
            }
        }

        Handheld.PlayFullScreenMovie(url);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();               
        yield return new WaitForFixedUpdate();

        // systemMemorySize is in megabytes, so devices under 1000 MB also unload unused assets and
        // wait 1.3 seconds before the callback.
        if (SystemInfo.systemMemorySize < 1000f)
        {
            Resources.UnloadUnusedAssets();
            yield return new WaitForSeconds(1.3f);
            yield return new WaitForFixedUpdate();
        }


        if (callback != null)
        {
            callback();
        }
    }
}
