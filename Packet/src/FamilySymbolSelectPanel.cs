/*
 * Rebuilds the symbol list from Def.familyDefinition.symbols each time the panel starts to appear.
 * When an entry reports a pick, the panel stores that entry's name and texture in the public
 * fields and calls UI.Disappear on itself.
 */
using UnityEngine;

public class FamilySymbolSelectPanel : ModalPanel 
{
    [SerializeField]
    private ListItemSource items;

    public string selectedSymbolName;
    public Texture2D selectedSymbolTex;

    protected override void Awake()
    {
        base.Awake();

        items.Binder = (index, gameObject, dataObject) =>
        {
            FamilySymbolListItemContext context = gameObject as FamilySymbolListItemContext;
            context.data = dataObject as FamilySymbolListItemContext.DataPrototype;
        };
    }

    protected override void OnAppearStart()
    {
        base.OnAppearStart();

        // Emptied first so reopening the panel does not duplicate entries.
        items.Clear();

        foreach (var it in Def.familyDefinition.symbols)
        {
            items.Add(new FamilySymbolListItemContext.DataPrototype(it.Value, OnSelectSymbol));
        }
    }

    void OnSelectSymbol(string symbolName, Texture2D symbolTex)
    {
        selectedSymbolName = symbolName;
        selectedSymbolTex = symbolTex;
        UI.Disappear(this);
    }
}
