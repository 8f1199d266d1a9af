using System;
using UnityEngine;
using UnityEngine.UI;

namespace AssetsCore
{
	/// <summary>
	/// The parent gate: one window, kept across scenes, asking an arithmetic task. The right answer
	/// hides it, runs the callback given to ShowGlobal and raises OnComplete; a wrong one asks anew.
	/// </summary>
	public class MathUnlocker : MonoBehaviour
	{
		public static event Action OnComplete;

		/// <summary>
		/// Who asked for the gate; callers set it right after ShowGlobal. Cleared once the gate closes.
		/// </summary>
		public static UnityEngine.Object Sender;

		private static MathUnlocker _global;
		private static Action _onComplete;

		/// <summary>The shown and hidden part; this object when unset.</summary>
		[SerializeField]
		private GameObject _window;
		private int _answer;

		public string Task { get; private set; }

		public static void ShowGlobal(Action onComplete = null)
		{
			Sender = null;
			_onComplete = onComplete;

			if (_global == null)
			{
				_global = FindObjectOfType<MathUnlocker>();
			}
			if (_global == null)
			{
				_global = new GameObject("MathUnlocker").AddComponent<MathUnlocker>();
			}

			_global.Window.SetActive(true);
			_global.NewTask();
		}

		/// <summary>
		/// What the answer buttons call.
		/// </summary>
		public void Answer(int answer)
		{
			if (!Window.activeSelf)
			{
				return;
			}
			if (answer != _answer)
			{
				NewTask();
				return;
			}

			Window.SetActive(false);
			var callback = _onComplete;
			_onComplete = null;
			if (callback != null)
			{
				callback();
			}

			// A gate asked with a callback only is claimed by itself, so OnComplete listeners that
			// open the gate when no one holds it (RateUs) leave it alone.
			if (Sender == null)
			{
				Sender = gameObject;
			}
			if (OnComplete != null)
			{
				OnComplete();
			}
			Sender = null;
		}

		private GameObject Window
		{
			get { return _window ? _window : gameObject; }
		}

		private void Awake()
		{
			if (_global != null && _global != this)
			{
				Destroy(gameObject);
				return;
			}

			_global = this;
			DontDestroyOnLoad(gameObject);
			Window.SetActive(false);
		}

		private void NewTask()
		{
			int a = UnityEngine.Random.Range(2, 10);
			int b = UnityEngine.Random.Range(2, 10);
			_answer = a * b;
			Task = a + " x " + b + " = ?";

			var textMesh = Window.GetComponentInChildren<TextMesh>();
			if (textMesh != null)
			{
				textMesh.text = Task;
			}
			var text = Window.GetComponentInChildren<Text>();
			if (text != null)
			{
				text.text = Task;
			}
		}
	}
}
