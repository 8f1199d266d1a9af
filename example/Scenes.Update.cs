/*
 * Builds the update scene. A Managers object holds the chapter, achievement and cartoon managers
 * and a Global event caller whose Click event plays a sound. An UpdateScreen on the UpdateScreen
 * object gets its status text, progress bar, info box, buttons and message table by field name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Each row pairs a status key with the Russian text shown for it; the chapter_download text
	/// carries a {0} placeholder.
	/// </summary>
	private static readonly string[,] UpdateMessages =
	{
		{ "DownloadMainPhase", "Проверяем обновления..." },
		{ "StartLoadChapters", "Проверяем выпуски..." },
		{ "PreLoadPhase", "Загружаем выпуски..." },
		{ "LoadPhaseComplete", "Выпуски загружены" },
		{ "chapter_download", "Скачивается выпуск «{0}»..." },
		{ "complete", "Готово!" },
		{ "upgrade", "Обновите приложение, чтобы получить новые выпуски" },
		{ "bad_request", "Не удалось скачать данные. Проверьте подключение к интернету" },
		{ "no_disk_space", "Недостаточно места на устройстве" },
		{ "bad_chapter_model", "Выпуск повреждён, попробуйте ещё раз" }
	};

	/// <summary>
	/// The config's main scene: the update screen with its status line, progress bar and info
	/// box, and the managers' object, which survives scene loads through its global listener
	/// (a second copy destroys itself when the screen opens again) and plays the global click.
	/// </summary>
	private static void BuildUpdate()
	{
		MainCamera();

		var managers = Obj("Managers");
		managers.AddComponent<ChapterManager>();
		managers.AddComponent<AchievementManager>();
		managers.AddComponent<CartoonManager>();
		var click = managers.AddComponent<AudioSource>();
		click.playOnAwake = false;
		// 4410 samples at 44100 Hz on one channel make a 0.1-second clip; with playOnAwake off, it
		// plays only when the Click event calls Play.
		click.clip = AudioClip.Create("click", 4410, 1, 44100, false);
		var caller = managers.AddComponent<EventCaller>();
		caller.Name = "Global";
		caller.Events = new[] { Callable("Click", click.Play) };
		managers.AddComponent<EventCallerGlobalListener>();

		var root = Obj("UpdateScreen");
		var text = Add<Text>("Status", root, 0, -2);
		var progress = Add<Image>("Progress", root, 0, -2.6f);
		progress.fillAmount = 1;

		var box = Obj("InfoBox", root);
		var window = box.AddComponent<AssetsCore.AbstractWindow>();
		var actor = Obj("Window", box);
		window.Actor = actor;
		var boxText = Add<Text>("Text", actor, 0, 0.6f);
		var reload = Obj("Reload", actor, -1.2f, -1);
		Add<Text>("Label", reload).text = "Ещё раз";
		var play = Obj("Play", actor, 1.2f, -1);
		Add<Text>("Label", play).text = "Играть";
		// Hiding the Actor keeps the info box closed until AbstractWindow.Show activates it again.
		actor.SetActive(false);

		var screen = root.AddComponent<UpdateScreen>();
		var messages = new List<UpdateScreen.LoadMessage>();
		// GetLength(0) is the row count, 10 here, so each row becomes one LoadMessage.
		for (var i = 0; i < UpdateMessages.GetLength(0); i++)
		{
			messages.Add(new UpdateScreen.LoadMessage { Status = UpdateMessages[i, 0], Message = UpdateMessages[i, 1] });
		}
		Program.Set(screen, "Messages", messages);
		Program.Set(screen, "_progressDisplay", progress);
		Program.Set(screen, "_infoBox", window);
		Program.Set(screen, "_inboxText", boxText);
		Program.Set(screen, "_text", text);
		Program.Set(screen, "_playButton", play);
		Program.Set(screen, "_reloadButton", reload);
		Program.Set(screen, "_mainScene", "GameMap");
	}
}
