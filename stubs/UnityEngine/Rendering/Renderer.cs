// Stand-in for Unity's Renderer, MeshRenderer, SpriteRenderer and MeshFilter: they keep their values; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_SharedMaterial;
		[System.NonSerialized] bool m_MaterialIsInstance;

		public bool enabled = true;
		public string sortingLayerName = "Default";

		public Material sharedMaterial
		{
			get { return m_SharedMaterial; }
			set { m_SharedMaterial = value; m_MaterialIsInstance = false; }
		}
		/// <summary>This renderer's own copy of its material, made on first use as Unity does.</summary>
		public Material material
		{
			get
			{
				if (!m_MaterialIsInstance && m_SharedMaterial != null)
				{
					m_SharedMaterial = new Material(m_SharedMaterial);
					m_MaterialIsInstance = true;
				}
				return m_SharedMaterial;
			}
			set { m_SharedMaterial = value; m_MaterialIsInstance = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		// A new SpriteRenderer has Unity's built-in sprite material, shared.
		static Material s_DefaultMaterial;
		public SpriteRenderer() { sharedMaterial = s_DefaultMaterial ?? (s_DefaultMaterial = new Material(Shader.Find("Sprites/Default"))); }

		public Sprite sprite;
		public Color color = Color.white;
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		[System.NonSerialized] bool m_MeshIsInstance;

		/// <summary>This filter's own copy of its mesh, made on first use as Unity does.</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_MeshIsInstance)
				{
					m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
					m_MeshIsInstance = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_MeshIsInstance = true; }
		}
	}
}
