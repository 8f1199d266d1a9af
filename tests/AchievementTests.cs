/*
 * Tests AchievementManager end to end against real files. Load builds a world (or reopens an
 * existing data folder), writes chapter c1's model and media, ends the load phase and waits for
 * all five entries. The tests then call Action and Complete and read back the JSON file that Saved
 * returns. Progress lives in AchievementManager's statics, so each test begins with Load; a second
 * Load given a folder keeps the saved progress instead of clearing it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// AchievementManager loading a chapter's achievements with their pictures and sounds, counting actions,
/// completing and saving; ClearData clearing.
/// </summary>
public class AchievementTests
{
	/// <summary>
	/// Only gift has a thumbnail file holding these bytes; the test expects width 2 for gift and
	/// width 1 for plain, which has none.
	/// </summary>
	static readonly byte[] Png2 = System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR42mMwMjoBRAwQCgAehgSxtGUBJwAAAABJRU5ErkJggg==");
	/// <summary>
	/// 416 bytes in four 104-byte runs, each opening with 0xFF 0xFB 0x10 and the rest zero; the
	/// tests only check that cup.mp3 yields a clip named "cup".
	/// </summary>
	static readonly byte[] Mp3 = Enumerable.Range(0, 416).Select(i => (byte) (i % 104 == 0 ? 0xFF : i % 104 == 1 ? 0xFB : i % 104 == 2 ? 0x10 : 0)).ToArray();

	/// <summary>
	/// Five entries: ep appears twice (actions g1 and g3), gift needs its action twice (value 2),
	/// and plain has no action but names its own image.
	/// </summary>
	const string Model = "{\"id\":\"cup\",\"type\":\"cup\",\"action\":\"g1\"},{\"id\":\"gift\",\"type\":\"gift\",\"action\":\"g2\",\"value\":2}," +
		"{\"id\":\"plain\",\"type\":\"gift\",\"image\":\"p.png\"},{\"id\":\"ep\",\"type\":\"episode\",\"action\":\"g1\"},{\"id\":\"ep\",\"type\":\"episode\",\"action\":\"g3\"}";

	/// <summary>The managers on one object (as the update scene holds them), a chapter "c1" with the model's achievements
	/// and their files in the data folder, then the load phase's end; progress left by other tests is cleared in a new world.</summary>
	static void Load(string data = null)
	{
		var fresh = data == null;
		if (fresh)
		{
			data = Support.NewWorld() + "/data";
		}
		else
		{
			// Reopening an existing folder resets the host without a new world, so the saved data
			// file survives into the reload.
			Host.Reset();
			Host.SetPaths(data, data, data);
		}
		// Chapters is static and would still hold the previous test's entries.
		ChapterManager.Chapters.Clear();
		var go = new GameObject("Managers");
		go.AddComponent<ChapterManager>();
		go.AddComponent<AchievementManager>();
		var dir = ChapterManager.DownloadPath + "/c1/achievements/";
		Directory.CreateDirectory(dir);
		File.WriteAllText(dir + "../Model.json", "{\"id\":\"c1\",\"games\":[],\"achievements\":[" + Model + "]}");
		foreach (var file in new[] { "cup.png", "gift.png", "p.png", "ep.png" })
		{
			File.WriteAllBytes(dir + file, Support.Png);
		}
		File.WriteAllBytes(dir + "gift.png.thumbnail", Png2);
		File.WriteAllBytes(dir + "cup.mp3", Mp3);
		ChapterManager.Chapters.Add(new Chapter { id = "c1", map = "m1", path = ChapterManager.DownloadPath + "/c1" });
		// This chapter's folder is never created; the count of five below shows it adds no
		// achievements.
		ChapterManager.Chapters.Add(new Chapter { id = "k", path = ChapterManager.DownloadPath + "/none" });
		ChapterManager.OnLoadPhaseComplete();
		// Both ep entries are counted, so entries with the same id are kept side by side.
		Assert.True(Support.RunUntil(() => AchievementManager.Achievements.Count == 5));
		if (fresh)
		{
			AchievementManager.CleanData();
		}
	}

	/// <summary>
	/// For a duplicated id such as ep, this reads the first entry only.
	/// </summary>
	static bool Done(string id)
	{
		return AchievementManager.Achievements.First(a => a.id == id).complete;
	}

	static string Saved()
	{
		return File.ReadAllText(AchievementManager.Dir + "data");
	}

	[Fact]
	public void LoadedAchievementCompletesOnItsActionAndIsReloadedFromTheSavedFile()
	{
		Load();
		var cup = AchievementManager.FindTypeById("cup");
		Assert.Equal("cup", cup.Clip.name);
		Assert.Null(AchievementManager.FindTypeById("ep").Clip);
		Assert.Equal(2, AchievementManager.FindTypeById("gift").Texture.width);
		Assert.Equal(1, AchievementManager.FindTypeById("plain").Texture.width);
		// The model's image field replaces the id-based name, so plain points at p.png.
		Assert.EndsWith("/achievements/p.png", AchievementManager.FindTypeById("plain").TextureUrl);
		Assert.Equal(new[] { "cup", "ep", "ep", "gift", "plain" }, AchievementManager.Get(ChapterManager.Chapters[0]).Select(t => t.Id).OrderBy(x => x));
		Assert.False(Done("cup"));

		AchievementManager.Action("g1");
		Assert.True(Done("cup"));
		Assert.Contains("\"cup\"", Saved());

		// The parent of the achievements folder serves as the data path, so the reload reads the
		// file written by the Action above.
		Load(Path.GetDirectoryName(AchievementManager.Dir.TrimEnd('/')));
		Assert.True(Done("cup") && !Done("gift"));
		Assert.True(AchievementManager.IsComplete("cup"));

		// The data is cleared through the ClearData component, the same call the app's own object
		// makes.
		new GameObject("Clear").AddComponent<ClearData>().CleanAchivementsData();
		Assert.False(Done("cup") || AchievementManager.IsComplete("cup"));
		Assert.DoesNotContain("\"cup\"", Saved());
	}

	[Fact]
	public void ActionsCountUpToTheValueAndCompleteIdsAreSavedAndListedOnce()
	{
		Load();
		AchievementManager.Action("g2");
		Assert.False(Done("gift"));
		// hint matches no model entry. Calling it twice, then checking the file, shows that
		// Complete alone does not write the file.
		AchievementManager.Complete("hint");
		AchievementManager.Complete("hint");
		Assert.DoesNotContain("hint", Saved());

		// The second g2 reaches the value of 2 and completes gift.
		AchievementManager.Action("g2");
		Assert.True(Done("gift"));
		AchievementManager.Action("g1");
		var data = LitJson.JsonMapper.ToObject(Saved());
		Assert.Equal(2, (int) data["score"]["g2"]);
		// The saved list holds hint, which the later Action wrote out, and ep only once.
		Assert.Equal(new[] { "cup", "ep", "gift", "hint" }, data["complete"].Cast<LitJson.JsonData>().Select(j => (string) j).OrderBy(x => x));
		AchievementManager.Action("g3");
		// GetComplete lists only model entries (no hint), and ep once even after both of its
		// actions have run.
		Assert.Equal(new[] { "cup", "ep", "gift" }, AchievementManager.GetComplete().Select(t => t.Id).OrderBy(x => x));
	}
}
