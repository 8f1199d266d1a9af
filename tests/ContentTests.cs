/*
 * Tests ChapterManager and the update screen against bundled archives and a local server.
 * NewManager resets ChapterManager's private statics through reflection, writes the bundled
 * main.zip (content lists and paid models) and chapters.zip (in1), and puts p3's archive on the
 * server, none for p4 and a broken one for p5. Download starts a pass and waits for the OnStatus
 * value, where null means success. Tests chain passes to move from unpack to download to update,
 * and read metadata.json and the marker files to see what was kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zip;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The update screen unpacks, downloads and loads chapters; the rules of unpack, download and delete.
/// Content: in1 bundled (included), p3/p4/p5 paid; the server has p3's archive, none for p4, a broken one for p5.
/// </summary>
public class ContentTests
{
	/// <summary>
	/// The server folder the chapter archives are fetched from, one &lt;id&gt;.zip per chapter.
	/// </summary>
	static readonly string Chapters = Path.Combine(Support.ServerRoot, "zenrivia/kids/1.0/chapters");

	static string Model(string id, int order)
	{
		// order decides the sort: p4=1, in1=2, p3=3, p5=4 in the bundled content.
		return "{\"id\":\"" + id + "\",\"alias\":\"" + id + "\",\"map\":\"m\",\"name\":\"" + id + "\",\"order\":" + order + ",\"games\":[],\"achievements\":[]}";
	}

	/// <summary>Pairs of entry name and text; a null text is a PNG.</summary>
	static void Zip(string file, params string[] entries)
	{
		using (var zip = new ZipFile())
		{
			// Entries come in name/text pairs, so i steps by two. An odd count would read past the
			// end.
			for (var i = 0; i < entries.Length; i += 2)
			{
				zip.AddEntry(entries[i], entries[i + 1] == null ? Support.Png : Encoding.UTF8.GetBytes(entries[i + 1]));
			}
			zip.Save(file);
		}
	}

	/// <summary>p3's archive on the server.</summary>
	static void ServerP3(int order, string movie)
	{
		// It holds media of each kind (background, video, achievement sound, puzzle image) next to
		// the images, so FreeMemory can be checked on what it deletes and keeps.
		Zip(Chapters + "/p3.zip", "Model.json", Model("p3", order), "image.png", null, "background.png", null, "video/c.mp4", movie,
			"video/c.png", null, "achievements/a.mp3", "mp3", "achievements/a.png", null, "puzzle/1.png", null);
	}

	static ChapterManager NewManager()
	{
		var dir = Support.NewWorld();
		Support.StartServer();
		// _metadata and _updateChapters are private statics that would carry over between tests.
		// The metadata is replaced with a fresh instance made through its non-public constructor.
		var flags = BindingFlags.NonPublic | BindingFlags.Static;
		var meta = typeof(ChapterManager).GetField("_metadata", flags);
		meta.SetValue(null, Activator.CreateInstance(meta.FieldType, true));
		((List<string>) typeof(ChapterManager).GetField("_updateChapters", flags).GetValue(null)).Clear();
		ChapterManager.Chapters.Clear();
		// in1 is bundled and the three p chapters are paid, each mapped to a Google SKU. Their
		// models and images come in main.zip, while in1's full content comes separately in
		// chapters.zip.
		Zip(dir + "/content/main.zip", "Model.json", "{\"include\":[\"in1\"],\"paid\":[\"p3\",\"p4\",\"p5\"],\"google\":{\"p3\":\"sku.p3\",\"p4\":\"sku.p4\",\"p5\":\"sku.p5\"}}",
			"p3/Model.json", Model("p3", 3), "p3/image.png", null, "p4/Model.json", Model("p4", 1), "p4/image.png", null,
			"p5/Model.json", Model("p5", 4), "p5/image.png", null);
		Zip(dir + "/content/chapters.zip", "in1/Model.json", Model("in1", 2), "in1/image.png", null, "in1/background.png", null);
		Directory.CreateDirectory(Chapters);
		ServerP3(3, "movie");
		// The server must have no p4 archive, even if an earlier test left one.
		File.Delete(Chapters + "/p4.zip");
		// A file that is not a zip, so p5's download arrives but cannot be unpacked.
		File.WriteAllText(Chapters + "/p5.zip", "not a zip");
		var go = new GameObject("Managers");
		// Keeps the manager alive when the GameMap scene loads.
		UnityEngine.Object.DontDestroyOnLoad(go);
		return go.AddComponent<ChapterManager>();
	}

	static string Download(ChapterManager manager)
	{
		// "pending" is a sentinel. OnStatus reports null on success, so the wait ends on any
		// reported value, null included.
		string status = "pending";
		Action<string> done = s => status = s;
		ChapterManager.OnStatus += done;
		manager.Download();
		// The timeout result is not checked; on a timeout the sentinel "pending" is returned and
		// fails the caller's Assert.Null.
		Support.RunUntil(() => status != "pending");
		ChapterManager.OnStatus -= done;
		return status;
	}

	/// <summary>The update screen as the example's scene holds it.</summary>
	static (Text text, Text box, GameObject window, GameObject reload) BuildUpdateScreen()
	{
		var root = new GameObject("UpdateScreen");
		var screen = root.AddComponent<UpdateScreen>();
		var window = new GameObject("Window");
		// The window starts hidden; it becomes active only when the screen opens the info box.
		window.SetActive(false);
		root.AddComponent<AssetsCore.AbstractWindow>().Actor = window;
		var ui = (new GameObject("Status").AddComponent<Text>(), window.AddComponent<Text>(), window, new GameObject("Reload"));
		// Each message is its status plus "!", so the asserts can tell shown messages apart from
		// raw statuses.
		var fields = new object[] { "Messages", new[] { "complete", "upgrade", "bad_request" }.Select(s => new UpdateScreen.LoadMessage { Status = s, Message = s + "!" }).ToList(),
			"_progressDisplay", new GameObject("Progress").AddComponent<Image>(), "_infoBox", root.GetComponent<AssetsCore.AbstractWindow>(),
			"_inboxText", ui.Item2, "_text", ui.Item1, "_playButton", new GameObject("Play"), "_reloadButton", ui.Item4 };
		// The private fields are set by reflection in name/value pairs, the way the scene would
		// assign them.
		Support.Set(screen, fields);
		return ui;
	}

	[Fact]
	public void UpdateScreenUnpacksLoadsSortedChaptersRegistersPushAndOpensMap()
	{
		NewManager();
		Host.RegisterScene("GameMap", () => { });
		var loaded = new List<string>();
		string[] skus = null;
		Action<Chapter> onLoad = c => loaded.Add(c.id);
		Action onComplete = () => skus = UnityEngine.Object.FindObjectOfType<SmartIAPAgent>().nonconsumableProductSkus;
		ChapterManager.OnLoadChapter += onLoad;
		ChapterManager.OnLoadPhaseComplete += onComplete;
		BuildUpdateScreen();
		// The test waits both for the map scene and for the push registration log, since
		// registration can finish after the scene change.
		var ok = Support.RunUntil(() => Application.loadedLevelName == "GameMap" && Host.Log.Contains("Push Push Push..."));
		ChapterManager.OnLoadChapter -= onLoad;
		ChapterManager.OnLoadPhaseComplete -= onComplete;

		Assert.True(ok);
		// Sorted by order: p4(1), in1(2), p3(3), p5(4). All four load even though p4 and p5 have
		// no usable archive.
		Assert.Equal(new[] { "p4", "in1", "p3", "p5" }, ChapterManager.Chapters.Select(c => c.id));
		Assert.Equal(4, loaded.Count);
		// The SKUs are read when the load phase completes, and the three paid ones are present
		// among the agent's products.
		Assert.Equal(new[] { "sku.p3", "sku.p4", "sku.p5" }, skus.Where(s => s.StartsWith("sku.")).OrderBy(s => s));
		var config = BuildConfigLoader.LoadConfiguration();
		// Both unpack markers hold the build's version followed by its version code.
		Assert.All(new[] { "main", "chapters" }, tag => Assert.Equal(config.Version + config.VersionCode, File.ReadAllText(ChapterManager.DownloadPath + "/" + tag)));
		Assert.Contains("Warning: complete", Host.Log);
		// The registration id has reached the server's push/register file.
		Assert.Contains(RESTfulServerConnector.registrationId, File.ReadAllText(Support.ServerRoot + "/push/register"));
	}

	[Fact]
	public void BoughtChapterIsFlaggedDownloadedWithItsETagAndA304LeavesFiles()
	{
		var manager = NewManager();
		// The first pass succeeds without buying p3 and stays in the main scene.
		Assert.Null(Download(manager));
		var p3 = ChapterManager.Chapters.Find(c => c.id == "p3");
		Assert.False(ChapterManager.CheckPurchased(p3));
		Assert.Equal(AssetsCore.SceneManager.MainSceneName, AssetsCore.SceneManager.LastLevel);

		Assert.Null(Download(manager));
		p3 = ChapterManager.Chapters.Find(c => c.id == "p3");
		Assert.True(ChapterManager.IsDownload(p3));
		// The server's ETag is expected to be the lowercase hex SHA-1 of the archive, and it is
		// stored in metadata.json.
		var etag = Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(Chapters + "/p3.zip"))).ToLowerInvariant();
		Assert.Contains(etag, File.ReadAllText(ChapterManager.DownloadPath + "/metadata.json"));
		var background = p3.path + "/background.png";
		File.WriteAllText(background, "local");
		// The chapter is flagged for update. The server then answers 304 for the stored ETag, so
		// the locally edited file is left as it is.
		ChapterManager.Update(p3);
		Assert.Null(Download(manager));
		Assert.Equal("local", File.ReadAllText(background));
	}

	/// <summary>With the server sending 250 bytes a second, a replaced archive is still arriving after the
	/// check's two seconds, so it is flagged; opening the chapter downloads it again.</summary>
	[Fact]
	public void ChangedArchiveStillArrivingAfterTwoSecondsIsFlaggedAndDownloadedAgain()
	{
		var manager = NewManager();
		Download(manager);
		// A bare Chapter with only an id is enough to flag p3.
		ChapterManager.Update(new Chapter { id = "p3" });
		Assert.Null(Download(manager));
		// While the archive is unchanged, the check logs 304 Not Modified as an error.
		Assert.True(Support.RunUntil(() => Host.Log.Contains("Error: Check Update Error: 304 Not Modified")));
		ServerP3(7, "new movie");
		// The server is throttled to 250 bytes a second; the finally block restores it so later
		// tests get full speed.
		Program.Rate = 250;
		try
		{
			Assert.Null(Download(manager));
			// The replaced archive is still arriving when the check gives up, so p3 is flagged for
			// update instead of being replaced on this pass.
			Assert.True(Support.RunUntil(() => ChapterManager.Chapters.Find(c => c.id == "p3").update));
			Assert.Contains(Host.Log, l => l.StartsWith("Update: ") && l.Contains("/p3.zip"));
		}
		finally
		{
			Program.Rate = 0;
		}

		// Once flagged, p3 no longer counts as purchased.
		Assert.False(ChapterManager.CheckPurchased(ChapterManager.Chapters.Find(c => c.id == "p3")));
		Assert.Null(Download(manager));
		// The next pass downloads the new archive, so its order 7 and its new ETag are in place.
		Assert.Equal(7, ChapterManager.Chapters.Find(c => c.id == "p3").order);
		var etag = Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(Chapters + "/p3.zip"))).ToLowerInvariant();
		Assert.Contains(etag, File.ReadAllText(ChapterManager.DownloadPath + "/metadata.json"));
	}

	[Theory]
	[InlineData("p4", "upgrade!", "upgrade!", false)]
	[InlineData("p5", null, "bad_request!", true)]
	public void FailedDownloadShowsTheInfoBoxAndLocksPlay(string id, string text, string box, bool reload)
	{
		var manager = NewManager();
		Host.RegisterScene("GameMap", () => { });
		Assert.Null(Download(manager));
		// Flagging the chapter makes the update screen's pass fetch it and fail.
		ChapterManager.Update(new Chapter { id = id });
		var ui = BuildUpdateScreen();
		Assert.True(Support.RunUntil(() => ui.window.activeSelf));
		// One more second confirms that the screen never moves on to GameMap after the failure.
		Host.Run(1);

		Assert.NotEqual("GameMap", Application.loadedLevelName);
		Assert.Equal(text, ui.text.text);
		Assert.Equal(box, ui.box.text);
		Assert.Equal(reload, ui.reload.activeSelf);
	}

	[Fact]
	public void FreeMemoryDeletesDownloadedMediaKeepingModelAndImages()
	{
		var manager = NewManager();
		Download(manager);
		ChapterManager.Update(new Chapter { id = "p3" });
		Assert.Null(Download(manager));
		var p3 = ChapterManager.Chapters.Find(c => c.id == "p3");

		// FreeMemory deletes the downloaded media but keeps the model and images.
		new GameObject("ClearData").AddComponent<ClearData>().FreeMemory();
		Assert.False(ChapterManager.IsDownload(p3));
		var left = Directory.GetFiles(p3.path, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(p3.path, f)).OrderBy(f => f, StringComparer.Ordinal);
		// background.png, c.mp4, a.mp3 and puzzle/1.png are gone; the model and the three images
		// remain.
		Assert.Equal(new[] { "Model.json", "achievements/a.png", "image.png", "video/c.png" }, left);
		// Every ETag entry is dropped, so the next check downloads again.
		Assert.Equal("{\"Data\":{}}", File.ReadAllText(ChapterManager.DownloadPath + "/metadata.json"));
		// in1 is bundled, not downloaded, so its background survives.
		Assert.True(File.Exists(ChapterManager.DownloadPath + "/in1/background.png"));
	}

	[Fact]
	public void UnpackMarkerSkipsTheUnpackUntilTheBuildChanges()
	{
		var manager = NewManager();
		Download(manager);
		// The unpacked model is edited by hand; a skipped unpack keeps this edit (order 9).
		File.WriteAllText(ChapterManager.DownloadPath + "/in1/Model.json", Model("in1", 9));
		Download(manager);
		Assert.Equal(9, ChapterManager.Chapters.Find(c => c.id == "in1").order);
		// A marker that differs from the build forces a new unpack, which restores order 2 from
		// chapters.zip.
		File.WriteAllText(ChapterManager.DownloadPath + "/chapters", "0.9");
		Download(manager);
		Assert.Equal(2, ChapterManager.Chapters.Find(c => c.id == "in1").order);
	}

	[Theory]
	[InlineData("season1/Model.json", true)]
	[InlineData("../x.txt", false)]
	[InlineData("../chapters2/y.png", false)]
	public void IsInsideFolderRejectsEntriesLeavingTheFolder(string entry, bool inside)
	{
		var method = typeof(ChapterManager).GetMethod("IsInsideFolder", BindingFlags.NonPublic | BindingFlags.Static);
		Assert.Equal(inside, (bool) method.Invoke(null, new object[] { "/d/chapters", entry }));
	}
}
