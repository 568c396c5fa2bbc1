/*
 * Lists the family box reward definitions in a modal panel: each time it appears, it clears the
 * list and adds one row per fBoxReward entry in definition order, and the binder set in Awake
 * passes each entry to its row.
 */
using UnityEngine;

public class FamilyBoxHelpDialog : ModalPanel
{
    [SerializeField]
    private ListItemSource _items;

    protected override void Awake()
    {
        base.Awake();
        _items.Binder = (index, gameObject, dataObject) =>
        {
            var lic = gameObject as FamilyBoxRewardInfoListItemContext;
            lic.data = (FamilyBoxRewardInfoListItemContext.DataPrototype)dataObject;
        };
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();
        _items.Clear();

        for(int i = 0; i< Def.familyDefinition.fBoxReward.Count; i++)
        {
            _items.Add(new FamilyBoxRewardInfoListItemContext.DataPrototype(Def.familyDefinition.fBoxReward[i]));
        }
    }
}
