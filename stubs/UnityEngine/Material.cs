// Stand-in for the Unity engine: Material; shader properties are stored so code can read back what it set.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();
		readonly HashSet<string> keywords = new HashSet<string>();
		int m_RenderQueue = -1;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_RenderQueue = source.m_RenderQueue;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			vectors = new Dictionary<string, Vector4>(source.vectors);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
			keywords = new HashSet<string>(source.keywords);
		}

		public Shader shader { get; set; }

		public int renderQueue
		{
			get { return m_RenderQueue >= 0 ? m_RenderQueue : shader != null ? shader.renderQueue : 2000; }
			set { m_RenderQueue = value; }
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public string[] shaderKeywords { get { return new List<string>(keywords).ToArray(); } set { keywords.Clear(); keywords.UnionWith(value); } }

		public bool HasProperty(string name)
		{
			// Here this is true only for names already set through the color, float, vector or
			// texture setters, and an offset or scale alone does not count. Unity instead checks
			// the properties the shader declares, whether or not they were set.
			return colors.ContainsKey(name) || floats.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name);
		}

		public void SetColor(string name, Color value) { colors[name] = value; }
		public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }
		public Color GetColor(string name) { Color c; return colors.TryGetValue(name, out c) ? c : Color.white; }
		public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }

		public void SetFloat(string name, float value) { floats[name] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
		public float GetFloat(string name) { float f; return floats.TryGetValue(name, out f) ? f : 0f; }
		public float GetFloat(int nameID) { return GetFloat(Shader.IDToName(nameID)); }
		public void SetInt(string name, int value) { SetFloat(name, value); }
		public int GetInt(string name) { return (int)GetFloat(name); }

		public void SetVector(string name, Vector4 value) { vectors[name] = value; }
		public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToName(nameID), value); }
		public Vector4 GetVector(string name) { Vector4 v; return vectors.TryGetValue(name, out v) ? v : Vector4.zero; }

		public void SetTexture(string name, Texture value) { textures[name] = value; }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
		public Texture GetTexture(string name) { Texture t; return textures.TryGetValue(name, out t) ? t : null; }
		public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToName(nameID)); }

		public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
		public Vector2 GetTextureOffset(string name) { Vector2 v; return offsets.TryGetValue(name, out v) ? v : Vector2.zero; }
		public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
		public Vector2 GetTextureScale(string name) { Vector2 v; return scales.TryGetValue(name, out v) ? v : Vector2.one; }

		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

		public void CopyPropertiesFromMaterial(Material mat)
		{
			foreach (KeyValuePair<string, Color> p in mat.colors) { colors[p.Key] = p.Value; }
			foreach (KeyValuePair<string, float> p in mat.floats) { floats[p.Key] = p.Value; }
			foreach (KeyValuePair<string, Vector4> p in mat.vectors) { vectors[p.Key] = p.Value; }
			foreach (KeyValuePair<string, Texture> p in mat.textures) { textures[p.Key] = p.Value; }
			foreach (KeyValuePair<string, Vector2> p in mat.offsets) { offsets[p.Key] = p.Value; }
			foreach (KeyValuePair<string, Vector2> p in mat.scales) { scales[p.Key] = p.Value; }
		}
	}
}
