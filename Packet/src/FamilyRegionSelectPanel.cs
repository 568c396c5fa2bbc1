/*
 * Lists one entry per region from Def.familyST.GetRegionsByBuildType(), optionally preceded by an
 * extra entry with index -1, and marks the entry matching the previous choice. A picked entry's
 * index goes into selectedRegionIdx before the panel calls UI.Disappear on itself.
 */
using UnityEngine;

public class FamilyRegionSelectPanel : ModalPanel 
{
    [SerializeField]
    private ListItemSource items;

    [HideInInspector]
    public int selectedRegionIdx = 0;

    bool includeAll = false;

    protected override void Awake()
    {
        base.Awake();

        items.Binder = (index, gameObject, dataObject) =>
        {
            FamilyRegionListItemContext context = gameObject as FamilyRegionListItemContext;
            context.data = dataObject as FamilyRegionListItemContext.DataPrototype;
        };
    }

    public void Init(int prevSelectIdx, bool includeAll)
    {
        selectedRegionIdx = prevSelectIdx;

        // Cleared first so calling Init again does not stack a second set of entries.
        items.Clear();

        if (includeAll)
        {
            // Index -1 is compared with prevSelectIdx like the others, so passing -1 preselects
            // this extra entry.
            items.Add(new FamilyRegionListItemContext.DataPrototype(-1, (-1 == prevSelectIdx), OnSelectRegion));
        }

        for (int i=0; i < Def.familyST.GetRegionsByBuildType().Count; i++)
        {
            items.Add(new FamilyRegionListItemContext.DataPrototype(i, (i == prevSelectIdx), OnSelectRegion));
        }
    }

    void OnSelectRegion(int idx)
    {
        selectedRegionIdx = idx;
        UI.Disappear(this);
    }
}
