/*
 * Drives the for-parents features (email subscription, rate-us, the more-games list, the market
 * rating link and the daily quest) against files written under Support.ServerRoot, in a world
 * reset by Support.NewWorld. Serve writes the parents data and blocks until ForParentsHelper has
 * downloaded it. Controller builds a ForParentsController whose private fields are set by
 * reflection. LastUrl reads the newest opened URL from Host.Log, and WithStore runs code under
 * another store type. Actions behind the parent gate only go on after Support.Answer solves the
 * MathUnlocker task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AssetsCore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ParentsTests
{
	/// <summary>
	/// Written unchanged as the image field of each of the three app entries in Serve's data file.
	/// </summary>
	const string Icon = "AQABAIlQTkcNChoKAAAADUlIRFIAAAABAAAAAQgCAAAAkHdT3gAAAAxJREFUeJxj+M/AAAADAQEAyf6S7wAAAABJRU5ErkJggg==";

	/// <summary>The parents' data on the server stand-in and the helper that downloads it.</summary>
	static void Serve()
	{
		Support.StartServer();
		Support.NewWorld();
		Directory.CreateDirectory(Support.ServerRoot + "/parents");
		// Three apps: a and c carry a playMarket link and b only an appStore link, while c also
		// has an amazon value. The review links cover playMarket, samsung and appStore; the
		// rate-us and more-games assertions depend on exactly this layout.
		File.WriteAllText(Support.ServerRoot + "/parents/data.json", "{\"apps\": [" +
			"{\"image\": \"" + Icon + "\", \"playMarket\": \"http://h/store/a\"}," +
			"{\"image\": \"" + Icon + "\", \"appStore\": \"http://h/store/b\"}," +
			"{\"image\": \"" + Icon + "\", \"playMarket\": \"http://h/store/c\", \"amazon\": \"short\"}]," +
			"\"reviewLinks\": {\"playMarket\": \"http://h/rate/google\", \"samsung\": \"http://h/rate/samsung\", \"appStore\": \"short\"}}");
		// The helper is created only after the data file exists, and RunUntil waits up to 30
		// seconds of real time, so a download that never finishes fails the test here.
		var helper = new GameObject("ForParentsHelper").AddComponent<ForParentsHelper>();
		Assert.True(Support.RunUntil(() => helper.DownloadFinished));
	}

	static ForParentsController Controller(out Text email, out GameObject form)
	{
		var controller = new GameObject("ForParents").AddComponent<ForParentsController>();
		// Five objects tagged "Stars", each with an Image; they are set on no controller field, so
		// they can only be reached by tag or name.
		for (var i = 1; i <= 5; i++)
		{
			var star = new GameObject("Star" + i);
			star.tag = "Stars";
			star.AddComponent<Image>();
		}
		form = new GameObject("Form");
		email = new GameObject("Email").AddComponent<Text>();
		// Support.Set takes name/value pairs and writes the controller's fields by reflection; the
		// form starts inactive so the tests can see Subscribe show it.
		Support.Set(controller, "checkbox", new GameObject("Checkbox").AddComponent<Image>().gameObject, "emailText", email.gameObject,
			"_subscribeFormPanel", form);
		form.SetActive(false);
		return controller;
	}

	static string LastUrl()
	{
		// Substring(8) drops the 8-character "OpenURL " prefix; Last throws if no URL has been
		// opened yet.
		return Host.Log.Last(l => l.StartsWith("OpenURL ")).Substring(8);
	}

	/// <summary>
	/// The previous Store value is put back in finally, so the change ends with run even when an
	/// assertion inside it throws.
	/// </summary>
	static T WithStore<T>(StoreType store, Func<T> run)
	{
		var config = BuildConfigLoader.LoadConfiguration();
		var was = config.Store;
		config.Store = store;
		try
		{
			return run();
		}
		finally
		{
			config.Store = was;
		}
	}

	[Fact]
	public void SubscribeFormSendsEmailToServerOnce()
	{
		Serve();
		Text email;
		GameObject form;
		var controller = Controller(out email, out form);
		// Removes an earlier request so the later Contains sees only this test's email;
		// File.Delete does not throw when the file is absent.
		File.Delete(Support.ServerRoot + "/parents/subscribe");

		controller.Subscribe();
		Assert.True(form.activeSelf);
		email.text = "parent@example.com";
		// CheckAge ticks the age box, which the next test shows DoSubscribe requires.
		controller.CheckAge();
		controller.DoSubscribe();
		Assert.False(form.activeSelf);
		// The request completes asynchronously, so the test waits for the ForParentsSubscribed
		// flag before reading the file.
		Assert.True(Support.RunUntil(() => PlayerPrefs.GetInt("ForParentsSubscribed", 0) == 1));
		Assert.Contains("parent@example.com", File.ReadAllText(Support.ServerRoot + "/parents/subscribe"));

		controller.DoSubscribe();
		Assert.Contains(Host.Log, l => l.Contains("Subscriber Already Subscribed"));
	}

	[Fact]
	public void SubscribeNeedsAgeBoxAndValidEmail()
	{
		Serve();
		Text email;
		GameObject form;
		var controller = Controller(out email, out form);
		email.text = "parent@example.com";
		controller.DoSubscribe();
		// With the age box unticked, nothing containing "Subscri" is logged, so this check comes
		// before any email validation or request.
		Assert.DoesNotContain(Host.Log, l => l.Contains("Subscri"));

		controller.CheckAge();
		// Malformed addresses: no dot in the domain, a space instead of @, an empty local part,
		// and a doubled @; each must log exactly one "Not Valid" line and store no email.
		foreach (var bad in new[] { "parent@example", "parent example.com", "@example.com", "parent@@example.com" })
		{
			email.text = bad;
			controller.DoSubscribe();
		}
		Assert.Equal(4, Host.Log.Count(l => l.Contains("Subscriber Email Not Valid")));
		Assert.False(PlayerPrefs.HasKey("ForParentsSubscribeEmail"));
	}

	/// <summary>
	/// Google with 4 stars uses the data's playMarket link, while 3 stars opens the negative-review
	/// page. Amazon also gets the playMarket link, since the data has no amazon review link. iOS
	/// expects ForParentsHelper.ReviewURL rather than the data's appStore value.
	/// </summary>
	[Theory]
	[InlineData(StoreType.Google, 4, "http://h/rate/google")]
	[InlineData(StoreType.Google, 3, "negative")]
	[InlineData(StoreType.Amazon, 5, "http://h/rate/google")]
	[InlineData(StoreType.Samsung, 5, "http://h/rate/samsung")]
	[InlineData(StoreType.iOS, 5, "review")]
	public void RateUsOpensStoreLinkFromFourStarsBehindGate(StoreType store, int stars, string expected)
	{
		Serve();
		var go = new GameObject("RateUs");
		// Components added to an inactive object have their Awake deferred until activation, so
		// _stars is already set when RateUs starts.
		go.SetActive(false);
		var rate = go.AddComponent<RateUs>();
		Support.Set(rate, "_stars", Enumerable.Range(0, 5).Select(i => new GameObject("Star" + i).AddComponent<Image>().gameObject).ToList());
		go.SetActive(true);
		Host.Frame();

		// The store is read while the gate is being answered, so every step that may open the URL
		// runs inside WithStore.
		var url = WithStore(store, () =>
		{
			rate.SetStars(stars);
			rate.Activate();
			Support.Answer();
			return LastUrl();
		});
		// "negative" and "review" are markers for the helper's constants; any other value is the
		// literal URL.
		Assert.Equal(expected == "negative" ? ForParentsHelper.NegativeReviewURL : expected == "review" ? ForParentsHelper.ReviewURL : expected, url);
	}

	[Fact]
	public void MoreGamesListsAppsWithStoreLinkAndOpensOneBehindGate()
	{
		Serve();
		var go = new GameObject("MoreGames");
		var games = go.AddComponent<MoreGames>();
		var root = new GameObject("Apps");
		var title = new GameObject("Title");
		title.SetActive(false);
		var prefab = new GameObject("AppButton");
		prefab.AddComponent<Image>();
		prefab.AddComponent<DelegateProxy>();
		Host.MakePrefab(prefab);
		Support.Set(games, "_root", root, "_title", title, "_appButtonPrefab", prefab);

		// Under Amazon, only the two apps with a playMarket link are listed (b is left out), and
		// child 1 is app c, whose playMarket link opens rather than its amazon value.
		var url = WithStore(StoreType.Amazon, () =>
		{
			Host.Frame();
			Assert.Equal(2, root.transform.childCount);
			Assert.True(title.activeSelf);
			root.transform.GetChild(1).GetComponent<DelegateProxy>().Activate();
			// Pressing the button only shows the gate; the URL opens after Answer.
			Assert.DoesNotContain(Host.Log, l => l.StartsWith("OpenURL "));
			Support.Answer();
			return LastUrl();
		});
		Assert.Equal("http://h/store/c", url);
	}

	[Fact]
	public void DimensionedIconSplitsIntoWidthHeightAndPng()
	{
		// Width and height are read as little-endian ushorts and the rest is the PNG: 0x40,0x01
		// gives 0x0140 = 320, 0x20,0x00 gives 32, and 0x89,0x50 is left over.
		var parts = ForParentsHelper.DivideDimensionedPngToComponents(new byte[] { 0x40, 0x01, 0x20, 0x00, 0x89, 0x50 });
		Assert.Equal((ushort) 320, parts["width"]);
		Assert.Equal((ushort) 32, parts["height"]);
		Assert.Equal(new byte[] { 0x89, 0x50 }, parts["png"]);
	}

	/// <summary>The splash starts the marketplace load, so the session's first high rating has its URL.</summary>
	[Fact]
	public void FirstHighRatingOfTheSessionOpensTheMarketsRatingUrl()
	{
		Serve();
		Directory.CreateDirectory(Support.ServerRoot + "/market");
		// Splash starts loading market.json, and Host.Run(1) gives it a second, so Star(4) opens
		// the market's RatingUrl instead of the parents data's playMarket link.
		File.WriteAllText(Support.ServerRoot + "/market/market.json", "{\"RatingUrl\":\"http://h/rate/market\"}");
		new GameObject("Splash").AddComponent<Splash>();
		Text email;
		GameObject form;
		var controller = Controller(out email, out form);
		Host.Run(1);
		controller.Star(4);
		Assert.Equal("http://h/rate/market", LastUrl());
	}

	/// <summary>A quest window with quests of these sound names, shown (or not) on the next frame.</summary>
	static (DailyQuestControl quest, GameObject window, Text text) Quest(params string[] sounds)
	{
		// Clears DailyQuestControl's static _current by reflection so a control left by an earlier
		// test does not carry over into this one.
		typeof(DailyQuestControl).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		var quest = new GameObject("DailyQuest").AddComponent<DailyQuestControl>();
		var window = new GameObject("Window");
		window.SetActive(false);
		quest.Actor = window;
		var text = new GameObject("Text").AddComponent<Text>();
		Support.Set(quest, "_text", text, "_audio", window.AddComponent<AudioSource>(),
			"_quests", sounds.Select(s => new DailyQuest { Text = s, Sound = AudioClip.Create(s, 1, 1, 1, false) }).ToList());
		// The control decides on this first frame whether to activate the window and which text to
		// show.
		Host.Frame();
		return (quest, window, text);
	}

	/// <summary>The value that a launch stored for quest1 is what this one computes: the next day shows quest2.</summary>
	[Fact]
	public void DailyQuestOfTheNextDayDiffersFromTheOneThatAnotherLaunchClosed()
	{
		Support.NewWorld();
		// With this stored value and a last close one day ago, the control shows quest2, and Close
		// stores the value plus one.
		PlayerPrefs.SetInt("DailyQuest", -948698225);
		PlayerPrefs.SetString("DailyQuestTime", DateTime.Now.AddDays(-1).ToString());
		var (quest, _, text) = Quest("quest1", "quest2");
		Assert.Equal("quest2", text.text);
		quest.Close();
		Assert.Equal(-948698224, PlayerPrefs.GetInt("DailyQuest"));
	}

	/// <summary>
	/// Rows: last shown 25 hours ago is shown, 24 hours in the future is not, and just now is not.
	/// </summary>
	[Theory]
	[InlineData(25, true)]
	[InlineData(-24, false)]
	[InlineData(0, false)]
	public void DailyQuestShowsOnceADayAndNotWithinSixHours(int hoursSinceLast, bool shown)
	{
		Support.NewWorld();
		PlayerPrefs.SetString("DailyQuestTime", DateTime.Now.AddHours(-hoursSinceLast).ToString());
		var (quest, window, text) = Quest("a");

		// A Unity object compares equal to null once destroyed, so a control that removed itself
		// counts as not shown.
		Assert.Equal(shown, quest != null && window.activeSelf);
		if (shown)
		{
			Assert.Equal("a", text.text);
			quest.Close();
			// Close stores the current time; it is read back with DateTime.Parse in the same
			// culture and must be under a minute old.
			Assert.InRange((DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("DailyQuestTime"))).TotalMinutes, 0, 1);
		}
	}
}
