using AssetsCore;

namespace Assets.Scripts
{
	/// <summary>
	/// What a chapter's purchase check opens: the buy window, or the update screen to download a bought chapter.
	/// </summary>
	public static class PurchaseWindowController
	{
		/// <summary>
		/// Not purchased: the buy window. Purchased but not downloaded or outdated: flags the chapter and goes back to
		/// the update screen, whose MainPhase downloads it.
		/// </summary>
		public static void Show(Chapter chapter, bool purchased)
		{
			if (!purchased)
			{
				PurchaseControl.Show(chapter);
				return;
			}

			ChapterManager.Update(chapter);
			SceneManager.Load(SceneManager.MainSceneName);
		}

		/// <summary>
		/// Removes the chapter's downloaded media.
		/// </summary>
		public static void Delete(Chapter chapter)
		{
			ChapterManager.Delete(chapter);
		}
	}
}
