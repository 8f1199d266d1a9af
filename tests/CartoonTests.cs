/*
 * Tests CartoonManager against chapters written to disk and a local server. Load builds a world,
 * writes each chapter's video folder and games JSON, and marks chapters not downloaded by giving
 * them an archive URL. It then ends the load phase and waits for CartoonManager.OnLoad. The tests
 * then play cartoons, where a file comes from disk and the rest go through the server's
 * cartoon/<id>.json answer, and request thumbnails to watch the cache.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// CartoonManager's list built from the chapters' models when the load phase completes, playback from a file or
/// the streaming service, and the thumbnail cache.
/// </summary>
public class CartoonTests
{
	/// <summary>The managers, the chapters (id, downloaded, video files on disk, games JSON), then the load phase's end; returns the
	/// chapters' folders.</summary>
	static string[] Load(params (string id, bool downloaded, string videos, string games)[] chapters)
	{
		Support.NewWorld();
		Support.StartServer();
		ChapterManager.Chapters.Clear();
		var go = new GameObject("Managers");
		go.AddComponent<ChapterManager>();
		go.AddComponent<CartoonManager>();
		var paths = chapters.Select(c =>
		{
			var path = ChapterManager.DownloadPath + "/" + c.id;
			Directory.CreateDirectory(path + "/video");
			foreach (var video in c.videos.Split(' ', StringSplitOptions.RemoveEmptyEntries))
			{
				File.WriteAllText(path + "/video/" + video, "movie");
			}
			File.WriteAllText(path + "/Model.json", "{\"id\":\"" + c.id + "\",\"games\":[" + c.games + "],\"achievements\":[]}");
			// A null url marks the chapter as downloaded. The others get an archive URL, which
			// sends their cartoons to the streaming service.
			ChapterManager.Chapters.Add(new Chapter { id = c.id, path = path, url = c.downloaded ? null : "http://127.0.0.1:1/" + c.id + ".zip" });
			return path;
		}).ToArray();
		var loaded = false;
		// The handler is attached before the load phase ends, so the OnLoad event cannot be
		// missed.
		CartoonManager.OnLoad += () => loaded = true;
		ChapterManager.OnLoadPhaseComplete();
		Assert.True(Support.RunUntil(() => loaded));
		return paths;
	}

	static string Cartoon(string id, string extra = "")
	{
		// Every name is "N" plus the id, e.g. Cartoon("f1") gives
		// {"id":"f1","type":"cartoon","name":"Nf1"}.
		return "{\"id\":\"" + id + "\",\"type\":\"cartoon\",\"name\":\"N" + id + "\"" + extra + "}";
	}

	[Fact]
	public void LoadedCartoonPlaysItsFileOrTheStreamingAnswerAndNothingOnAnError()
	{
		Directory.CreateDirectory(Support.ServerRoot + "/cartoon");
		// s1 answers status 200 with a URL, and s2 answers status 404. s3 gets no file, so its
		// request fails outright.
		File.WriteAllText(Support.ServerRoot + "/cartoon/s1.json", "{\"status\":200,\"data\":\"http://cdn/s1.mp4\"}");
		File.WriteAllText(Support.ServerRoot + "/cartoon/s2.json", "{\"status\":404,\"data\":\"http://cdn/s2.mp4\"}");
		// f1 has a file in downloaded chapter d, while s1 in the same chapter has none, so s1 must
		// stream like s2 and s3 in chapter n.
		var paths = Load(("d", true, "f1.mp4", Cartoon("f1") + "," + Cartoon("s1")), ("n", false, "", Cartoon("s2") + "," + Cartoon("s3")));
		var played = new System.Collections.Generic.List<string>();
		Assert.Equal(new[] { "f1", "s1", "s2", "s3" }, CartoonManager.Cartoons.Select(c => c.id));

		CartoonManager.Play(CartoonManager.Cartoons[0], () => played.Add("f1"));
		CartoonManager.Play(CartoonManager.Cartoons[2], () => played.Add("s2"));
		CartoonManager.Play(CartoonManager.Cartoons[3], () => played.Add("s3"));
		CartoonManager.Play(CartoonManager.Cartoons[1], () => played.Add("s1"));
		// The test waits for the only remote cartoon that should succeed, then runs half a second
		// more so that any late callback from s2 or s3 would still show up.
		Assert.True(Support.RunUntil(() => played.Contains("s1")));
		Host.Run(0.5f);

		Assert.Equal(new[] { "f1", "s1" }, played.OrderBy(x => x));
		var movies = Host.Log.Where(l => l.StartsWith("PlayFullScreenMovie ")).OrderBy(x => x).ToList();
		Assert.Equal(new[] { "PlayFullScreenMovie file://" + paths[0] + "/video/f1.mp4", "PlayFullScreenMovie http://cdn/s1.mp4" }, movies);
	}

	[Fact]
	public void OnlyCartoonGamesAreNumberedAcrossChaptersWithDefaultUrlAndImage()
	{
		// The puzzle and memory games are skipped. a2 names its own video and image, and a1 and b1
		// get the default names.
		var paths = Load(("a", true, "a1.mp4 x.mp4", Cartoon("a1") + ",{\"id\":\"p\",\"type\":\"puzzle\"}," + Cartoon("a2", ",\"url\":\"x.mp4\",\"image\":\"x.jpg\"")),
			("b", false, "", "{\"id\":\"m\",\"type\":\"memory\"}," + Cartoon("b1")));

		var list = CartoonManager.Cartoons;
		Assert.Equal(new[] { "a1", "a2", "b1" }, list.Select(c => c.id));
		// Numbers run on across chapters (a1=1, a2=2, b1=3) and ignore the games that are not
		// cartoons.
		Assert.Equal(new[] { "1", "2", "3" }, list.Select(c => c.number));
		Assert.Equal("file://" + paths[0] + "/video/a1.mp4", list[0].url);
		// By default the image is the cartoon's id with .png in the chapter's video folder.
		Assert.Equal("file://" + paths[0] + "/video/a1.png", list[0].image);
		Assert.Equal("file://" + paths[0] + "/video/x.mp4", list[1].Url);
		Assert.Equal("file://" + paths[0] + "/video/x.jpg", list[1].image);
		// b1 sits in a chapter that is not downloaded, so its Url points at the local server's
		// cartoon JSON rather than a file.
		Assert.EndsWith("/cartoon/b1.json", list[2].Url);
		Assert.StartsWith("http://127.0.0.1:", list[2].Url);
	}

	[Fact]
	public void ThumbnailsAreDownloadedOnceAndServedFromACacheOfAtMostSixteen()
	{
		var games = string.Join(",", Enumerable.Range(0, 18).Select(i => Cartoon("c" + i)));
		var paths = Load(("a", true, "", games));
		for (var i = 0; i < 18; i++)
		{
			// The thumbnails are written only after the load, so they are read when requested, not
			// while the list is built.
			File.WriteAllBytes(paths[0] + "/video/c" + i + ".png", Support.Png);
		}
		var loaded = 0;
		// OnLoadImage is a private static callback, set through reflection to count every
		// thumbnail delivered.
		var field = typeof(CartoonManager).GetField("OnLoadImage", BindingFlags.NonPublic | BindingFlags.Static);
		field.SetValue(null, (Action<Cartoon, Texture2D>) ((c, t) => loaded++));
		// c0 is requested and given a frame before the loop asks for it again with the other 17.
		// The count of exactly 18 then shows that no cartoon was delivered twice.
		CartoonManager.LoadImage(CartoonManager.Cartoons[0]);
		Host.Frame();
		foreach (var cartoon in CartoonManager.Cartoons)
		{
			CartoonManager.LoadImage(cartoon);
		}
		Assert.True(Support.RunUntil(() => loaded >= 18));
		// The extra half second lets any duplicate delivery arrive before the count is checked.
		Host.Run(0.5f);
		Assert.Equal(18, loaded);

		// 18 thumbnails were loaded, but only 16 stay in the cache.
		Assert.Equal(16, CartoonManager.Cartoons.Count(c => CartoonManager.Image(c) != null));
	}
}
