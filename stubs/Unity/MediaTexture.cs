// Stands in for textures and sprites (Unity engine): real pixels, PNG/JPEG decoding, sprites cut from textures.
using System;
using StbImageSharp;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5
	}

	public class Texture : Object
	{
		protected int _width, _height;

		public int width => _width;
		public int height => _height;
	}

	/// <summary>Pixels are kept row by row from the bottom (y = 0 is the bottom row, as in Unity); reads outside wrap around.</summary>
	public class Texture2D : Texture
	{
		Color32[] _pixels;

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		public Texture2D(int width, int height)
		{
			Resize(width, height);
			// A new texture in Unity starts out this grey.
			var fill = new Color32(205, 205, 205, 205);
			for (int i = 0; i < _pixels.Length; i++)
			{
				_pixels[i] = fill;
			}
		}

		void Resize(int w, int h)
		{
			_width = w;
			_height = h;
			_pixels = new Color32[w * h];
		}

		public Color32[] GetPixels32(int miplevel = 0) => (Color32[])_pixels.Clone();

		public void SetPixels32(Color32[] colors)
		{
			Array.Copy(colors, _pixels, _pixels.Length);
		}

		int Index(int x, int y) => ((y % _height + _height) % _height) * _width + (x % _width + _width) % _width;

		public Color GetPixel(int x, int y) => _pixels[Index(x, y)];

		public void Apply()
		{
		}

		public void Compress(bool highQuality)
		{
		}

		/// <summary>Decodes PNG/JPEG into this texture and resizes it; on bad data it becomes 8x8 and returns false.</summary>
		public bool LoadImage(byte[] data)
		{
			ImageResult img = null;
			try
			{
				if (data != null && data.Length > 0)
				{
					img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
				}
			}
			catch (Exception)
			{
				img = null;
			}
			if (img == null)
			{
				Resize(8, 8);
				return false;
			}
			Resize(img.Width, img.Height);
			for (int y = 0; y < _height; y++)
			{
				int src = (_height - 1 - y) * _width * 4, dst = y * _width;
				for (int x = 0; x < _width; x++, src += 4)
				{
					_pixels[dst + x] = new Color32(img.Data[src], img.Data[src + 1], img.Data[src + 2], img.Data[src + 3]);
				}
			}
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		/// <summary>In pixels from the rect's bottom-left corner.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
		{
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
		}

		public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));
	}
}
