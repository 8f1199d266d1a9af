using UnityEngine;

namespace AssetsCore
{
	/// <summary>
	/// Puts textures on objects and sizes the objects to them.
	/// </summary>
	public static class MeshUtil
	{
		/// <summary>
		/// Given extents, the object is also scaled to the texture's aspect, as large as fits in them.
		/// </summary>
		public static void SetTexture(this GameObject go, Texture2D tex, Vector3 size = default(Vector3))
		{
			var renderer = go.GetComponent<Renderer>();
			if (renderer == null || tex == null)
			{
				return;
			}

			renderer.material.mainTexture = tex;
			if (size.x > 0 && size.y > 0)
			{
				Fit(go, tex, size);
			}
		}

		/// <summary>
		/// Scales the object to the aspect of its current texture within its current size.
		/// </summary>
		public static void Resize(GameObject go)
		{
			var renderer = go.GetComponent<Renderer>();
			if (renderer != null && renderer.sharedMaterial != null && renderer.sharedMaterial.mainTexture != null)
			{
				Fit(go, renderer.sharedMaterial.mainTexture, renderer.bounds.extents);
			}
		}

		private static void Fit(GameObject go, Texture tex, Vector3 extents)
		{
			var current = go.GetComponent<Renderer>().bounds.size;
			if (current.x <= 0 || current.y <= 0 || tex.width <= 0 || tex.height <= 0)
			{
				return;
			}

			float aspect = (float) tex.width / tex.height;
			float width = extents.x * 2;
			float height = extents.y * 2;
			if (width / height > aspect)
			{
				width = height * aspect;
			}
			else
			{
				height = width / aspect;
			}

			var scale = go.transform.localScale;
			go.transform.localScale = new Vector3(scale.x * width / current.x, scale.y * height / current.y, scale.z);
		}
	}
}
