/*
 * EventCaller holds named UnityEvents and fires one by index or steps through them in a loop,
 * keeping LastCalled as the next index to fire.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventCaller : MonoBehaviour
{
	public string Name;
	public bool CallEventIsSetLastCalled;
	public CallableEvent[] Events;
	public int LastCalled = 0;

	public void CallEvent(int id)
	{
		if (Events.Length <= id) {
			return;
		}
		Events [id].Call ();
		if (CallEventIsSetLastCalled) {
			// Points at the following event and wraps to 0 after the last: with 3 events, calling
			// id 2 sets LastCalled to 0.
			LastCalled = (id + 1) % Events.Length;
		}
	}

	public void CallNext()
	{
		Events [LastCalled].Call ();
		LastCalled++;
		if (LastCalled >= Events.Length) {
			LastCalled = 0;
		}
	}
}

[System.Serializable]
public class CallableEvent
{
	public string Name;
	public UnityEvent CalledEvent = new UnityEvent();

	public void Call()
	{
		if (Name == null) {
			Debug.LogError ("Event doesn't have a name");
			return;
		}
		CalledEvent.Invoke ();
	}


}
