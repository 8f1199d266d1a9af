/*
 * Forwards id and next calls to the persistent listener instance, and does nothing when no
 * instance exists.
 */
using UnityEngine;

public class GlobalEventCaller : MonoBehaviour 
{
	public void CallByid(int id)
	{
		if(EventCallerGlobalListener.Instance)
		{
			EventCallerGlobalListener.Instance.CallEvent(id);
		}
	}
	
	public void CallNext()
	{
		if(EventCallerGlobalListener.Instance)
		{
			EventCallerGlobalListener.Instance.CallNext();
		}
	}
}
