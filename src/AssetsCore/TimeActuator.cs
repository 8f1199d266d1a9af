/*
 * Raises the inspector-set event once, time seconds after StartTimer. Activate is found by its
 * name.
 */
using UnityEngine;
using UnityEngine.Events;

namespace AssetsCore
{
	public class TimeActuator : MonoBehaviour
	{
		[SerializeField]
		private UnityEvent _event = new UnityEvent();

		public void StartTimer(float time)
		{
			Invoke("Activate", time);
		}

		private void Activate()
		{
			_event.Invoke();
		}
	}
}
