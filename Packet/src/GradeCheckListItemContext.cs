/*
 * Colors and fills one membership grade row from the roulette pack at the row's index, and marks
 * the row when that index equals the VIP index. The static constructor fills the two
 * grade-to-color maps once, keyed by grade name. UpdateUI looks the colors up by the pack's grade,
 * so a grade other than bronze, silver, gold, platinum or diamond has no entry. Setting Data
 * triggers the refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class GradeCheckListItemContext : ListItemContext
{
	public class DataPrototype
	{
		/// <summary>
		/// index selects the roulette pack; when it equals vipIndex, the row is drawn as the
		/// player's own.
		/// </summary>
		public int index;

		public int vipIndex;

		public DataPrototype(int index, int vipIndex)
		{
			this.index = index;
			this.vipIndex = vipIndex;
		}
	}

	/// <summary>
	/// Shared by all rows and filled in the static constructor: the background color for each grade
	/// name.
	/// </summary>
	public static Map<Color> bgColorMap = new Map<Color>();

	/// <summary>
	/// The text and coupon tint for each grade name, using the same keys as bgColorMap.
	/// </summary>
	public static Map<Color> fontColorMap = new Map<Color>();

	[SerializeField]
	private Image _bg;

	[SerializeField]
	private Image _coupon;

	[SerializeField]
	private Text _couponName;

	[SerializeField]
	private Text _dcRate;

	[SerializeField]
	private Text _couponNum;

	[SerializeField]
	private Text _condition;

	[SerializeField]
	private Image _meMarker;

	private GradeCheckListItemContext.DataPrototype _data;

	private static Color normalConditionFontColor = new Color(0.65f, 0.65f, 0.658f);

	private static Color isMeConditionFontColor = new Color(0.231f, 1f, 0.345f);

	public GradeCheckListItemContext.DataPrototype Data
	{
		get
		{
			return this._data;
		}
		set
		{
			this._data = value;
			this.UpdateUI();
		}
	}

	static GradeCheckListItemContext()
	{
		GradeCheckListItemContext.bgColorMap.Add("bronze", new Color(0.227f, 0.203f, 0.415f));
		GradeCheckListItemContext.bgColorMap.Add("silver", new Color(0.27f, 0.27f, 0.27f));
		GradeCheckListItemContext.bgColorMap.Add("gold", new Color(0.419f, 0.305f, 0.145f));
		GradeCheckListItemContext.bgColorMap.Add("platinum", new Color(0.431f, 0.176f, 0.121f));
		GradeCheckListItemContext.bgColorMap.Add("diamond", new Color(0.427f, 0.082f, 0.388f));
		GradeCheckListItemContext.fontColorMap.Add("bronze", new Color(0.6f, 0.415f, 0.682f));
		GradeCheckListItemContext.fontColorMap.Add("silver", new Color(0.658f, 0.717f, 0.945f));
		GradeCheckListItemContext.fontColorMap.Add("gold", new Color(1f, 0.792f, 0.623f));
		GradeCheckListItemContext.fontColorMap.Add("platinum", new Color(1f, 0.588f, 0.56f));
		GradeCheckListItemContext.fontColorMap.Add("diamond", new Color(0.964f, 0.447f, 0.976f));
	}

	private void UpdateUI()
	{
		CMembershipDefinition.RoulettePackPrototype roulettePackPrototype = Def.membershipDefinition.roulettePack[this._data.index];
		bool flag = this._data.index == this._data.vipIndex;
		string grade = roulettePackPrototype.grade;
		this._bg.color = GradeCheckListItemContext.bgColorMap[grade];
		this._coupon.color = GradeCheckListItemContext.fontColorMap[grade];
		this._couponName.color = GradeCheckListItemContext.fontColorMap[grade];
		this._dcRate.color = GradeCheckListItemContext.fontColorMap[grade];
		this._couponNum.color = GradeCheckListItemContext.fontColorMap[grade];
		this._meMarker.gameObject.SetActive(flag);
		// The condition text takes the green-leaning color on the player's own row and the grey
		// one on every other row.
		this._condition.color = ((!flag) ? GradeCheckListItemContext.normalConditionFontColor : GradeCheckListItemContext.isMeConditionFontColor);
		// The coupon name comes from the first reward parameter, read as a string key.
		this._couponName.text = ST.GetRouletteST(roulettePackPrototype.reward.param[0] as string, null);
		int haveNewItem = roulettePackPrototype.haveNewItem;
		// A haveNewItem of 0 shows the all-users condition; any other value, for example 3, is
		// formatted into the normal condition string.
		if (haveNewItem == 0)
		{
			this._condition.text = ST.Get("vipGradeConditionAllUser", null);
		}
		else
		{
			this._condition.text = string.Format(ST.Get("vipGradeConditionNormal", null), haveNewItem);
		}
	}
}
