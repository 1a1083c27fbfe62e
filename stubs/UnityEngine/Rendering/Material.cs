// Stand-in for Unity's Material and Shader: named shader properties kept as values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			// Every name gives a shader here, made once and cached, whereas Unity gives null for a
			// shader it cannot find.
			if (!s_Shaders.TryGetValue(name, out Shader shader)) s_Shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public Shader shader;
		public int renderQueue = 2000;

		public Material(Shader shader) { this.shader = shader; }
		/// <summary>A copy of the source's shader and values.</summary>
		public Material(Material source)
		{
			if (source == null) return;
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			foreach (var pair in source.m_Values) m_Values[pair.Key] = pair.Value;
		}



		public void SetFloat(string name, float value) { m_Values[name] = value; }
		public void SetColor(string name, Color value) { m_Values[name] = value; }
		public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
		public void SetTexture(string name, Texture value) { m_Values[name] = value; }

	}
}
