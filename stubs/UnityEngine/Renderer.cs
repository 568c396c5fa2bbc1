// Stand-in for the Unity engine: Renderer, the base of renderers; materials and settings are stored, nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];

		public bool enabled { get; set; } = true;
		public bool isVisible { get { return false; } }
		public bool receiveShadows { get; set; } = true;
		public bool useLightProbes { get; set; } = true;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}

		public Material[] materials
		{
			get { return sharedMaterials; }
			set { sharedMaterials = value; }
		}

		// A renderer without a material gets a blank one, so callers can set properties on it.
		public Material material
		{
			get
			{
				if (sharedMaterial == null)
				{
					sharedMaterial = new Material((Shader)null);
				}
				return sharedMaterial;
			}
			set { sharedMaterial = value; }
		}
	}
}
