// Stand-in for the Unity engine: Mesh; vertex data is stored, bounds are computed from the vertices.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		readonly List<int[]> submeshes = new List<int[]> { new int[0] };
		Bounds m_Bounds;

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
		}

		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int vertexCount { get { return m_Vertices.Length; } }
		public int blendShapeCount { get { return 0; } }
		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public int subMeshCount
		{
			get { return submeshes.Count; }
			set
			{
				while (submeshes.Count < value)
				{
					submeshes.Add(new int[0]);
				}
				while (submeshes.Count > value && submeshes.Count > 1)
				{
					submeshes.RemoveAt(submeshes.Count - 1);
				}
			}
		}

		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] s in submeshes)
				{
					all.AddRange(s);
				}
				return all.ToArray();
			}
			set
			{
				// No indices are checked against the vertex count, while Unity logs an error and
				// rejects out-of-range triangles.
				submeshes.Clear();
				submeshes.Add(value != null ? (int[])value.Clone() : new int[0]);
			}
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			subMeshCount = System.Math.Max(subMeshCount, submesh + 1);
			submeshes[submesh] = (int[])triangles.Clone();
		}

		public void SetTriangles(List<int> triangles, int submesh)
		{
			SetTriangles(triangles.ToArray(), submesh);
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])submeshes[submesh].Clone();
		}

		public void SetVertices(List<Vector3> inVertices)
		{
			vertices = inVertices.ToArray();
		}

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			// Every channel but 0 goes to uv2, while Unity keeps channels 2 to 7 in their own UV
			// sets.
			if (channel == 0)
			{
				uv = uvs.ToArray();
			}
			else
			{
				uv2 = uvs.ToArray();
			}
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				b.Encapsulate(m_Vertices[i]);
			}
			m_Bounds = b;
		}

		/// <summary>
		/// Empty here, so normals stay as assigned, while Unity computes them from the triangles.
		/// </summary>
		public void RecalculateNormals()
		{
		}

		public void RecalculateTangents()
		{
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			normals = new Vector3[0];
			tangents = new Vector4[0];
			uv = new Vector2[0];
			uv2 = new Vector2[0];
			colors = new Color[0];
			colors32 = new Color32[0];
			submeshes.Clear();
			submeshes.Add(new int[0]);
			m_Bounds = new Bounds();
		}

		public void MarkDynamic()
		{
		}
	}
}
