// Stand-in for UnityEngine rendering types (engine API): renderers, meshes, materials, textures and gizmos keep their state and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5,
		RGB24 = 3,
		RGBA32 = 4
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
		Quad
	}

	public enum ScaleMode
	{
		StretchToFill,
		ScaleAndCrop,
		ScaleToFit
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			// Format and mipmap are ignored here, whereas Unity creates the texture in that
			// format, with mipmaps if asked.
			Resize(width, height);
		}

		internal void Resize(int w, int h)
		{
			base.width = w;
			base.height = h;
			pixels = new Color[w * h];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
			{
				pixels[y * width + x] = color;
			}
		}

		/// <summary>
		/// Does nothing in this stub, whereas Unity uploads the set pixels to the GPU.
		/// </summary>
		public void Apply()
		{
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public int depth;
		public RenderTextureFormat format;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			// Never null in this stub, whereas Unity returns null for a shader name it cannot
			// find.
			return new Shader { name = name };
		}

		public static void WarmupAllShaders()
		{
		}
	}

	public class Material : Object
	{
		public Shader shader;
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			CopyPropertiesFromMaterial(source);
			shader = source.shader;
			name = source.name;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string property, Color value)
		{
			colors[property] = value;
		}

		public Color GetColor(string property)
		{
			Color c;
			return colors.TryGetValue(property, out c) ? c : Color.white;
		}

		public void SetTexture(string property, Texture value)
		{
			textures[property] = value;
		}

		public Texture GetTexture(string property)
		{
			Texture t;
			return textures.TryGetValue(property, out t) ? t : null;
		}

		public void SetTextureOffset(string property, Vector2 offset)
		{
			offsets[property] = offset;
		}

		public void CopyPropertiesFromMaterial(Material source)
		{
			if (source == null)
			{
				return;
			}
			foreach (KeyValuePair<string, Color> kv in source.colors)
			{
				colors[kv.Key] = kv.Value;
			}
			foreach (KeyValuePair<string, Texture> kv in source.textures)
			{
				textures[kv.Key] = kv.Value;
			}
			foreach (KeyValuePair<string, Vector2> kv in source.offsets)
			{
				offsets[kv.Key] = kv.Value;
			}
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];
		public Bounds bounds;

		public void MarkDynamic()
		{
		}

		public void RecalculateBounds()
		{
			if (vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices)
			{
				b.Encapsulate(v);
			}
			bounds = b;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			// Gives the shared mesh itself, whereas Unity's getter first gives the filter its own
			// instance copy of that mesh.
			get { return sharedMesh; }
			set { sharedMesh = value; }
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = new Material[0];
		bool ownMaterial;

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set
			{
				if (sharedMaterials.Length == 0)
				{
					sharedMaterials = new Material[1];
				}
				sharedMaterials[0] = value;
				ownMaterial = false;
			}
		}

		public Material material
		{
			get
			{
				if (!ownMaterial)
				{
					Material shared = sharedMaterial;
					// The copy keeps the source's name, whereas Unity appends " (Instance)" to it.
					sharedMaterial = shared != null ? new Material(shared) : new Material();
					ownMaterial = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				ownMaterial = true;
			}
		}

		internal virtual Mesh BoundsMesh
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
		}

		public Bounds bounds
		{
			get
			{
				Mesh mesh = BoundsMesh;
				Bounds b = new Bounds(transform.position, Vector3.zero);
				if (mesh == null)
				{
					return b;
				}
				Vector3 min = mesh.bounds.min, max = mesh.bounds.max;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
					Vector3 p = transform.TransformPoint(corner);
					if (i == 0)
					{
						b = new Bounds(p, Vector3.zero);
					}
					b.Encapsulate(p);
				}
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;

		internal override Mesh BoundsMesh
		{
			get { return sharedMesh; }
		}
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}

	public static class Graphics
	{
		/// <summary>
		/// Copies nothing in this stub, whereas Unity renders source into dest through the
		/// material.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
