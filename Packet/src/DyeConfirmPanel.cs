/*
 * Confirms a dye operation. Init totals the money cost over every costume being dyed and fills the
 * texts. OnClickDye then checks the player's money, closes the panel and sends the dye request
 * with the caller's callback. Init must run before OnClickDye, which uses the stored cost,
 * consumes and callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DyeConfirmPanel : ModalPanel
{
    [SerializeField] private Text _labelFanTalk;
    [SerializeField] private Text _labelContent;
    [SerializeField] public Text _labelCost;

    private int                                             cost;
    private Dictionary<string, List<DyeConsumeInfo>>  dyeConsumes;
    private System.Action<Packet.DressDye.ReceiveData>  callback;

    public void Init(Dictionary<string, List<DyeConsumeInfo>> dyeConsumes, System.Action<Packet.DressDye.ReceiveData> callback)
    {
        this.dyeConsumes         = dyeConsumes;
        this.callback            = callback;

        this.cost = 0;

        // Each costume adds the dye cost for its type and grade, so two grade-1 costumes at 100
        // each give 200.
        foreach(KeyValuePair<string, List<DyeConsumeInfo>> pair in dyeConsumes)
        {
            CostumePrototype costumeDef   = GameData.Items.GetItemById(pair.Key).GetCostumePrototype();
            string type = costumeDef.type;
            int grade = costumeDef.grade;
            cost += Def.costumeDefinition.dyeCost[type].costs[grade - 1]; //-1은 0baseIndex
        }

        // The button wording comes from the dye type of the first costume only.
        string itemId                   = GameData.Items.GetItemById(dyeConsumes.GetFirstKey()).itemId;
        string dyeBtnText               = ST.GetDyeBtnText(Def.costumeDefinition.costumes[itemId].dyeType.ToString());
        _labelFanTalk.text              = string.Format(ST.Get("dyeConfirmFanTalkFormat"), dyeBtnText);
        _labelContent.text              = string.Format(ST.Get("dyeConfirmContentFormat"), dyeBtnText);
        _labelCost.text                 =  string.Format(ST.Get("format_digitGrouping"), cost);
    }

    public void OnClickDye()
    {
        if(!GameData.EnsureAssetEnough(RewardType.money, cost))
        {
            return;
        }

        UI.Disappear(this);

        // The flag is true only when the shown cost text is exactly "0".
        new Packet.DressDye(dyeConsumes, _labelCost.text == "0").Send(callback);
    }
}
