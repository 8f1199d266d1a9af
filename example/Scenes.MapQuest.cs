using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The daily quest window of the map: its text and sound, from one of the quests; Close is its button.
	/// </summary>
	private static void BuildMapQuest(GameObject root)
	{
		var quest = Obj("DailyQuest", root, 0, 1);
		var window = Obj("Window", quest);
		var control = quest.AddComponent<DailyQuestControl>();
		control.Actor = window;
		Program.Set(control, "_text", Add<Text>("Text", window));
		Program.Set(control, "_audio", window.AddComponent<AudioSource>());
		var quests = new List<DailyQuest>();
		foreach (var q in new[] { "Найди все звёздочки на карте", "Собери пазл с паровозиком", "Нарисуй солнышко" })
		{
			quests.Add(new DailyQuest { Text = q, Sound = AudioClip.Create("quest" + quests.Count, 88200, 1, 44100, false) });
		}
		Program.Set(control, "_quests", quests);
		window.SetActive(false);
	}
}
