/*
 * Fills a costume detail view from the costume definitions. It shows the grade, name, part
 * category, stats and the tags that have category entries. When asked and when the player owns the
 * item, it also shows a durability bar. Awake must run first so both lists know how to bind their
 * rows, and subclasses add fields through OnSetCostumeId.
 */
using UnityEngine;
using UnityEngine.UI;

public class CostumeInfoSetter : MonoBehaviour
{
    [SerializeField] private UIStageStars _grade = null;
    [SerializeField] private Text _name = null;
    [SerializeField] private GameObject _durabilityObj;
    [SerializeField] private Image _progressDurability = null;
    [SerializeField] private Text _labelDurability = null;
    [SerializeField] private Text _category = null;
    [SerializeField] private ListItemSource _statList = null;

    [SerializeField] protected ListItemSource _tagList = null;
    
    private void Awake() {
        // The binders cast each row to its row type and hand it the data object added in
        // SetCostumeId, so the two lists must be filled with matching types.
        _statList.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
            CostumeStatListItemContext context = gameObject as CostumeStatListItemContext;
            context.data = dataObject as CostumeStatListItemContext.DataPrototype;
        };
        _tagList.Binder = delegate(int index, ListItemContext gameObject, object dataObject) {
            var context = gameObject as CostumeTagListItemContext;
            context.tagText = (string)dataObject;
        };
    }

    public void SetCostumeId(string costumeId, bool showDurability) {
        // Indexing the dictionary directly means an unknown costume id throws.
        var proto = Def.costumeDefinition.costumes[costumeId];
        _grade.score = proto.grade;
        _name.text = ST.GetCostumeName(costumeId);
        _category.text = ST.GetPartName(proto.type);
        _statList.Clear();
        for (int i = 0; i < proto.stats.Count; ++i) {
            // Stats at index 4 and above, the fifth onward, are marked isBlack.
            _statList.Add(new CostumeStatListItemContext.DataPrototype() {
                statInfo = proto.stats[i],
                category = Def.costumeDefinition.category[proto.type],
                isBlack = i > 3
            });
        }

        _tagList.Clear();
        for (int i = 0; i < proto.tag.Count; ++i) {
            var tag = proto.tag[i];
            // Tags without an entry in Def.costumeST.category are left out of the list.
            if (Def.costumeST.category.ContainsKey(tag)) {
                _tagList.Add(tag);
            }
        }

        OnSetCostumeId(costumeId);

        _durabilityObj.SetActive(showDurability);
        // Without an owned item the bar and label keep whatever the previous call set, though
        // their parent object is still shown.
        if (showDurability && GameData.Items.HaveItemByItemId(costumeId)) {
            CItem cItem = GameData.Items.GetItemByItemId(costumeId);
            int maxDurability = Def.costumeDefinition.gradeToDurability[proto.grade];
            // The cast keeps the ratio fractional. For example, durability 30 of 60 gives a bar
            // 460 × 0.5 = 230 wide and 42 high.
            _progressDurability.rectTransform.sizeDelta = new Vector2(460f * ((float)cItem.durability / maxDurability), 42f);
            _labelDurability.text = string.Format("{0}/{1}", cItem.durability, maxDurability);
        }
    }

    protected virtual void OnSetCostumeId(string costumeId) { }
}
