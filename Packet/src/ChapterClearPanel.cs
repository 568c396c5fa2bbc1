/*
 * Announces a cleared chapter. Init lists the gacha costume stock ids that the chapter opens and
 * fills in the message text. The effect and level-up sound start once the panel has fully
 * appeared, and the effect is hidden as the panel starts to leave. Its background setup is a
 * pooled spawn that does not call the base method.
 */
using UnityEngine;
using UnityEngine.UI;


public class ChapterClearPanel : PanelContext
{
    [SerializeField]
    Text _content;
    [SerializeField]
    GameObject _effectObj;

    [SerializeField]
    ListItemSource items;

    public ChapterClearPanel() : base()
    {
        _useLoadingCover = false;
        _showStatusBar = false;
    }

    protected override void Awake()
    {
        base.Awake();

        items.Binder = (index, gameObject, dataObject) =>
        {
            var item = gameObject as DressRoomStockListItemContext;
            item.data = (StockListItemUIAdapter)dataObject;
            item.index = index;
        };
    }

    public void Init(int clearChapterIdx)
    {
        items.Clear();

        // One list entry is added per stock id the definition returns for this chapter, each
        // unselected.
        foreach (var stockId in Def.stockDefinition.GetNewGachaCostumeIdList(clearChapterIdx))
        {
            items.Add(new ShopListItemContext.DataPrototype { stockId = stockId, isSelect = false, isDesign = false });
        }
        // Scrolls so the first entry is centered.
        items.GetComponent<UIGridEx>().SetCenterItemByIndex(0, 0.01f);

        _content.text = string.Format(ST.Get("ChapterClear_ContentFormat"), clearChapterIdx);
    }

    protected override void OnAppearFinish()
    {
        base.OnAppearFinish();

        _effectObj.SetActive(true);
        SoundManager.PlayOneShot("LevelUp");
    }

    protected override void OnDisappearStart()
    {
        base.OnDisappearStart();
        _effectObj.SetActive(false);
    }

    public override void InitBackground()
    {
        // Any earlier background and effect go back to the pool first, so repeated calls do not
        // stack instances. The effect is not spawned again here.
        if (_bg != null)
        {
            ObjectPool.Unspawn(_bg);
            _bg = null;
        }

        if (_bg_effect != null)
        {
            ObjectPool.Unspawn(_bg_effect);
            _bg_effect = null;
        }

        if (!_bgName.IsNullOrEmpty())
        {
            _bg = ObjectPool.Spawn(MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, _bgName));
            _bg.name = _bgName;

            // The background prefab must carry AvatarLighting, which is lit against this panel's
            // child AvatarArea. Shaders are then reapplied, and the object is moved under the back
            // camera's parent, keeping its local transform.
            _bg.GetComponent<AvatarLighting>().Init(this.GetComponentInChildren<AvatarArea>());
            RenderUtil.ReapplyShaders(_bg);

            Util.SetParentPreservingLocalTransform(_bg.transform, UI.instance.BackCamera.transform.parent);
        }
    }
}
