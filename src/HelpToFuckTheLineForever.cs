using UnityEngine;

public class HelpToFuckTheLineForever : MonoBehaviour 
{
	// Update is called once per frame
	void Update () 
	{
		// Rebuilds the mesh every frame, so moved waypoints show at once.
		var line = GetComponent<FUCKTHELINE>();

		if (line)
			line.Build();
	}
}
