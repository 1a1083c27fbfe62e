// Stand-in for Unity's Mesh: vertex data kept as given; nothing is drawn.
namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
		}
		/// <summary>
		/// These arrays are kept and returned as they are, unlike Unity, which hands out copies.
		/// </summary>
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];

		internal Mesh Copy() => new Mesh
		{
			name = name, vertices = m_Vertices, normals = normals, tangents = tangents, uv = uv, triangles = triangles
		};
	}
}
