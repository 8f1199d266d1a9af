using System;
using UnityEngine;

namespace AssetsCore
{
	/// <summary>
	/// Lets code subscribe to a button made in the editor: its click calls Activate.
	/// </summary>
	public class DelegateProxy : MonoBehaviour
	{
		public event Action OnActivate;

		public void Activate()
		{
			if (OnActivate != null)
			{
				OnActivate();
			}
		}
	}
}
