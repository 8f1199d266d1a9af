/*
 * Copies the public color and scale fields onto a tk2d sprite or text mesh every frame, so that
 * those fields can be animated. Start seeds color from the component.
 */
using UnityEngine;

namespace Solbevel
{
    [AddComponentMenu("Core scripts/tk2d Animation Adapter")]
	public class tk2dAnimationAdapter : MonoBehaviour 
	{
		tk2dBaseSprite sprite;
		tk2dTextMesh textMesh;
		Renderer _renderer;

		public Color color = Color.white;
		public Vector3 scale = Vector3.one;

		// Use this for initialization
		void Start () 
		{
			sprite = GetComponent<tk2dBaseSprite> ();
			textMesh = GetComponent<tk2dTextMesh> ();
			_renderer = GetComponent<Renderer> ();

			if(sprite != null)
				color = sprite.color;
			
			if(textMesh != null)
				color = textMesh.color;

		}
		
		// Update is called once per frame
		void Update ()
		{
			if (sprite != null) 
			{
				// The sprite is written only when a value differs. The renderer is hidden when
				// alpha is close to zero, and the return skips the text mesh for that frame.
				if (sprite.color != color || sprite.scale != scale)
				{
					_renderer.enabled = color.a > float.Epsilon;
					sprite.color = color;
					sprite.scale = scale;
					return;
				}
		
			}

			if(textMesh != null)
			{
				if (textMesh.color != color || textMesh.scale != scale)
				{
					if(textMesh.color != color)
						textMesh.color = color;

					if(textMesh.scale != scale)
						textMesh.scale = scale;

					// Commit applies the changed text mesh properties.
					textMesh.Commit ();
				}
			}
		}
	}
}
