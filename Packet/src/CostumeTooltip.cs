/*
 * Shows one pooled costume tooltip under the UI root, fades it in, and removes it on demand. Show
 * first hides any earlier tooltip, spawns the prefab, fills it through the base class's costume
 * setter, then sizes the back panel to the tag rows and shifts the whole tooltip so the panel
 * stays inside a 1080 by 1920 area centred on the UI root. The static instance is the shared
 * state, and forceUnHide makes Hide do nothing.
 */
using UnityEngine;

public class CostumeTooltip : CostumeInfoSetter
{
	static CostumeTooltip instance = null;					// Singleton

	[SerializeField] private GameObject _objRemainDays = null;
	[SerializeField] private UnityEngine.UI.Text _remainDays = null;

	[SerializeField] private RectTransform _backT = null;					// 뒷판 사이즈를 조정하기 위해.
	[SerializeField] private GameObject _newBrandMarker = null;

	/// <summary>
	/// While true, Hide returns at once and leaves the current instance in place.
	/// </summary>
	public static bool forceUnHide;

	
	public static void Show(string costumeId, Vector3 localPos, bool showDurability)
	{
		// Keeps at most one tooltip referenced; any earlier one goes back to the pool first.
		Hide();

		instance = ObjectPool.SpawnChild(UI.instance.gameObject, 
										 MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.Resource,
																									 "Prefab/UIComponent/CostumeTooltip")
									     ).GetComponent< CostumeTooltip >();
		instance.transform.localPosition = localPos;
		
		instance.SetCostumeId(costumeId, showDurability);

		instance.UpdateBackRect();

		// Drives the CanvasGroup alpha with the values RollUp produces, eased in and out.
		Util.RollUp( instance, 0.2f, 0f, 1f, v => { instance.GetComponent<CanvasGroup>().alpha = v; }, null, Util.EasedInOutValue );
	}

	public static void Show(CItem item, Vector3 localPos)
	{
		Show(item.itemId, localPos, true);
		instance.UpdateBackRect();
	}

	public static void Hide()
	{
		if (forceUnHide)
			return;
		
		if(instance != null)
		{
			ObjectPool.Unspawn(instance.gameObject);
			instance = null;
		}
	}
	
	public static bool IsVisible()
	{
		return instance != null;
	}

	/// <summary>
	/// For a brand-new item found in GameData, the expiry is the creation date read from its object
	/// id plus the configured period; the synced UTC now is subtracted to get the time left.
	/// </summary>
	private void UpdateHavingCnt(string itemId)
	{
		CItem baseItem = GameData.Items.GetItemByItemId(itemId);
		if (baseItem != null && baseItem.IsBrandnewItem()) {
			System.DateTime expireUtcTime = Util.GetDateFromObjectId (baseItem.id).
				AddDays (Def.generalDefinition.brandnewItemPeriodDay);
			
			System.TimeSpan diffTime = expireUtcTime - Util.SyncUtcNow;

			_remainDays.text = ST.GetShortFormattedRemainTime (diffTime);

			_objRemainDays.gameObject.SetActive (true);

			// Two tags per row, rounded up: 7 tags give 4 rows and 9 give 5. Up to 4 rows the
			// label sits at y -315, and each extra row moves it down one cell height.
			int numRows = (_tagList.Count + 1) / 2;
			if (numRows <= 4) {
				_objRemainDays.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, -315f);
			}
			else {
				_objRemainDays.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, -315 - _tagList.GetComponent<UIGridN> ().cellHeight * (numRows - 4));
			}
		} else {
			_objRemainDays.gameObject.SetActive (false);
		}
	}

	protected override void OnSetCostumeId(string costumeId)
	{
		UpdateHavingCnt (costumeId);
	}
	
	private void UpdateBackRect()
	{
		// Height follows the same row rule: 845 up to 4 rows, and 6 rows add two cell heights.
		int numRows = (_tagList.Count + 1) / 2;
		if (numRows <= 4) {
			_backT.sizeDelta = new Vector2 (500f, 845f);
		} else {
			_backT.sizeDelta = new Vector2 (500f, 845f + _tagList.GetComponent<UIGridN> ().cellHeight * (numRows - 4));
		}

		Vector3[] refCornerWorld = new Vector3[4]; //backT의 월드좌표 코너 들. 정방으로 한다는 전제로
		// Corners come back as bottom-left, top-left, top-right, bottom-right, so indices 0 and 2
		// are opposite corners.
		_backT.GetWorldCorners(refCornerWorld);

		Vector3 refLeftBottom = UI.instance.transform.InverseTransformPoint(refCornerWorld[0]);	//backT의 좌하단
		Vector3 refRightTop = UI.instance.transform.InverseTransformPoint(refCornerWorld[2]);		//backT의 우상단

		float xMove = 0;
		// A left edge at -600 gives xMove -60, and translating by -xMove moves the tooltip 60
		// right. The left edge is checked first, so when both edges overflow only the left one is
		// corrected.
		if (refLeftBottom.x < -540f)
		{
			xMove = refLeftBottom.x + 540f;
		}
		else if (refRightTop.x > 540f)
		{
			xMove = refRightTop.x - 540f;
		}

		float yMove = 0;
		// The same clamp applies vertically, against -960 and 960.
		if (refLeftBottom.y < -960f)
		{
			yMove = refLeftBottom.y + 960;
		}
		else if (refRightTop.y > 960f)
		{
			yMove = refRightTop.y - 960f;
		}
		
		transform.Translate(new Vector3(-xMove, -yMove, 0));
	}
}
