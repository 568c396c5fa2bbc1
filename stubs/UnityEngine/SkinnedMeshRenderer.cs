// Stand-in for the Unity engine: SkinnedMeshRenderer; mesh, bones and blend shape weights are stored.
using System.Collections.Generic;

namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();
		Transform[] m_Bones = new Transform[0];

		public Mesh sharedMesh { get; set; }
		public Transform rootBone { get; set; }
		public bool updateWhenOffscreen { get; set; }
		public Bounds localBounds { get; set; }

		public Transform[] bones
		{
			get { return (Transform[])m_Bones.Clone(); }
			set { m_Bones = value != null ? (Transform[])value.Clone() : new Transform[0]; }
		}

		public float GetBlendShapeWeight(int index)
		{
			float w;
			return blendShapeWeights.TryGetValue(index, out w) ? w : 0f;
		}

		public void SetBlendShapeWeight(int index, float value)
		{
			blendShapeWeights[index] = value;
		}

		/// <summary>
		/// Copies the undeformed mesh; bones and blend shape weights are ignored, unlike Unity's
		/// baked pose.
		/// </summary>
		public void BakeMesh(Mesh mesh)
		{
			if (sharedMesh != null)
			{
				mesh.vertices = sharedMesh.vertices;
				mesh.normals = sharedMesh.normals;
				mesh.uv = sharedMesh.uv;
				mesh.triangles = sharedMesh.triangles;
			}
		}
	}
}
