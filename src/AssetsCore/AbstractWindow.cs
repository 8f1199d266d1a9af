using UnityEngine;

namespace AssetsCore
{
	/// <summary>
	/// A window shown and closed by activating its Actor (this object when none is set).
	/// </summary>
	public class AbstractWindow : MonoBehaviour
	{
		[SerializeField]
		private GameObject _actor;

		public GameObject Actor
		{
			get { return _actor ? _actor : gameObject; }
			set { _actor = value; }
		}

		public void Show()
		{
			Actor.SetActive(true);
		}

		public virtual void Close()
		{
			Actor.SetActive(false);
		}
	}
}
