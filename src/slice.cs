/*
 * Sets a tiled sprite's height from the counter text as a fraction of max, capped at 260; for
 * example, 5 of 10 gives 130.
 */
using UnityEngine;

public class slice : MonoBehaviour
{
	public UnityEngine.UI.Text Counter;
	public int max = 10;

	void Update()
	{

		int count = System.Convert.ToInt32(Counter.text);

		float val = 260f * ((count* 1f)/max *1f);

		if (val > 260) val = 260;	
		
		tk2dTiledSprite theSprite = GetComponent<tk2dTiledSprite> ();

		if(theSprite != null)
			theSprite.dimensions = new Vector2(300f, val);
	}

}
