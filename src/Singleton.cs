/*
 * Gives MonoBehaviours a single shared instance. Instance only finds an object already in the
 * scene, while GetOrCreateInstance builds a hidden one that survives scene loads; both use the
 * same _instance.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	internal static T _instance;

	public static T Instance
	{
		get
		{
            // Unity's == treats a destroyed object as null, so a destroyed instance is looked up
            // again.
            if (_instance == null)
            {
                _instance = (T)FindObjectOfType(typeof(T));

                if (FindObjectsOfType(typeof(T)).Length > 1)
                {
                    Debug.LogError("[Singleton] Something went really wrong  - there should never be more than 1 singleton! Reopening the scene might fix it.");
                    return _instance;
                }
                else if (_instance == null)
                {
                    Debug.Log("[Singleton] Could not find singletone " + typeof(T));
                }
                else
                {
                    Debug.Log("[Singleton] Using instance already created: " + _instance.gameObject.name);
                }
            }

			return _instance;
		}
	}

	public static T GetOrCreateInstance()
	{
		if (_instance == null)
		{
			GameObject instanceObject = new GameObject();
			// The object is hidden in the hierarchy and never saved with the scene.
			instanceObject.hideFlags = HideFlags.HideAndDontSave;
			_instance = instanceObject.AddComponent<T>();

			instanceObject.name = typeof(T).Name;

			DontDestroyOnLoad(instanceObject);
		}
		
		return _instance;
	}
}
