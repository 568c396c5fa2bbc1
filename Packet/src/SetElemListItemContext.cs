/*
 * A costume thumbnail in a set list. Setting costumeId loads the texture named after the id.
 * Pressing the item shows a costume tooltip beside it, and releasing hides the tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SetElemListItemContext : ListItemContext, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    RawImage _tex;

    string _costumeId;

    public string costumeId
    {
        get
        {
            return _costumeId;
        }
        set
        {
            _costumeId = value;
            _tex.texture = MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, costumeId + ".png");
        }
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        PanelContext parentPanel = GetComponentInParent<PanelContext>();
        Transform parentTra = parentPanel.transform;
        // Items right of x = 0 get the tooltip 250 units to their left, and others get it 250
        // units to their right. The offset is applied in the parent panel's local space.
        bool left = transform.position.x > 0;
        Vector3 pos = parentTra.InverseTransformPoint(transform.position) + new Vector3(left ? -250 : 250, 0f, 0f);

        CostumeTooltip.Show(costumeId, pos, false);
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        CostumeTooltip.Hide();
    }

    /// <summary>
    /// Hides any tooltip still open and clears the texture when the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        OnPointerUp(null);
        Dispose();
    }

    public override void Dispose()
    {
        _tex.texture = null;
    }
}
