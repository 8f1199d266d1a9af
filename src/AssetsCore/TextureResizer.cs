/*
 * On start, applies _texture to this object's mesh, or only resizes the mesh when no texture is
 * set.
 */
using UnityEngine;

namespace AssetsCore
{
	public class TextureResizer : MonoBehaviour
	{
		[SerializeField]
		private Texture2D _texture;

		private void Start()
		{
			if (_texture != null)
			{
				MeshUtil.SetTexture(gameObject, _texture);
			}
			else
			{
				MeshUtil.Resize(gameObject);
			}
		}
	}
}
