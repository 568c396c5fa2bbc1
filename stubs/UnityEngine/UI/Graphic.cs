// Stand-in for Unity UI (com.unity.ugui): Graphic, the base of everything drawn on a canvas; holds colour and material, draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		protected Material m_Material;
		Color m_Color = Color.white;

		public virtual Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public virtual Texture mainTexture
		{
			get { return null; }
		}

		public virtual bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform
		{
			get { return m_GameObject != null ? m_GameObject.UseRectTransform() : null; }
		}

		public virtual void SetNativeSize()
		{
		}
	}
}
