/*
 * Downloads, unpacks and registers content chapters under the app's persistent "chapters" folder,
 * and sets up in-app purchasing for them. Awake loads the saved version metadata, the project
 * model and the build config once per process. Download either fetches the main archive (when the
 * "update" pref is set) or unpacks the bundled "main" zip, then runs MainPhase to refresh queued
 * chapters, and ends in LoadChaptersPhase, which unpacks "chapters", loads every chapter folder,
 * sorts the chapters and configures purchases. When loading completes, CheckUpdate starts
 * background probes that mark the main archive or single chapters for the next download.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts;
using AssetsCore;
using DG.Tweening;
using DG.Tweening.FixSpeed;
using Ionic.Zip;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ChapterManager : MonoBehaviour
{
    private static string VERSION_KEY = "contentVersion";

    /// <summary>
    /// Loaded chapters. LoadChapter replaces entries with the same id, Download drops downloadable
    /// ones before reloading, and Sorted orders them by order.
    /// </summary>
    public static List<Chapter> Chapters = new List<Chapter>();

    /// <summary>
    /// These events default to no-op lambdas so they can be invoked without null checks;
    /// OnLoadChapter has no default and is guarded where it is raised.
    /// </summary>
    public static Action<Chapter> OnDeleteChapter = n => { };
    public static Action<Chapter> OnLoadChapter;
    public static Action OnPreLoadPhase = () => { };
    public static Action OnDownloadMainPhase = () => { };
    public static Action<int> OnStartLoadChapters = n => { };
    public static Action OnDownloadChaptersPhase = () => { };
    public static Action OnLoadPhaseComplete = () => { };
    public static Action<string> OnStatus = n => { };

    private static ChapterManager _instance;
    private static BuildConfigCollection.BuildConfiguration _config;
    /// <summary>
    /// Maps a hex form of each download URL to the version string last received for it, and is
    /// persisted to metadata.json on every Set and successful Delete.
    /// </summary>
    private static Metadata _metadata = new Metadata();
    private static ProjectModel _projectModel = new ProjectModel();
    /// <summary>
    /// Chapter ids queued through Update; MainPhase downloads the purchased ones and removes each
    /// after it succeeds, and PlayPhase clears the queue.
    /// </summary>
    private static List<string> _updateChapters = new List<string>();
    internal static string LastUpdateChapter;

    //info
    private static string URL;
    /// <summary>
    /// Format string filled with the build version and a chapter alias.
    /// </summary>
    private static string CHAPTER_URL;
    private static string MAIN_URL;

    /// <summary>
    /// These two lists run in parallel: the names and the SKUs of config purchases whose name
    /// contains "Subscribe".
    /// </summary>
    private static List<string> _subscriptions = new List<string>();
    private static List<string> _subscriptionId = new List<string>();

    public static string DownloadPath
    {
        get { return Application.persistentDataPath + "/chapters"; }
    }

    private static string MetaDataPath
    {
        get { return Path.Combine(DownloadPath, "metadata.json"); }
    }

    /// <summary>
    /// Set to the running request once it passes 1% progress, and null when no download is in
    /// flight.
    /// </summary>
    public static WWW Progress { get; private set; }

    public static Chapter CurrentDownloadChapter { get; private set; }

    /// <summary>
    /// Progress is reset even on a second instance, but only the first instance loads static state
    /// and subscribes the handlers, so they are not added twice.
    /// </summary>
    void Awake()
	{
		Progress = null;
		CurrentDownloadChapter = null;

        if (_instance != null) return;
        _instance = this;
		// Keeps the default empty model when DownloadPath/Model.json does not exist yet.
		ReloadProjectModel();

		if (!Directory.Exists(DownloadPath))
		{
		    Directory.CreateDirectory(DownloadPath);
		}

	    if (File.Exists(MetaDataPath))
	    {
            _metadata = JsonMapper.ToObject<Metadata>(File.ReadAllText(MetaDataPath));
	    }

        _config = BuildConfigLoader.LoadConfiguration();

        if (_config == null)
	    {
	        Debug.LogError("Похерен или не выбран build config см BuildSystem");
        }
        else
	    {
            URL = _config["zenrivia.url"];
            CHAPTER_URL = _config["zenrivia.chapterUrl"];

	        // Drops the per-chapter purchases that LoadChapter adds at runtime, so the list starts
	        // from the configured entries only.
	        _config.Purchases.RemoveAll(it => it.Dynamic);

	        foreach (var purchaseInfo in _config.Purchases)
	        {
	            if (purchaseInfo.Name.Contains("Subscribe"))
	            {
	                _subscriptionId.Add(purchaseInfo.Name);
                    _subscriptions.Add(purchaseInfo.Sku);
	            }
	        }
        }


        // Update probes start after every completed load phase.
        OnLoadPhaseComplete += CheckUpdate;

        // A subscription or the "All" purchase raises the success event again for every chapter's
        // purchase id. Those nested calls re-enter this handler, but a chapter id matches neither
        // branch unless it equals a subscription name or "All".
        PurchaseController.OnSuccessfulPurchase += id =>
        {
            if (_subscriptionId.Contains(id))
            {
                PlayerPrefs.SetInt("Subscription", 1);
                BuyAll();
            }
            else if (id == "All")
            {
                BuyAll();                
            }
        };

        PurchaseController.OnPurchaseCanceled += id =>
        {
            if (_subscriptionId.Contains(id))
            {
                PlayerPrefs.DeleteKey("Subscription");
            }
        };
    }

    /// <summary>
    /// The id passed can be null when a chapter has no SKU for the current store.
    /// </summary>
    private static void BuyAll()
    {
        foreach (var chapter in Chapters)
        {
            PurchaseController.OnSuccessfulPurchase(chapter.PurchaseId);
        }
    }

    void OnApplicationQuit()
    {
        _instance = null;

        // Removes the runtime-added purchases from the shared config on exit.
        if (_config != null)
        {
            _config.Purchases.RemoveAll(it => it.Dynamic);
        }
    }

	/// <summary>
	/// Starts the full load chain; every failure still ends in LoadChaptersPhase, which reports the
	/// status through OnStatus.
	/// </summary>
	public void Download()
	{
		Resources.UnloadUnusedAssets();

	    Action<string> callback = LoadChaptersPhase;

        if (_config == null)
	    {
	        OnStatus("Build config not found");
	        return;
	    }

		// Iterates backwards so RemoveAt does not skip entries; only chapters with a url, which
		// are the downloadable ones, are removed, and they are re-added by LoadChapters.
		for (var i = Chapters.Count - 1; i >= 0; i--)
		{
			var c = Chapters[i];

		    if (!string.IsNullOrEmpty(c.url))
		    {
                Chapters.RemoveAt(i);
			}
		}

		MAIN_URL = string.Format(URL, _config.Version, _config.Name);
		// A non-empty status means the main download failed, so MainPhase is skipped. On success
		// the model is reloaded because the main archive may have replaced Model.json.
		Action<string> callbackMainData = status =>
		{
			OnDownloadMainPhase();

			if (!string.IsNullOrEmpty(status))
			{
				callback(status);
				return;
			}

			ReloadProjectModel();

		    CoroutineUtil.Start(MainPhase(callback));
		};
		// The "update" pref is set by the main-URL probe in CheckUpdate. Downloading with
		// deleteIfNewVersion wipes DownloadPath before extracting; otherwise the bundled "main"
		// zip is unpacked, which is skipped when its marker matches the build.
		if (PlayerPrefs.HasKey("update"))
		{
		    CoroutineUtil.Start(DownloadData(MAIN_URL, DownloadPath, callbackMainData, true));
		}
		else
		{
		    Unpack("main");
            callbackMainData(null);
		}
	}

	internal static void PlayPhase()
	{
		_updateChapters.Clear();
	}

    /// <summary>
    /// Walks every subfolder of DownloadPath. A folder without Model.json aborts the whole phase
    /// with "bad_chapter_model", and the first failed chapter download stops the remaining ones.
    /// </summary>
    private IEnumerator MainPhase(Action<string> callback)
    {
	    var root = DownloadPath;
	    var rootDir = new DirectoryInfo(DownloadPath);
        if (!rootDir.Exists || rootDir.GetDirectories().Length < 1)
        {
	        callback("bad_request");
	        yield break;
        }

        OnStartLoadChapters(rootDir.GetDirectories().Length);
        foreach (var dir in rootDir.GetDirectories())
        {
            var path = root + "/" + dir.Name;
	        var fileName = Path.Combine(path, "Model.json");
	        if (!File.Exists(fileName))
	        {
		        callback("bad_chapter_model");
		        yield break;
	        }

	        var chapter = JsonMapper.ToObject<Chapter>(File.ReadAllText(fileName));

            LoadPurchases(chapter);
	        // Only chapters that are both queued and purchased are downloaded here.
	        if (!CheckUpdate(chapter)) continue;

				var chapterUrl = string.Format(CHAPTER_URL, _config.Version, chapter.alias);
				string status = string.Empty;
				CurrentDownloadChapter = chapter;
				// The download coroutine is stepped by hand, so each inner yield, including its
				// WaitForFixedUpdate, becomes a one-frame wait here.
				var job = DownloadData(chapterUrl, path, s => { status = s; });
				while (job.MoveNext()) yield return null;
				if (!string.IsNullOrEmpty(status))
				{
	        		callback(status);
					yield break;
				}

				// An id is removed only after success, so a failed chapter stays queued for the
				// next run.
				_updateChapters.Remove(chapter.id);
            }

	    callback(null);
    }

	/// <summary>
	/// Runs whether or not the earlier phases failed; mainStatus, which is null on success, is
	/// reported only after loading and sorting.
	/// </summary>
	private void LoadChaptersPhase(string mainStatus)
	{
		Progress = null;
		CurrentDownloadChapter = null;

			Unpack("chapters");

            OnPreLoadPhase();

			LoadChapters(DownloadPath);
            Sorted();

            OnLoadPhaseComplete();

		OnStatus(mainStatus);
	}

	/// <summary>
	/// Needs a loaded _config. A new purchasing agent object is created on every call, and any
	/// store other than the three handled throws.
	/// </summary>
	public static void Sorted()
	{
		Chapters.Sort((a, b) => a.order.CompareTo(b.order));

		// Collects the current store's SKU of each chapter, skipping chapters with none.
		var purchases = Chapters
			.Select(it => PurchaseId(it))
			.Where(it => !string.IsNullOrEmpty(it))
			.ToList();

		var all = _config.Purchases.Find(it => it.Name == "All");
		if (all != null)
		{
			purchases.Add(all.Sku);
		}

		// The object stays inactive while its fields are set, so the components' Awake and
		// OnEnable only run at SetActive(true) with the values already configured.
		var smartIAP = new GameObject("SmartIAPAgent");
		smartIAP.SetActive(false);
		SmartIAPAgent agent = smartIAP.AddComponent<SmartIAPAgent>();
		agent.googlePlayPublicKey = _config.StorePublicKey;
		agent.samsungGroupId = _config.SamsungGroupId;

		switch (_config.Store)
		{
			case StoreType.Google:
				agent.store = SmartIAPStoreSelection.Google;
				break;

			case StoreType.Amazon:
				agent.store = SmartIAPStoreSelection.Amazon;
				break;

			case StoreType.Samsung:
				agent.store = SmartIAPStoreSelection.Samsung;
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}

        agent.nonconsumableProductSkus = purchases.ToArray();
		agent.samsungSkusMap = purchases.ToArray();

	    if (_subscriptions.Count > 0)
	    {
	        agent.subscriptionProductSkus = _subscriptions.ToArray();
	    }

		if (_config.Store == StoreType.Samsung)
			agent.testMode = _config.SamsungTestPurchase;

		smartIAP.AddComponent<SmartIAPEventAgent>();
		smartIAP.SetActive(true);

        var listener = new GameObject("SmartIAPListener");
        listener.AddComponent<SmartIAPListener>();

		// Passes null rather than an empty list when no subscriptions are configured.
		PurchaseController.Refresh(purchases, _subscriptions.Count <= 0 ? null : _subscriptions);
	}

    /// <summary>
    /// Calls the processor with null when the folder is missing or has no subfolders, and once per
    /// folder otherwise.
    /// </summary>
    private void LoadChapters(string root, Action<Chapter> processor = null)
    {
	    var rootDir = new DirectoryInfo(root);
        if (!rootDir.Exists || rootDir.GetDirectories().Length < 1)
        {
            if (processor != null) processor(null);
	        return;
        }

	    foreach (var dir in rootDir.GetDirectories())
	    {
		    var path = root + "/" + dir.Name;
		    LoadChapter(path, processor);
	    }
    }

	/// <summary>
	/// The marker file DownloadPath/tag holds Version followed by VersionCode; for example version
	/// "1.2" and code 15 give "1.215". A matching marker skips extraction unless check is false.
	/// </summary>
	private void Unpack(string tag, bool check = true)
	{
		string build = _config.Version + "" + _config.VersionCode;
		string update_path = Path.Combine(DownloadPath, tag);
		if (check && File.Exists(update_path))
		{
			var version = File.ReadAllText(update_path);
			if (version == build)
			{
				return;
			}
		}

		string archivePath = Application.streamingAssetsPath + "/" + tag + ".zip";

		// Blocks the current frame until the bundled archive has been read.
		WWW www = new WWW(archivePath);
		while (!www.isDone)
		{
		}

		var bytes = www.bytes;
		try
		{
			var stream = new MemoryStream(bytes);
			stream.Seek(0, SeekOrigin.Begin);
			using (var zip = ZipFile.Read(stream))
			{
				foreach (var e in zip)
				{
					// Entries that resolve outside DownloadPath are skipped.
					if (!IsInsideFolder(DownloadPath, e.FileName)) continue;
					e.Extract(DownloadPath, ExtractExistingFileAction.OverwriteSilently);
				}
			}

			// The marker is written only after extraction succeeds, so after an exception the next
			// run tries again.
			if (check)
			{
				FileUtil.WriteAllText(update_path, build);
			}

			FileUtil.SetNoBackupFlagForDir(DownloadPath);
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
		}
	}

	/// <summary>
	/// The base path gets exactly one trailing separator, so "/d/chapters2/x" is not treated as
	/// inside "/d/chapters". Likewise an entry "../x" resolves to "/d/x" and is rejected.
	/// </summary>
	private static bool IsInsideFolder(string folder, string entryName)
	{
		var basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		var target = Path.GetFullPath(Path.Combine(folder, entryName));
		return target.StartsWith(basePath, StringComparison.Ordinal);
	}

	private void LoadChapter(string path, Action<Chapter> processor = null)
    {
        var filePath = Path.Combine(path, "Model.json");

	    if (!File.Exists(filePath))
	    {
		    if (Debug.isDebugBuild) Debug.Log("LoadChapter error: " + filePath);

            if (processor != null) processor(null);
		    return;
	    }

	    if (Debug.isDebugBuild) Debug.Log("LoadChapter: " + filePath);

        var chapter = JsonMapper.ToObject<Chapter>(File.ReadAllText(filePath));
	    chapter.path = path;
        // Included chapters ship with the app and get a null url, which makes IsDownload true and
        // keeps them out of Delete and the removal in Download. SKUs from the project model are
        // applied only to chapters that are not included.
        if (!IsInclude(chapter))
        {
            LoadPurchases(chapter);
        	chapter.url = string.Format(CHAPTER_URL, _config.Version, chapter.alias);
        }
		else
        {
			chapter.url = null;
        }

        var purchaseId = PurchaseId(chapter);
        // Chapters listed as paid are marked in PlayerPrefs under both the raw id and the
        // "purchased_" key that IsPurchased reads.
        if (_projectModel.paid.Contains(chapter.id))
        {
            PlayerPrefs.SetInt(purchaseId, 1);
            PlayerPrefs.SetInt("purchased_" + purchaseId, 1);
        }

	    if (!chapter.isCartoonsOnly)
	    {
		    //thumbnail
            var texture2D = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		    // Non-cartoon chapters must contain image.png; ReadAllBytes throws if it is missing.
		    texture2D.LoadImage(File.ReadAllBytes(Path.Combine(chapter.path, "image.png")));
		    chapter.image = texture2D;
	    }

        // Removes any earlier entry with the same id, so reloading replaces a chapter instead of
        // duplicating it.
        Chapters.FindAll(it => it.id == chapter.id).ForEach(it => Chapters.Remove(it));
        Chapters.Add(chapter);

        // Registers each new SKU as a dynamic in-app purchase. Awake and OnApplicationQuit remove
        // these entries again.
        if (!string.IsNullOrEmpty(purchaseId) && !_config.Purchases.Exists(it => it.Name == purchaseId))
        {
            _config.Purchases.Add(
                new BuildConfigCollection.PurchaseInfo(purchaseId)
                {
                    Type = BuildConfigCollection.PurchaseType.InApp,
                    Sku = purchaseId,
                    Dynamic = true
                }
            );
        }

		if (processor != null) processor(chapter);
        if (OnLoadChapter != null) OnLoadChapter(chapter);
    }

    private void LoadPurchases(Chapter chapter)
    {
        if (_projectModel.ios.ContainsKey(chapter.id))
        {
            chapter.iosSKU = _projectModel.ios[chapter.id];
        }

        if (_projectModel.google.ContainsKey(chapter.id))
        {
            chapter.googleSKU = _projectModel.google[chapter.id];
        }

        if (_projectModel.samsung.ContainsKey(chapter.id))
        {
            chapter.samsungSKU = _projectModel.samsung[chapter.id];
        }
    }

	/// <summary>
	/// The metadata key is the hex of the URL's bytes; for example "ab" gives "61-62". The stored
	/// version, or an empty string, is sent as If-None-Match. The callback receives null on success
	/// and an error code otherwise.
	/// </summary>
	private IEnumerator DownloadData(string url, string path, Action<string> callback, bool deleteIfNewVersion = false, string prefix = "")
	{
		var versionKey = BitConverter.ToString(Encoding.Default.GetBytes(url));
		var version = _metadata.Get(versionKey);

        if (Debug.isDebugBuild) Debug.Log("DownloadData: " + url + "\nto: " + path + " version" + version);
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// Copies the default form headers before adding the version header.
		Dictionary<string, string> formHeaders = new WWWForm().headers;
		if (formHeaders != null)
		{
            foreach (var it in formHeaders)
            {
                headers[it.Key] = it.Value;
            }
		}
		headers.Add("If-None-Match", version);
		WWW www = new WWW(url, null, headers);
		while (!www.isDone)
		{
            if (www.progress > 0.01f)
		    {
                Progress = www;
            }

			yield return null;
		}
		Progress = null;

        if (!string.IsNullOrEmpty(www.error))
		{
			if (Debug.isDebugBuild) Debug.Log(www.error);

		    // Errors are classified by text. A "304" not-modified reply counts as success with
		    // nothing to extract.
		    if (www.error.Contains("404"))
		    {
		        EventTracker.Log("server_bad_request: " + www.error);

		        callback("404");
		    }
		    else if (www.error.Contains("304"))
		    {
		        callback(null);
		    }
		    else
		    {
		        EventTracker.Log("server_bad_request: " + www.error);

		        callback("bad_request");
		    }

		    yield break;
		}

		// An empty body is also treated as an unchanged, successful download.
		if (www.bytesDownloaded == 0)
		{
			callback(null);
			yield break;
		}

	    if (www.bytesDownloaded > 0 && DiskSpaceUtil.getFreeDiskspace() < (uint) www.bytesDownloaded)
	    {
            Debug.Log("no_disk_space: " + www.bytesDownloaded + "(" + DiskSpaceUtil.getFreeDiskspace() + ")");
	        EventTracker.Log("no_disk_space", new[] { "bytesDownloaded", string.Empty + www.bytesDownloaded, "free", string.Empty + DiskSpaceUtil.getFreeDiskspace() }, false);

            callback("no_disk_space");
            yield break;
	    }

		try
		{
			// Used for the main archive. The target folder and all stored versions are wiped
			// before extracting. The cleared metadata is only written out by the Set below, and
			// the "update" pref is removed either way.
			if (deleteIfNewVersion)
			{
				if (Directory.Exists(path))
				{
				    if (Debug.isDebugBuild) Debug.Log("Delete Old Version Data: " + path);
				    _metadata.Clean();
				    try
				    {
				        new DirectoryInfo(path).Delete(true);
				    }
				    catch (Exception e)
				    {
				        if (Debug.isDebugBuild) Debug.Log(e);
                    }
				}

				PlayerPrefs.DeleteKey("update");
			}

			var stream = new MemoryStream(www.bytes);
			stream.Seek(0, SeekOrigin.Begin);
			using (var zip = ZipFile.Read(stream))
			{
				foreach (var e in zip)
				{
					if (!IsInsideFolder(path, e.FileName)) continue;
					e.Extract(path, ExtractExistingFileAction.OverwriteSilently);
				}
			}

			FileUtil.SetNoBackupFlagForDir(path);
			// The version is stored only after extraction succeeds, which is what IsDownload later
			// checks.
			WWWUtil.Version(www, ref version);
			_metadata.Set(versionKey, version);
		}
		catch (Exception e)
		{
			if (Debug.isDebugBuild) Debug.Log(e.Message);

            EventTracker.Log("bad_request");

            callback("bad_request");
			yield break;
		}

	    // Waits for a fixed update and frees memory before reporting success.
	    yield return new WaitForFixedUpdate();
	    MemoryCleaner.Clean();

		callback(null);
	}

    /// <summary>
    /// Reloads the build config on every call. Google maps to googleSKU and Samsung to samsungSKU;
    /// every other store, Amazon included, maps to iosSKU.
    /// </summary>
    public static string PurchaseId(Chapter chapter)
    {
        BuildConfigCollection.BuildConfiguration config = BuildConfigLoader.LoadConfiguration();

        if (config == null)
        {
            Debug.LogError("Похерен или не выбран build config см BuildSystem");
            return null;
        }

        switch (config.Store)
        {
            case StoreType.Google:
                return chapter.googleSKU;

            case StoreType.Samsung:
                return chapter.samsungSKU;

            default:
                return chapter.iosSKU;
        }

    }

	/// <summary>
	/// The main-URL probe sets the "update" pref that makes the next Download fetch the main
	/// archive. Per-chapter probes run only for downloadable chapters that are already on disk and
	/// not yet flagged.
	/// </summary>
	public static void CheckUpdate()
	{
		CoroutineUtil.Start(DoCheck(MAIN_URL, () => PlayerPrefs.SetInt("update", 1)));

		foreach (Chapter chapter in Chapters)
		{
			if (string.IsNullOrEmpty(chapter.url) || chapter.update || !IsDownload(chapter)) continue;

			// Copies the loop variable so each closure flags its own chapter.
			var c = chapter;
			CoroutineUtil.Start(DoCheck(chapter.url, () => { c.update = true; }));
		}
	}

	/// <summary>
	/// Sends the stored version and treats a request that has shown progress without error and is
	/// still running after about 2 seconds as an available update. A request that finishes earlier,
	/// or shows no progress by then, ends without calling back.
	/// </summary>
	public static IEnumerator DoCheck(string url, Action callback)
	{
		var versionKey = BitConverter.ToString(Encoding.Default.GetBytes(url));
		var version = _metadata.Get(versionKey);

		if (Debug.isDebugBuild) Debug.Log("Check Update: " + url + " version" + version);
		var www = WWWUtil.CachedWWW(url, version);
		var timeLeft = 2f;
		while (!www.isDone)
		{
			timeLeft -= Time.deltaTime;
            if (www.progress > 0.0001f && string.IsNullOrEmpty(www.error))
			{
				if (www.isDone && www.bytes.Length < 2048)
				{
					yield break;
				}

				if (timeLeft > 0)
				{
					yield return null;
				}
				else
				{
					if (Debug.isDebugBuild) Debug.Log("Update: <color=#008800>" + url + "</color>");
					callback();
					yield break;
				}
			}
			else
			{
	            if (timeLeft < 0)
	            {
	                if (Debug.isDebugBuild) Debug.Log("No Update: " + url + " progress: " + www.progress);
	                yield break;
	            }

	            yield return null;
			}
		}

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Check Update Error: " + www.error);
		}
	}

	/// <summary>
	/// True only for a queued chapter the user is entitled to.
	/// </summary>
	public static bool CheckUpdate(Chapter chapter)
	{
		return _updateChapters.Contains(chapter.id) && IsPurchased(chapter);
	}

    public static bool IsPurchasedAll()
    {
        // Either the "All" purchase or an active subscription unlocks every chapter.
        if (PlayerPrefs.HasKey("purchased_All")) return true;
        if (PurchaseController.IsSubscribed()) return true;

        return false;
    }

    public static bool IsPurchased(Chapter chapter)
    {
        if (_config.FreePurchases) return true;

	    if (IsPurchasedAll()) return true;

	    var p = PurchaseId(chapter);
        // A chapter with no SKU for the current store counts as purchased.
        return string.IsNullOrEmpty(p) || PlayerPrefs.HasKey("purchased_" + p);
    }

    public static bool IsInclude(Chapter chapter)
    {
        return _projectModel.include.Contains(chapter.id);
    }

    public static string FilePath(Chapter chapter, string fileName = "")
    {
        return FileUtil.Path(chapter.path + "/" + fileName);
    }

	/// <summary>
	/// Chapters without a url are bundled and count as present. Others count as downloaded once
	/// DownloadData has stored a version for their url, and stop counting after Delete.
	/// </summary>
	public static bool IsDownload(Chapter chapter)
	{
	    if (string.IsNullOrEmpty(chapter.url))
	    {
	        return true;
	    }
		var versionKey = BitConverter.ToString(Encoding.Default.GetBytes(chapter.url));
		return _metadata.Contains(versionKey);
	}

	/// <summary>
	/// LastUpdateChapter is set only when the id is newly queued.
	/// </summary>
	public static void Update(Chapter chapter)
	{
		if (!_updateChapters.Contains(chapter.id))
		{
			_updateChapters.Add(chapter.id);
			LastUpdateChapter = chapter.id;
		}
	}

    public static bool CheckInAppVersion()
    {
        return _config.Purchases.Exists(it => it.Type == BuildConfigCollection.PurchaseType.Locked);
    }

    /// <summary>
    /// Returns true only when the chapter is purchased, on disk and not flagged for update.
    /// Otherwise it opens the purchase window, passing whether the chapter is already purchased,
    /// and returns false.
    /// </summary>
    public static bool CheckPurchased(Chapter chapter)
	{
		if (IsPurchased(chapter))
		{
		    if (IsDownload(chapter) && !chapter.update)
		    {
		        return true;
		    }

			PurchaseWindowController.Show(chapter, true);
			return false;
		}

		PurchaseWindowController.Show(chapter, false);
		return false;
	}

    /// <summary>
    /// Deletes every downloaded chapter that is not bundled.
    /// </summary>
    public static void FreeMemory()
    {
	    foreach (var it in Chapters)
	    {
		    if (IsInclude(it)) continue;
		    if (!IsDownload(it)) continue;
		    Delete(it);
	    }
    }

    /// <summary>
    /// Returns true without asking for chapters that cannot be deleted; otherwise it opens the
    /// delete dialog and returns false.
    /// </summary>
    public static bool CheckDelete(Chapter chapter)
    {
		if (IsInclude(chapter) || !IsDownload(chapter)) return true;

        PurchaseWindowController.Delete(chapter);
	    return false;
    }

    /// <summary>
    /// Removes background.png, the videos, the achievement sounds and every other subfolder, while
    /// other top-level files such as Model.json and image.png stay so the chapter can still be
    /// listed. Dropping the version key then makes IsDownload false.
    /// </summary>
    public static void Delete(Chapter chapter)
    {
        if (IsInclude(chapter) || !IsDownload(chapter)) return;
        var root = new DirectoryInfo(chapter.path);

        FileUtil.Delete(Path.Combine(chapter.path, "background.png"));
        foreach (var directoryInfo in root.GetDirectories())
        {
            if (directoryInfo.Name == "video")
            {
                foreach (var fileInfo in directoryInfo.GetFiles("*.mp4"))
                {
                    fileInfo.Delete();
                }
            }
            else if (directoryInfo.Name == "achievements")
            {
                foreach (var fileInfo in directoryInfo.GetFiles("*.mp3"))
                {
                    fileInfo.Delete();
                }
            }
            else
            {
                directoryInfo.Delete(true);
            }
        }

		var versionKey = BitConverter.ToString(Encoding.Default.GetBytes(chapter.url));
        _metadata.Delete(versionKey);
        OnDeleteChapter(chapter);
	    
        EventTracker.Log("DeleteChapter");
    }

    public void ReloadProjectModel()
    {
		string filePath = Path.Combine(DownloadPath, "Model.json");
		if (File.Exists(filePath))
		{
			var json = File.ReadAllText(filePath);
			_projectModel = JsonMapper.ToObject<ProjectModel>(json);
		}
    }

    /// <summary>
    /// Serialized as a whole to metadata.json through its public Data field.
    /// </summary>
    private class Metadata
    {
        public Dictionary<string, string> Data = new Dictionary<string, string>();

        public void Clean()
        {
            Data.Clear();
        }

        public bool Contains(string key)
        {
            return Data.ContainsKey(key);
        }

        /// <summary>
        /// A missing key yields an empty string, which DownloadData sends as the version.
        /// </summary>
        public string Get(string key)
        {
            return Data.ContainsKey(key) ? Data[key] : string.Empty;
        }

        public void Set(string key, string value)
        {
            Data[key] = value;
            Flush();
        }

        public void Delete(string key)
        {
            if (Data.Remove(key))
            {
                Flush();
            }
        }

        private void Flush()
        {
            FileUtil.WriteAllText(MetaDataPath, JsonMapper.ToJson(this));
        }
    }

    /// <summary>
    /// include lists bundled chapter ids, paid lists ids that are granted as purchased, and google,
    /// samsung and ios map chapter ids to store SKUs.
    /// </summary>
    public class ProjectModel
	{
		public string fileName;
		public List<string> filter = new List<string>();
		public List<string> include = new List<string>();
		public List<string> paid = new List<string>();
		public Dictionary<string, string> google = new Dictionary<string, string>();
		public Dictionary<string, string> samsung = new Dictionary<string, string>();
		public Dictionary<string, string> ios = new Dictionary<string, string>();
		public Dictionary<string, long> contentLength = new Dictionary<string, long>();
	}
}
