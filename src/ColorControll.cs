using UnityEngine;

/// <summary>
/// Tints a map point (a cartoon's) and its children: tk2d sprites by colour, other renderers by material colour.
/// </summary>
public class ColorControll : MonoBehaviour
{
	private Color _color = Color.white;

	public Color PointsColor
	{
		get { return _color; }
		set
		{
			_color = value;
			Tint(transform);
		}
	}

	private void Tint(Transform target)
	{
		var sprite = target.GetComponent<tk2dBaseSprite>();
		var render = target.GetComponent<Renderer>();
		if (sprite != null)
		{
			sprite.color = _color;
		}
		else if (render != null)
		{
			render.material.SetColor("_Color", _color);
		}

		for (var i = 0; i < target.childCount; i++)
		{
			Tint(target.GetChild(i));
		}
	}
}
