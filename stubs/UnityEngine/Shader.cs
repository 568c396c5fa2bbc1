// Stand-in for the Unity engine: Shader; Find returns a named placeholder, property ids are stable hashes.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

		/// <summary>
		/// Any name yields a shader, made once then reused; Unity returns null for an unknown name.
		/// </summary>
		public static Shader Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			Shader shader;
			if (!shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				shaders[name] = shader;
			}
			return shader;
		}

		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				int id;
				if (!ids.TryGetValue(name, out id))
				{
					id = ids.Count + 1;
					ids[name] = id;
				}
				return id;
			}
		}

		internal static string IDToName(int id)
		{
			lock (ids)
			{
				foreach (KeyValuePair<string, int> pair in ids)
				{
					if (pair.Value == id)
					{
						return pair.Key;
					}
				}
			}
			return "#" + id;
		}

		public int renderQueue { get { return 2000; } }
		public bool isSupported { get { return true; } }
	}
}
