/*
 * Builds the rewards panel under the map root and keeps it hidden. The panel's first child is a
 * help animation that plays "Help" when enabled. A Helper with a voice clip and its own animator
 * uses that animation as its AnimatedHelp and hides the animator's object once passed. An
 * AchievementPart gets a reward page prefab and a PageScroll, and it reloads whenever the panel is
 * activated. RewardPage builds the prefab: a cup, three gifts with thumbnails, three episode
 * badges, a locker with a price, and two materials. Each of these elements is made by Badge.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// "GameMap/RewardPanel" (hidden; its button's `call` is SetActive True): AchievementPart over a PageScroll,
	/// reloaded on enable, one Rewards page per chapter with a map; a Helper with its sound, its character and the
	/// animated help (child 0, which the panel hides on close). Progress is cleared through "GameMap/ClearData".
	/// </summary>
	private static void BuildMapRewards(GameObject root)
	{
		var panel = Obj("RewardPanel", root);
		// Creating this first makes it child 0 of the panel.
		var help = Obj("HelpAnim", panel, 3, 2);
		var helpAnimator = help.AddComponent<Animator>();
		Program.Set(help.AddComponent<EnableStateSensor>(), "_onEnable", Ev(() => helpAnimator.Play("Help")));
		// The help starts inactive, so "Help" plays only when it is activated.
		help.SetActive(false);

		var helper = Add<Helper>("Helper", panel, 4, 2);
		helper.Name = "rewards_help";
		var voice = helper.gameObject.AddComponent<AudioSource>();
		voice.playOnAwake = false;
		// 88200 samples at 44100 Hz on one channel give a two-second clip.
		voice.clip = AudioClip.Create("rewards_help", 88200, 1, 44100, false);
		helper.arcady = Add<Animator>("Arcady", helper.gameObject);
		helper.AnimatedHelp = helpAnimator;
		// Passing the help hides only the "Arcady" child, not the Helper.
		helper.OnPassed.AddListener(() => helper.arcady.gameObject.SetActive(false));

		var scroll = Obj("Scroll", panel).AddComponent<PageScroll>();
		scroll.Pages = new List<PageScroll.Page>();
		scroll.MaxSpeed = 3;
		var part = panel.AddComponent<AchievementPart>();
		Program.Set(part, "_pagePrefab", RewardPage());
		Program.Set(part, "_scroll", scroll);
		// Reload runs on every activation, and the panel starts inactive below.
		Program.Set(panel.AddComponent<EnableStateSensor>(), "_onEnable", Ev(part.Reload));
		panel.SetActive(false);
	}

	private static GameObject RewardPage()
	{
		var page = Obj("RewardPage");
		page.tag = "Page";
		page.AddComponent<BoxCollider>().size = new Vector3(7, 5, 1);
		page.AddComponent<Animator>();
		var rewards = page.AddComponent<Rewards>();
		Program.Set(rewards, "_back", Add<SpriteRenderer>("Back", page));
		Program.Set(rewards, "_cup", Badge("cup", page, 0, 1));
		var gifts = new List<SpriteRenderer>();
		var episodes = new List<SpriteRenderer>();
		for (var i = 0; i < 3; i++)
		{
			// Gifts are named "1", "2" and "3", at x -2, 0 and 2. Each is marked as a gift and
			// carries a "thumbnail" child.
			var gift = Badge((i + 1).ToString(), page, -2 + i * 2, -0.5f);
			gift.GetComponent<Reward>().Gift = true;
			Add<SpriteRenderer>("thumbnail", gift.gameObject);
			gifts.Add(gift);
			// Each episode list entry is the inner "Badge" renderer, not its "EpisodeN" holder.
			// The holders sit at x -1, 0 and 1.
			episodes.Add(Badge("Badge", Obj("Episode" + (i + 1), page, -1 + i, -1.8f), 0, 0));
		}
		Program.Set(rewards, "_gifts", gifts);
		Program.Set(rewards, "_episodes", episodes);
		var locker = Obj("Locker", page, 0, -1);
		locker.AddComponent<TextMesh>().text = "Locked";
		var price = Obj("Price", locker);
		price.AddComponent<MeshRenderer>();
		Add<TextMesh>("Text", price);
		price.AddComponent<ChapterPrice>();
		Program.Set(rewards, "_locker", locker);
		Program.Set(rewards, "_inactiveMaterial", new Material(Shader.Find("Sprites/Default")) { name = "Inactive" });
		// Both materials use the same shader and differ only in name.
		Program.Set(rewards, "_defaultMaterial", new Material(Shader.Find("Sprites/Default")) { name = "Default" });
		Host.MakePrefab(page);
		return page;
	}

	private static SpriteRenderer Badge(string name, GameObject parent, float x, float y)
	{
		// A badge is a renderer with a Reward and a collider.
		var sprite = Add<SpriteRenderer>(name, parent, x, y);
		sprite.gameObject.AddComponent<Reward>();
		sprite.gameObject.AddComponent<BoxCollider>();
		return sprite;
	}
}
