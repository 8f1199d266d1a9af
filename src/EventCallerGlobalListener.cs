/*
 * Keeps one listener object alive across scene loads and forwards CallEvent and CallNext to the
 * EventCaller on that object, adding one on enable if none is there.
 */
using UnityEngine;

public class EventCallerGlobalListener : MonoBehaviour
{
	public static EventCallerGlobalListener Instance { get; private set; }
	
	void Awake()
	{
		// A later copy destroys its own object, so the first instance stays the one reached
		// through Instance.
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}
		
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	void OnEnable()
	{
		var caller = GetComponent<EventCaller>();
		if (caller == null)
			gameObject.AddComponent<EventCaller>();
	}
	
	public void CallEvent(int id)
	{
		var caller = GetComponent<EventCaller>();
		if (caller == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("There is no EventCaller component attached to Global Listener game object");
			return;
		}
		
		caller.CallEvent(id);
	}
	
	public void CallNext()
	{
		var caller = GetComponent<EventCaller>();
		if (caller == null)
		{
			if (Debug.isDebugBuild)
				Debug.LogError("There is no EventCaller component attached to Global Listener game object");
			return;
		}
		
		caller.CallNext();
	}
}
