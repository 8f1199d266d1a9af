// Stands in for rendering (Unity engine): materials, meshes, renderers with bounds and visibility messages, text meshes, particles.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>Texture, offset and colour values kept per shader property name ("_MainTex", "_Color", ...).</summary>
	public class Material : Object
	{
		Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> _offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Color> _colors = new Dictionary<string, Color>();
		internal Renderer HostOwner;

		/// <summary>
		/// The shader argument is ignored and the material starts with no properties, while Unity
		/// fills a new material with that shader's default property values.
		/// </summary>
		public Material(Shader shader)
		{
		}

		public Material(Material source)
		{
			name = source.name;
			_textures = new Dictionary<string, Texture>(source._textures);
			_offsets = new Dictionary<string, Vector2>(source._offsets);
			_colors = new Dictionary<string, Color>(source._colors);
		}

		public Texture mainTexture
		{
			get { return _textures.TryGetValue("_MainTex", out var t) ? t : null; }
			set { _textures["_MainTex"] = value; }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		/// <summary>
		/// Read-only in this stub; Unity's color also has a setter that writes _Color.
		/// </summary>
		public Color color => GetColor("_Color");

		internal bool HasColor => _colors.ContainsKey("_Color");

		public Vector2 GetTextureOffset(string name) => _offsets.TryGetValue(name, out var v) ? v : Vector2.zero;

		public void SetTextureOffset(string name, Vector2 value)
		{
			_offsets[name] = value;
		}

		public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : Color.white;

		public void SetColor(string name, Color value)
		{
			_colors[name] = value;
		}
	}

	/// <summary>Nothing is drawn, so a material keeps no shader.</summary>
	public class Shader : Object
	{
		Shader()
		{
		}

		public static Shader Find(string name) => new Shader { name = name };
	}

	/// <summary>Arrays are copied in and out, as in Unity; bounds follow the vertices.</summary>
	public class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		int[] _triangles = new int[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])_vertices.Clone(); }
			set { _vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		/// <summary>
		/// The stored array itself is returned, not a copy, unlike Unity, which copies uv in and
		/// out as it does vertices.
		/// </summary>
		public Vector2[] uv { get; set; }

		public int[] triangles
		{
			get { return (int[])_triangles.Clone(); }
			set { _triangles = value == null ? new int[0] : (int[])value.Clone(); }
		}

		public Bounds bounds
		{
			get
			{
				if (_vertices.Length == 0)
				{
					return new Bounds();
				}
				var b = new Bounds(_vertices[0], Vector3.zero);
				foreach (var v in _vertices)
				{
					b.Encapsulate(v);
				}
				return b;
			}
		}

		public void Clear()
		{
			// Leaves uv in place, while Unity's Clear also drops uv and all other vertex data.
			_vertices = new Vector3[0];
			_triangles = new int[0];
		}

		public void RecalculateBounds()
		{
		}

		/// <summary>
		/// An empty body, since no normals are kept, while Unity computes them from the triangles.
		/// </summary>
		public void RecalculateNormals()
		{
		}
	}

	public class MeshFilter : Component
	{
		/// <summary>
		/// Both properties give the same object here; in Unity, reading mesh first gives this
		/// filter its own copy of a shared mesh.
		/// </summary>
		public Mesh mesh { get; set; }

		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }

		protected internal override string HostDescribe() => mesh != null ? "Mesh '" + mesh.name + "' " + mesh.vertices.Length + " vertices" : null;
	}

	/// <summary>material gives this renderer's own copy (made on first use), sharedMaterial the shared one. A renderer is visible while it is
	/// enabled, its object is active in the hierarchy and a main camera exists; changes send OnBecameVisible / OnBecameInvisible.</summary>
	public class Renderer : Component
	{
		static HashSet<Renderer> _visible = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; } = new Material(Shader.Find("Standard"));

		public Material material
		{
			get
			{
				var m = sharedMaterial;
				if (m != null && !ReferenceEquals(m.HostOwner, this))
				{
					m = new Material(m) { name = m.name + " (Instance)", HostOwner = this };
					sharedMaterial = m;
				}
				return m;
			}
			set { sharedMaterial = value; }
		}

		internal virtual Bounds LocalBounds => new Bounds();

		public Bounds bounds
		{
			get
			{
				var local = LocalBounds;
				Vector3 c = local.center, e = local.extents;
				var b = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				}
				return b;
			}
		}

		protected internal override string HostDescribe()
		{
			var m = sharedMaterial;
			var tex = m != null && m.mainTexture != null ? " tex " + m.mainTexture.width + "x" + m.mainTexture.height : "";
			var offset = m != null ? m.mainTextureOffset : Vector2.zero;
			tex += offset != Vector2.zero ? " offset " + MediaText.Num(offset.x) + "," + MediaText.Num(offset.y) : "";
			return GetType().Name + tex + (m != null && m.HasColor ? " " + MediaText.Color(m.color) : "") + MediaText.Enabled(enabled);
		}

		static void HostReset()
		{
			_visible.Clear();
		}

		static void HostUpdateStep()
		{
			var now = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);
			if (Camera.main != null)
			{
				foreach (var r in FindObjectsOfType<Renderer>())
				{
					if (r.enabled)
					{
						now.Add(r);
					}
				}
			}
			var before = _visible;
			_visible = now;
			foreach (var r in before)
			{
				if (!now.Contains(r) && r != null)
				{
					Host.Send(r.gameObject, "OnBecameInvisible");
				}
			}
			foreach (var r in now)
			{
				if (!before.Contains(r) && r != null)
				{
					Host.Send(r.gameObject, "OnBecameVisible");
				}
			}
		}
	}

	/// <summary>Bounds come from a TextMesh on the same object, else from the MeshFilter's mesh.</summary>
	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds
		{
			get
			{
				var text = GetComponent<TextMesh>();
				if (text != null)
				{
					return text.LocalBounds;
				}
				var filter = GetComponent<MeshFilter>();
				return filter != null && filter.mesh != null ? filter.mesh.bounds : new Bounds();
			}
		}
	}

	public class LineRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;

		internal override Bounds LocalBounds => sprite != null ? sprite.bounds : new Bounds();

		protected internal override string HostDescribe()
		{
			var size = sprite != null ? " sprite " + sprite.rect.width + "x" + sprite.rect.height : " no sprite";
			var offset = sharedMaterial != null ? sharedMaterial.mainTextureOffset : Vector2.zero;
			size += offset != Vector2.zero ? " offset " + MediaText.Num(offset.x) + "," + MediaText.Num(offset.y) : "";
			return "SpriteRenderer" + size + " " + MediaText.Color(color) + MediaText.Enabled(enabled);
		}
	}

	/// <summary>Its size is estimated from the text: each line is 1.3 * characterSize high (font size 13) and each character half as wide.</summary>
	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public float characterSize { get; set; } = 1;

		internal Bounds LocalBounds
		{
			get
			{
				var lines = (text ?? "").Split('\n');
				int longest = 0;
				foreach (var line in lines)
				{
					longest = Math.Max(longest, line.Length);
				}
				float h = 1.3f * characterSize;
				return longest == 0 ? new Bounds() : new Bounds(Vector3.zero, new Vector3(longest * h / 2, lines.Length * h, 0));
			}
		}

		protected internal override string HostDescribe() => "TextMesh '" + text + "' " + MediaText.Color(color);
	}

	public class ParticleSystem : Component
	{
		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; } = 10;

		protected internal override string HostDescribe() => "ParticleSystem emission " + (enableEmission ? "on" : "off") + " rate " + MediaText.Num(emissionRate);
	}

	static class MediaText
	{
		internal static string Num(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);
		internal static string Color(Color c) => "color(" + Num(c.r) + "," + Num(c.g) + "," + Num(c.b) + "," + Num(c.a) + ")";
		internal static string Enabled(bool on) => on ? " enabled" : " disabled";
		internal static string Size(Texture t) => t != null ? t.width + "x" + t.height : "none";
	}
}
