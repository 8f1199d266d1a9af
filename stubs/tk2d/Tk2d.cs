// Stands in for 2D Toolkit (tk2d* components): sprites, text, camera extents and scroll area that keep what is set on them.
using UnityEngine;

/// <summary>Like tk2d, a sprite draws through a MeshRenderer on its object.</summary>
[RequireComponent(typeof(MeshRenderer))]
public abstract class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor { MiddleCenter }

	public Color color { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;
	public tk2dSpriteCollectionData Collection { get; set; }

	protected virtual string Size()
	{
		var tex = Collection != null && Collection.textures != null && Collection.textures.Length > 0 ? Collection.textures[0] : null;
		return "tex " + MediaText.Size(tex);
	}

	protected internal override string HostDescribe()
	{
		return GetType().Name + " " + Size() + " " + MediaText.Color(color) + Scale(scale);
	}

	internal static string Scale(Vector3 s)
	{
		return s == Vector3.one ? "" : " scale(" + MediaText.Num(s.x) + "," + MediaText.Num(s.y) + "," + MediaText.Num(s.z) + ")";
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dTiledSprite : tk2dBaseSprite
{
	public Vector2 dimensions { get; set; } = new Vector2(50, 50);

	protected override string Size()
	{
		return MediaText.Num(dimensions.x) + "x" + MediaText.Num(dimensions.y);
	}
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public Texture[] textures;
}

/// <summary>The sprite's scale in the collection; the stand-in draws no geometry, so it keeps nothing.</summary>
public class tk2dSpriteCollectionSize
{
	public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
	{
		return new tk2dSpriteCollectionSize();
	}
}

/// <summary>Makes a one-texture sprite collection (a child object) and shows it through this object's sprite.</summary>
public class tk2dSpriteFromTexture : MonoBehaviour
{
	public void Create(tk2dSpriteCollectionSize size, Texture texture, tk2dBaseSprite.Anchor anchor)
	{
		var holder = new GameObject("tk2dSpriteFromTexture - " + (texture != null ? texture.name : ""));
		holder.transform.SetParent(transform);
		var data = holder.AddComponent<tk2dSpriteCollectionData>();
		data.textures = new[] { texture };
		var sprite = GetComponent<tk2dBaseSprite>() ?? gameObject.AddComponent<tk2dSprite>();
		sprite.Collection = data;
	}
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public bool Playing { get; private set; }

	public void Play()
	{
		Playing = true;
	}

	public void Stop()
	{
		Playing = false;
	}

	protected internal override string HostDescribe()
	{
		return "tk2dSpriteAnimator " + (Playing ? "playing" : "stopped");
	}
}

public class tk2dTextMesh : MonoBehaviour
{
	public string text { get; set; } = "";
	public Color color { get; set; } = Color.white;
	public Vector3 scale { get; set; } = Vector3.one;

	/// <summary>The stand-in shows changes at once, so there is nothing left to build.</summary>
	public void Commit()
	{
	}

	protected internal override string HostDescribe()
	{
		return "tk2dTextMesh '" + text + "' " + MediaText.Color(color) + tk2dBaseSprite.Scale(scale);
	}
}

/// <summary>ScreenExtents: the visible world rectangle of this object's camera, centred on it.</summary>
public class tk2dCamera : MonoBehaviour
{
	public Rect ScreenExtents
	{
		get
		{
			var cam = GetComponent<Camera>();
			var h = cam.orthographicSize * 2;
			return new Rect(-h * cam.aspect / 2, -h / 2, h * cam.aspect, h);
		}
	}
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	public float ContentLength { get; set; }

	protected internal override string HostDescribe()
	{
		return "tk2dUIScrollableArea length " + MediaText.Num(ContentLength);
	}
}

public static class tk2dSystem
{
	public static string CurrentPlatform { get; set; }
}
