/*
 * Shows download progress and status while ChapterManager fetches content, then loads the main
 * scene. Awake subscribes to ChapterManager's static events, and Start registers for push
 * notifications and calls Download after 0.1 s. Phase events and status strings pass through
 * Complete. An empty status means finished and calls Play, unless an error info box has set _lock.
 * Restart clears the lock and downloads again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

	public class UpdateScreen : MonoBehaviour {
		[SerializeField]
		private List<LoadMessage> Messages = new List<LoadMessage>();
		[SerializeField]
		private Image _progressDisplay;
		[SerializeField]
		private AssetsCore.AbstractWindow _infoBox;
		[SerializeField]
		private Text _inboxText;
		[SerializeField]
		private Text _text;
		[SerializeField]
		private GameObject _playButton;
		[SerializeField]
		private string _mainScene = "GameMap";
		[SerializeField]
		private GameObject _reloadButton;
		private bool _lock;
		private int _progressMax;
		private float progresstargetvalue = 1;

		void Start() {

            UTNotifications.Manager.Instance.OnNotificationsReceived += (notifications) => {};
			UTNotifications.Manager.Instance.OnSendRegistrationId += OnRegistration;
			// OnRegistration stores the push provider and registration ids on
			// RESTfulServerConnector, then calls its Authorization.
			var ok = UTNotifications.Manager.Instance.Initialize(true, 0, false);
			Debug.Log("UTNotifications Initialize: "+ok);
			Invoke("Download", 0.1f);
		}

		private void OnRegistration(string providerId, string registrationId)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("Push: " + registrationId);
			}
			RESTfulServerConnector.providerId = providerId;
			RESTfulServerConnector.registrationId = registrationId;
			RESTfulServerConnector.Authorization(delegate(bool ok)
			{
				if (Debug.isDebugBuild)
					Debug.Log("Push Push Push...");
			});
		}

		private void Download() {
			_progressDisplay.fillAmount = 1;
			progresstargetvalue = 1;
			// The screen is kept awake while downloading; Play restores the system setting.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			FindObjectOfType<ChapterManager>().Download();
		}

		public void Restart() {
			_lock = false;
			_text.text = "Пробуем ещё раз...";
			Invoke("Download", 0.3f);
		}

		private void Awake()
		{
			ChapterManager.OnPreLoadPhase += OnPreLoadPhase;
			ChapterManager.OnDownloadMainPhase += OnDownloadMainPhase;
			ChapterManager.OnStartLoadChapters += OnStartLoadChapters;
			ChapterManager.OnLoadChapter += OnLoadChapter;
			ChapterManager.OnLoadPhaseComplete += OnLoadPhaseComplete;
			ChapterManager.OnStatus += Complete;
		}

		private void OnDestroy()
		{
			// The events are static, so they must be unsubscribed here or they would still call
			// this destroyed screen.
			ChapterManager.OnPreLoadPhase -= OnPreLoadPhase;
			ChapterManager.OnDownloadMainPhase -= OnDownloadMainPhase;
			ChapterManager.OnStartLoadChapters -= OnStartLoadChapters;
			ChapterManager.OnLoadChapter -= OnLoadChapter;
			ChapterManager.OnLoadPhaseComplete -= OnLoadPhaseComplete;
			ChapterManager.OnStatus -= Complete;
			UTNotifications.Manager.Instance.OnSendRegistrationId -= OnRegistration;
			MemoryCleaner.Clean();
		}

		private void OnLoadPhaseComplete() {
			Complete("LoadPhaseComplete");
		}

		private void OnLoadChapter(Chapter obj) {
			if ( _progressMax == 0 ) _progressMax = 1;
			_progressDisplay.fillAmount = 0;
			progresstargetvalue = 0;
		}

		private long mb(long bytes) {
			return bytes / 1024 / 1024;
		}

		public long Percent(long value, long max) {
			return value * 100 / max;
		}

		public float Percent(float value, float max) {
			// Truncates to a whole percent: 0.756 of 1 gives 75.
			return (int)(value * 100 / max);
		}

		void Update() {
			var progress = ChapterManager.Progress;

			if (progress != null) {
				var percent = Percent(progress.progress, 1f);
				if (ChapterManager.CurrentDownloadChapter == null)
					_text.text = string.Format("Скачивается обновление ({0}%)", percent);
				else
					_text.text = string.Format("Скачивается выпуск ({0}%)", percent);

				// The fill shows what is left to download: progress 0.3 gives a target of 0.7.
				// Lerp with deltaTime * 2 eases the bar toward it each frame.
				progresstargetvalue = 1 - (progress.progress);
				_progressDisplay.fillAmount = Mathf.Lerp(_progressDisplay.fillAmount, progresstargetvalue, Time.deltaTime * 2);
			}
		}

		private void OnPreLoadPhase() {
			Complete("PreLoadPhase");
		}

		private void OnDownloadMainPhase() {
			Complete("DownloadMainPhase");
			_progressDisplay.enabled = false;
		}

		private void OnStartLoadChapters (int count) {
			Complete("StartLoadChapters");
			_progressMax = count;
			_progressDisplay.enabled = true;
		}

		private void Complete(string status) {
			// A null or empty status means loading is done. It is ignored while the info box holds
			// _lock.
			if (string.IsNullOrEmpty(status)) {
				if (_lock)
					return;
				Play();
				return;
			}
			if (status.Contains("404"))
				status = "upgrade";
			else if (status.Contains("_download")) {
				var chapterId = status.Replace("_download", string.Empty);
				var chapter = ChapterManager.Chapters.Find(it => it.id == chapterId);
				if ( chapter == null )
					return;
				var downloadMessage = Messages.Find(x => x.Status == "chapter_download");
				if ( downloadMessage == null ) 
					return;
				
				_text.text = string.Format(downloadMessage.Message, chapter.name);
				return;
			}

			PrintStatus(status);
		}

		public void Play() {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			PrintStatus("complete");
			ChapterManager.PlayPhase();
			AssetsCore.SceneManager.Load(_mainScene, false);
		}

		public void CloseInfoBox() {
			_lock = false;
		}

		private void PrintStatus(string status) {
			// Statuses with no matching message are ignored. They are not logged and cannot lock.
			var message = Messages.Find(x => x.Status == status);

			if (message != null)
				_text.text = status == "bad_request" ? null : message.Message;
			else return;
			if (Debug.isDebugBuild)
				Debug.LogWarning(status);
			switch (status) {
				case "upgrade":
					_lock = true;
					ShowInfoBox(message.Message);
					// ShowInfoBox turns the reload button on, so for "upgrade" it is hidden again
					// afterwards.
					_reloadButton.SetActive(false);
					break;
				case "bad_request":
					_lock = true;
					ShowInfoBox(message.Message);
					break;
				case "no_disk_space":
					_lock = true;
					ShowInfoBox(message.Message);
					break;
			}
		}

		private void ShowInfoBox(string info) {
			_infoBox.Show();
			_inboxText.text = info;
			_reloadButton.SetActive(true);
			// Play is offered only if at least one chapter passes ChapterManager.IsDownload.
			_playButton.SetActive(ChapterManager.Chapters.Exists(ChapterManager.IsDownload));
		}

		[System.Serializable]
		public class LoadMessage {
			public string Status;
			public string Message;
		}
	}
