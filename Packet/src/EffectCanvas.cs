/*
 * Plays reward-gain effects on a UI canvas: pooled sprites burst out from a source position, fly
 * to an asset indicator, and then the indicator's number rolls from the old value to the new one.
 * For money, gem, energy, exp and other-gender costumes, the destination is either the real status
 * bar or hidden dummy panels inside this canvas. The dummy panels are faded in before the count
 * and faded out after it. A per-type reservation counter tells this canvas that a flying animation
 * is coming, so the account-change handlers subscribed in Init skip their own count and the panel
 * stays up until the last reserved animation ends. Awake must build the template map, and Start
 * must seed the counters, before Init or StartAnimation are used.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The canvas is itself an IRepresentativeAssetIndicator, the virtual one. Callers tell it apart
/// from the status bar by comparing GetHashCode results with this object's.
/// </summary>
public class EffectCanvas : MonoBehaviour, IRepresentativeAssetIndicator
{
#region RefferencedObjects
	/// <summary>
	/// Dummy indicator panels. Each is shown by setting its alpha from 0 to 1, and hidden by fading
	/// it back and deactivating it.
	/// </summary>
	public CanvasGroup _gemGroup;
	public CanvasGroup _moneyGroup;
	public CanvasGroup _energyGroup;
	public CanvasGroup _expGroup;
	public CanvasGroup _myBagGroup;
	public CanvasGroup _ticketGroup;
	public CanvasGroup _otherMoneyGroup;
	public CanvasGroup _messengerGroup;
	public CanvasGroup _dailyGiftGroup;
	
	/// <summary>
	/// Labels and slider written by the property setters below and by the count callbacks in
	/// _TextAnim.
	/// </summary>
	public Text _labelMoney;
	public Text _labelGem;
	public Text _labelEnergy;
	public Text _labelLev;
	public Slider _progressExp;

	/// <summary>
	/// One image and label serve all four ticket types. When a panel is shown, its sprite and color
	/// are copied from the matching template.
	/// </summary>
	public Image _ticketImage;
	public Text _labelTicket;

	/// <summary>
	/// Shared by ctMoney, ptMoney and adMoney in the same way as the ticket image and label.
	/// </summary>
	public Image _otherMoneyImage;
	public Text _labelOtherMoney;



	/// <summary>
	/// Used only by the daily gift exp animation, which loads its template through it.
	/// </summary>
	[SerializeField] PrefabLoader _prefabLoader;
#endregion

	/// <summary>
	/// Filled in Awake from children named "template/&lt;enum name&gt;". Types with no such child
	/// have no entry, and GetTemplate returns null for them.
	/// </summary>
	Dictionary<RewardType, UIAnimatableObject> templates = new Dictionary<RewardType, UIAnimatableObject>();
	/// <summary>
	/// Count of pending animations per type. While it is above zero, event-driven text counts are
	/// skipped and dummy panels are not deactivated at the end of a fade.
	/// </summary>
	Dictionary<RewardType, int> reservedAnimations = new Dictionary<RewardType, int>();
	/// <summary>
	/// Newest finish time per type. Each _StartAnimation run waits three seconds past the latest
	/// value in this map before it force-hides its panel.
	/// </summary>
	Dictionary<RewardType, float> lastAnimFinishTimeMap = new Dictionary<RewardType, float>();

	/// <summary>
	/// The "+ N" text shown next to the target. Instances are taken from and returned to
	/// ObjectPool.
	/// </summary>
	GameObject earnInfo;

	private void Awake()
	{
		// assign template gameObjects
		foreach (RewardType type in Enum.GetValues(typeof(RewardType)))
		{
			// Looks up the child named after the enum value, e.g. "template/gem".
			Transform transform = this.transform.Find("template/" + type.ToString());
			if (transform != null)
			{
				UIAnimatableObject animatable = transform.GetComponent<UIAnimatableObject>();
				templates[type] = animatable;
			}
		}
		// The earnInfoText child must exist, because .gameObject is read on the result of Find.
		earnInfo = transform.Find("template/earnInfoText").gameObject;
	}

	private void Start()
	{
		// The dummy panels start hidden and appear only when EnsureIndicatorActive shows one for
		// an animation.
		_gemGroup.gameObject.SetActive(false);
		_moneyGroup.gameObject.SetActive(false);
		_energyGroup.gameObject.SetActive(false);
		_expGroup.gameObject.SetActive(false);
		_myBagGroup.gameObject.SetActive(false);
		_ticketGroup.gameObject.SetActive(false);
		_otherMoneyGroup.gameObject.SetActive(false);

		_dailyGiftGroup.gameObject.SetActive(false);

		// Seeds a counter for every type except none. ReserveAnimation only raises counters that
		// already exist, so reservations made before Start are ignored.
		foreach (RewardType type in Enum.GetValues(typeof(RewardType)))
		{
			if (type == RewardType.none) continue;
			reservedAnimations[type] = 0;
		}
	}

#region Assets
	/// <summary>
	/// The money and gem setters only write when the label is active in the hierarchy. Values are
	/// formatted with the string table's digit-grouping format.
	/// </summary>
	public int money { set { if (_labelMoney.gameObject.activeInHierarchy) _labelMoney.text = string.Format(ST.Get("format_digitGrouping"), value);  } }
	public int gem { set { if (_labelGem.gameObject.activeInHierarchy) _labelGem.text = string.Format(ST.Get("format_digitGrouping"), value); } }
	public int energy
	{ 
		set
		{
			// Shows current over maximum energy, e.g. "3 / 10".
			_labelEnergy.text = string.Format("{0} / {1}", value, GameData.Account.energy.GetMaxValue());
		}
	}
	public int exp
	{
		set
		{
			// The slider holds the fraction of the current level already earned. For example, if
			// the level spans 100 to 200 exp, a value of 150 sets the slider to 0.5.
			int lev = Def.expDefinition.GetLevByExp(value);
			_labelLev.text = "Lv." + lev;
			int low = Def.expDefinition.GetMinExpByLev(lev);
			int high = Def.expDefinition.GetMaxExpByLev(lev);
			_progressExp.value = (float)(value - low) / (float)(high - low);
		}
	}
	StatusBar StatusBar { get { return UI.instance.statusBar; } }
#endregion

#region IRepresentativeAssetIndicator
	/// <summary>
	/// Fly-destination images inside the hidden dummy panels, found by path on each call. GetTarget
	/// uses them when this canvas is the chosen indicator.
	/// </summary>
	public GameObject GetGemImage() { return this.transform.Find("Hidden Property Indicators/Gem Group dummy/i-Gem").gameObject; }
	public GameObject GetMoneyImage() { return this.transform.Find("Hidden Property Indicators/Money Group dummy/i-Money").gameObject; }
	public GameObject GetEnergyImage() { return this.transform.Find("Hidden Property Indicators/Energy Group dummy/i-Energy").gameObject; }
	public GameObject GetExpImage() { return this.transform.Find("Hidden Property Indicators/Exp Group dummy/progress").gameObject; }
	public GameObject GetMessengerImage() { return this.transform.Find("Hidden Property Indicators/Messenger Group dummy").gameObject; }
	/// <summary>
	/// Returning true makes _TextAnim fade this canvas's panels in and out around the count.
	/// </summary>
	bool IRepresentativeAssetIndicator.IsVirtualIndicator() { return true; }
	/// <summary>
	/// 이펙트가 표현될 실제 인디케이터 프로퍼티를 가져옴. 화면에 나타나 있는 여부에 따라 가상 인디케이터(this)를 반환하기도 함
	/// </summary>
	/// <param name="type">자산</param>
	/// <param name="diff">주어진 회계항목 수량의 증감. 증가의 경우 양이, 감소의 경우 음이 되어야 함</param>
	IRepresentativeAssetIndicator GetAvailableIndicator(RewardType type, int diff=0)
	{
		// For the five status-bar types, the real status bar is used when the top panel shows it
		// or when the change is a decrease. For example, money -50 with no status bar visible
		// still goes to the status bar, so losses never pop up a dummy panel. All other types use
		// this canvas.
		switch (type)
		{
			case RewardType.gem:
			case RewardType.money:
			case RewardType.exp:
			case RewardType.costume_other_gender:
			case RewardType.energy:
				return (UI.GetTopPanelContext().ShowStatusBar || diff < 0) ? (IRepresentativeAssetIndicator)this.StatusBar : (IRepresentativeAssetIndicator)this;
			default:
				return this;
		}
	}
#endregion

	UIAnimatableObject GetTemplate(RewardType type)
	{
		return templates.ContainsKey(type) ? templates[type] : null;
	}

	/// <summary>
	/// Calls GetAvailableIndicator with a diff of 0, so for the status-bar types the destination
	/// depends only on whether the status bar is shown. Returns null for unlisted types, which
	/// makes _StartAnimation play a burst with no flight.
	/// </summary>
	GameObject GetTarget(RewardType type)
	{
		IRepresentativeAssetIndicator indicator = GetAvailableIndicator(type);
		switch (type)
		{
			case RewardType.money: return indicator.GetMoneyImage().gameObject;
			case RewardType.gem: return indicator.GetGemImage().gameObject;
			case RewardType.energy: return indicator.GetEnergyImage().gameObject;
			case RewardType.exp: return indicator.GetExpImage().gameObject;
			case RewardType.costume_other_gender: return indicator.GetMessengerImage().gameObject;
			case RewardType.ptTicket: case RewardType.gachaTicket: case RewardType.sBoxVoucher: case RewardType.adTicket: return _ticketImage.gameObject;
			case RewardType.costume: case RewardType.material: return _myBagGroup.gameObject;
			case RewardType.ctMoney : case RewardType.ptMoney: case RewardType.adMoney: return _otherMoneyImage.gameObject;
			case RewardType.dmExp: return _dailyGiftGroup.gameObject;
			default: return null;
		}
	}
	
	bool HasReservedAnimation(RewardType type)
	{
		return reservedAnimations.ContainsKey(type) && reservedAnimations[type] > 0;
	}

	void DecreaseReservedAnimation(RewardType type)
	{
		// Clamped so that extra releases cannot push a counter below zero.
		reservedAnimations[type] = Mathf.Max(0, reservedAnimations[type] - 1);
	}

#region public methods
	public void Init()
	{
		// The guard keeps repeated Init calls from subscribing the handlers twice, which would run
		// two counts for every change.
		if (!initialized)
		{
			// Each handler receives the signed change after the account already holds the new
			// value, so isAlreadyAdded is true and the count runs from value minus diff up to
			// value.
			GameData.Account.OnChangeMoney += (diff) =>
			{
				StartCoroutine(_TextAnim(GetAvailableIndicator(RewardType.money, diff), RewardType.money, diff, true));
			};

			GameData.Account.OnChangeGem += (diff) =>
			{
				StartCoroutine(_TextAnim(GetAvailableIndicator(RewardType.gem, diff), RewardType.gem, diff, true));
			};

			GameData.Account.OnChangeEnergy += (diff) =>
			{
				StartCoroutine(_TextAnim(GetAvailableIndicator(RewardType.energy, diff), RewardType.energy, diff, true));
			};

			GameData.Account.OnChangeExp += (diff) =>
			{
				StartCoroutine(_TextAnim(GetAvailableIndicator(RewardType.exp, diff), RewardType.exp, diff, true));
			};
			initialized = true;
		}
	}

	/// <summary>
	/// Each reservation is released by exactly one DecreaseReservedAnimation at the end of the
	/// matching flying animation. Types without a seeded counter are ignored.
	/// </summary>
	public void ReserveAnimation(RewardType type)
	{
		if (reservedAnimations.ContainsKey(type))
			reservedAnimations[type]++;
	}

	/// <summary>
	/// Costume, material and daily-gift exp rewards fly a single item. Every other type goes to the
	/// amount-based particle animation. fromObject must not be null, because its position is read.
	/// </summary>
	public void StartAnimation(CReward reward, GameObject fromObject, bool isAlreadyAdded = true, Action onFinish = null)
	{
		switch (reward.type)
		{
			case RewardType.costume:
				StartCoroutine(_StartGainCostumeAnimation(reward, fromObject.transform.position, isAlreadyAdded, onFinish));
				break;
			case RewardType.material:
				StartCoroutine(_StartGainMaterialAnimation(reward, fromObject.transform.position, isAlreadyAdded, onFinish));
				break;
			case RewardType.dmExp:
				StartCoroutine(_StartGainDailyGiftExpAnimation(reward, fromObject.transform.position, onFinish));
				break;
			default:
				StartAnimation(reward.type, reward.GetAmount(), fromObject, isAlreadyAdded, onFinish);
				break;
		}
	}
	public void StartAnimation(RewardType type, int amount, GameObject fromObject, bool isAlreadyAdded, Action onFinish = null)
	{
		StartCoroutine(_StartAnimation(type, amount, fromObject.transform.position, isAlreadyAdded, onFinish));
	}
#endregion

#region PlayEffect
	/// <summary>
	/// Types without their own case play the exp sound.
	/// </summary>
	void PlayGetAssetEffectSound(RewardType type)
	{
		switch (type)
		{
			case RewardType.gem: SoundManager.PlayOneShot("GetGem"); break;
			case RewardType.money: SoundManager.PlayOneShot("GetMoney"); break;
			case RewardType.energy: SoundManager.PlayOneShot("GetEnergy"); break;
			case RewardType.exp: SoundManager.PlayOneShot("GetExp"); break;
			case RewardType.costume: SoundManager.PlayOneShot("TournamentLoseBip"); break;
			case RewardType.design: SoundManager.PlayOneShot("TournamentLoseBip"); break;
			case RewardType.material: SoundManager.PlayOneShot("TournamentLoseBip"); break;
			case RewardType.costume_other_gender: SoundManager.PlayOneShot("TournamentLoseBip"); break;
			case RewardType.roulette: SoundManager.PlayOneShot("GetRoulette"); break;
			default: SoundManager.PlayOneShot("GetExp"); break;
		}
	}

#endregion

#region UI animation
	Coroutine EnsureIndicatorActive(IRepresentativeAssetIndicator indicator, RewardType type, int alreadyAddedAmount, bool isAleradyAdded)
	{
		// Only acts on this canvas's dummy panels. It returns null for the status bar or for
		// unlisted types, and a null yield simply waits one frame.
		if (indicator.GetHashCode() == this.GetHashCode())
		{
			CanvasGroup indicatorGroup = null;
			Text text = null;
			int value = 0;
			Image imgIndicator = null;
			Image imgSource = null;
			switch (type)
			{
				case RewardType.gem:
					indicatorGroup = _gemGroup;
					text = _labelGem;
					// With isAleradyAdded set, the panel first shows the value before the gain.
					// For example, gem 120 after a gain of 20 displays 100, and the later count
					// rolls it up to 120.
					value = (isAleradyAdded) ? GameData.Account.gem - alreadyAddedAmount : GameData.Account.gem;
					break;
				case RewardType.money:
					indicatorGroup = _moneyGroup;
					text = _labelMoney;
					value = (isAleradyAdded) ? GameData.Account.money - alreadyAddedAmount : GameData.Account.money;
					break;
				case RewardType.energy:
					indicatorGroup = _energyGroup;
					text = _labelEnergy;
					value = (isAleradyAdded) ? GameData.Account.energy.GetCurrentValue().valueCurrent - alreadyAddedAmount : GameData.Account.energy.GetCurrentValue().valueCurrent;
					break;
				case RewardType.exp:
					indicatorGroup = _expGroup;
					text = _labelLev;
					value = (isAleradyAdded) ? GameData.Account.exp - alreadyAddedAmount : GameData.Account.exp;
					break;
				// Bag and messenger panels have no label or value; only their group is shown.
				case RewardType.costume: case RewardType.material:
					indicatorGroup = _myBagGroup;
					break;
				case RewardType.costume_other_gender:
					indicatorGroup = _messengerGroup;
					break;
				case RewardType.ptTicket:
					indicatorGroup = _ticketGroup;
					value = (isAleradyAdded) ? GameData.Account.ptTicket - alreadyAddedAmount : GameData.Account.ptTicket;
					text = _labelTicket;
					imgIndicator = _ticketImage;
					// Indexes the template map directly, so the ptTicket template child must
					// exist. The same holds for the other ticket and currency cases below.
					imgSource = templates[RewardType.ptTicket].GetComponent<Image>();
					break;
				case RewardType.ptMoney:
					indicatorGroup = _otherMoneyGroup;
					value = (isAleradyAdded) ? GameData.Account.ptMoney - alreadyAddedAmount : GameData.Account.ptMoney;
					text = _labelOtherMoney;
					imgIndicator = _otherMoneyImage;
					imgSource = templates[RewardType.ptMoney].GetComponent<Image>();
					break;
				case RewardType.ctMoney:
					indicatorGroup = _otherMoneyGroup;
					value = (isAleradyAdded) ? GameData.Account.ctMoney - alreadyAddedAmount : GameData.Account.ctMoney;
					text = _labelOtherMoney;
					imgIndicator = _otherMoneyImage;
					imgSource = templates[RewardType.ctMoney].GetComponent<Image>();
					break;
				case RewardType.adMoney:
					indicatorGroup = _otherMoneyGroup;
					value = (isAleradyAdded) ? GameData.Account.adMoney - alreadyAddedAmount : GameData.Account.adMoney;
					text = _labelOtherMoney;
					imgIndicator = _otherMoneyImage;
					imgSource = templates[RewardType.adMoney].GetComponent<Image>();
					break;
				case RewardType.gachaTicket:
					indicatorGroup = _ticketGroup;
					value = (isAleradyAdded) ? GameData.Account.gachaTicket - alreadyAddedAmount : GameData.Account.gachaTicket;
					text = _labelTicket;
					imgIndicator = _ticketImage;
					imgSource = templates[RewardType.gachaTicket].GetComponent<Image>();
					break;
				case RewardType.sBoxVoucher:
					indicatorGroup = _ticketGroup;
					value = (isAleradyAdded) ? GameData.Account.sBoxVoucher - alreadyAddedAmount : GameData.Account.sBoxVoucher;
					text = _labelTicket;
					imgIndicator = _ticketImage;
					imgSource = templates[RewardType.sBoxVoucher].GetComponent<Image>();
					break;
				case RewardType.adTicket:
					indicatorGroup = _ticketGroup;
					value = (isAleradyAdded) ? GameData.Account.adTicket - alreadyAddedAmount : GameData.Account.adTicket;
					text = _labelTicket;
					imgIndicator = _ticketImage;
					imgSource = templates[RewardType.adTicket].GetComponent<Image>();
					break;
				default:
					return null;
			}
			if (indicatorGroup != null)
			{
				indicatorGroup.gameObject.SetActive(true);
				switch (type)
				{
					case RewardType.energy:
						// Energy and exp reuse the same formats as the energy and exp setters.
						// Their labels are always set in the first switch.
						text.text = string.Format("{0} / {1}", value, GameData.Account.energy.GetMaxValue());
						break;
					case RewardType.exp:
						int lev = Def.expDefinition.GetLevByExp(value);
						text.text = "Lv." + lev;
						int low = Def.expDefinition.GetMinExpByLev(lev);
						int high = Def.expDefinition.GetMaxExpByLev(lev);
						_progressExp.value = (float)(value - low) / (float)(high - low);
						break;
					default:
						if (text != null)
							text.text = string.Format(ST.Get("format_digitGrouping"), value);
						if (imgIndicator != null)
						{
							// Makes the shared ticket or currency image look like the reward type
							// that is arriving.
							imgIndicator.sprite = imgSource.sprite;
							imgIndicator.color = imgSource.color;
						}
						break;
				}
				// Returns the fade-in as a coroutine, so callers can either yield on it or let it
				// run alongside the flight.
				return Util.RollUp(this, 0.3f, 0.0f, 1.0f, (a) => {
					indicatorGroup.alpha = a;
				});
			}
		}
		return null;
	}

	/// <summary>
	/// Same type-to-panel mapping as EnsureIndicatorActive, but with no label or value. It is used
	/// for fading out and for the delayed hide.
	/// </summary>
	CanvasGroup GetIndicatorGroup(RewardType type)
	{
		CanvasGroup indicatorGroup = null;
		switch (type)
		{
			case RewardType.gem:
				indicatorGroup = _gemGroup;
				break;
			case RewardType.money:
				indicatorGroup = _moneyGroup;
				break;
			case RewardType.energy:
				indicatorGroup = _energyGroup;
				break;
			case RewardType.exp:
				indicatorGroup = _expGroup;
				break;
			case RewardType.costume:
				indicatorGroup = _myBagGroup;
				break;
			case RewardType.material:
				indicatorGroup = _myBagGroup;
				break;
			case RewardType.costume_other_gender:
				indicatorGroup = _messengerGroup;
				break;
			case RewardType.ptTicket: case RewardType.gachaTicket: case RewardType.sBoxVoucher: case RewardType.adTicket:
				indicatorGroup = _ticketGroup;
				break;
			case RewardType.ctMoney: case RewardType.ptMoney: case RewardType.adMoney:
				indicatorGroup = _otherMoneyGroup;
				break;
			default:
				return null;
		}
		return indicatorGroup;
	}

	Coroutine EnsureDummyIndicatorInactive(IRepresentativeAssetIndicator indicator, RewardType type)
	{
		if (indicator.GetHashCode() == this.GetHashCode())
		{
			var indicatorGroup = GetIndicatorGroup(type);
			// Refreshes the status bar first, so that the real bar shows the final values once the
			// dummy panel fades away.
			if (StatusBar.isActiveAndEnabled)
				StatusBar.Refresh();
			if (indicatorGroup != null)
			{
				return Util.RollUp(this, 0.3f, 1.0f, 0.0f, (a) => {
					indicatorGroup.alpha = a;
				}, null, null, () =>
				{
					// Deactivates the panel only if no further animation of this type is pending.
					// A queued animation therefore keeps the panel on screen.
					if (!HasReservedAnimation(type))
						indicatorGroup.gameObject.SetActive(false);
				});
			}
        }
		return null;
	}

	const float increaseTextAnimDuration = 0.6f;
	/// <summary>
	/// byAnim marks calls made from a flying animation. Those calls always run, and they leave
	/// fading to the caller. Calls from the change events run only when no animation is reserved
	/// for the type.
	/// </summary>
	IEnumerator _TextAnim(IRepresentativeAssetIndicator indicator, RewardType type, int alreadyAddedAmount, bool isAlreadyAdded, bool byAnim=false)
	{
		if (byAnim || !HasReservedAnimation(type))
		{
			// Only gains show a dummy panel. Losses are already routed to the status bar by
			// GetAvailableIndicator.
			bool increase = alreadyAddedAmount > 0;
			if (!byAnim && indicator.IsVirtualIndicator() && increase)
			{
				yield return EnsureIndicatorActive(indicator, type, alreadyAddedAmount, isAlreadyAdded);
			}
			switch (type)
			{
				case RewardType.gem:
					// If the amount is already in the account, the count runs from current minus
					// amount up to current. Otherwise it runs from current up to current plus
					// amount. For example, money 500 with 100 already added counts 400 to 500.
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, GameData.Account.gem - alreadyAddedAmount, GameData.Account.gem, (c) => { indicator.gem = c; });
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, GameData.Account.gem, GameData.Account.gem + alreadyAddedAmount, (c) => { indicator.gem = c; });
					break;
				case RewardType.money:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, GameData.Account.money - alreadyAddedAmount, GameData.Account.money, (c) => { indicator.money = c; });
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, GameData.Account.money, GameData.Account.money + alreadyAddedAmount, (c) => { indicator.money = c; });
					break;
				case RewardType.energy:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, GameData.Account.energy.UpdateValueLastUpdateTime().value - alreadyAddedAmount, GameData.Account.energy.value, (c) => { indicator.energy = c; });
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, GameData.Account.energy.UpdateValueLastUpdateTime().value, GameData.Account.energy.value + alreadyAddedAmount, (c) => { indicator.energy = c; });
					break;
				case RewardType.exp:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, GameData.Account.exp - alreadyAddedAmount, GameData.Account.exp, (c) => { indicator.exp = c; });
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, GameData.Account.exp, GameData.Account.exp + alreadyAddedAmount, (c) => { indicator.exp = c; });
					break;
				// Secondary currencies and tickets are not on the indicator interface, so their
				// counts write straight into the shared labels on this canvas. Types not listed
				// here, such as costume, get no count.
				case RewardType.ctMoney:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)(GameData.Account.ctMoney - alreadyAddedAmount), (float)GameData.Account.ctMoney, (v) => { _labelOtherMoney.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)GameData.Account.ctMoney, (float)(GameData.Account.ctMoney + alreadyAddedAmount), (v) => { _labelOtherMoney.text = string.Format(ST.Get("format_digitGrouping"), v); });
					break;
				case RewardType.ptMoney:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)(GameData.Account.ptMoney - alreadyAddedAmount), (float)GameData.Account.ptMoney, (v) => { _labelOtherMoney.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)GameData.Account.ptMoney, (float)(GameData.Account.ptMoney + alreadyAddedAmount), (v) => { _labelOtherMoney.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					break;
				case RewardType.adMoney:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)(GameData.Account.adMoney - alreadyAddedAmount), (float)GameData.Account.adMoney, (v) => { _labelOtherMoney.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)GameData.Account.adMoney, (float)(GameData.Account.adMoney + alreadyAddedAmount), (v) => { _labelOtherMoney.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					break;
				case RewardType.gachaTicket:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)(GameData.Account.gachaTicket - alreadyAddedAmount), (float)GameData.Account.gachaTicket, (v) => { _labelTicket.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)GameData.Account.gachaTicket, (float)(GameData.Account.gachaTicket + alreadyAddedAmount), (v) => { _labelTicket.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					break;
				case RewardType.sBoxVoucher:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)(GameData.Account.sBoxVoucher - alreadyAddedAmount), (float)GameData.Account.sBoxVoucher, (v) => { _labelTicket.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)GameData.Account.sBoxVoucher, (float)(GameData.Account.sBoxVoucher + alreadyAddedAmount), (v) => { _labelTicket.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					break;
				case RewardType.adTicket:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)(GameData.Account.adTicket - alreadyAddedAmount), (float)GameData.Account.adTicket, (v) => { _labelTicket.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)GameData.Account.adTicket, (float)(GameData.Account.adTicket + alreadyAddedAmount), (v) => { _labelTicket.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					break;
				case RewardType.ptTicket:
					if (isAlreadyAdded)
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)(GameData.Account.ptTicket - alreadyAddedAmount), (float)GameData.Account.ptTicket, (v) => { _labelTicket.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					else
						yield return Util.RollUp(this, increaseTextAnimDuration, (float)GameData.Account.ptTicket, (float)(GameData.Account.ptTicket + alreadyAddedAmount), (v) => { _labelTicket.text = string.Format(ST.Get("format_digitGrouping"), v); } );
					break;
			}
			// Mirrors the fade-in condition. Panels used by flying animations are hidden by those
			// animations instead.
			if (!byAnim && indicator.IsVirtualIndicator() && increase)
			{
				yield return EnsureDummyIndicatorInactive(indicator, type);
			}
		}
	}
	IEnumerator _EarnInfoAnim(RewardType type, int amount, GameObject targetIndicator)
	{
		// No "+ N" text is shown for costumes, exp or none.
		if (type == RewardType.costume || type == RewardType.exp || type == RewardType.none) yield break;
		GameObject textObj = ObjectPool.Spawn(earnInfo);
		Util.SetParentNoPreservingLocalTransform(textObj.transform, transform);
		var animatable = textObj.GetComponent<UIAnimatableObject>();
		var text = textObj.GetComponent<Text>();
		// Places the text 30 units below the target indicator.
		textObj.transform.position = targetIndicator.transform.position + new Vector3(0, -30, 0);
		textObj.SetActive(true);
		animatable.Init();
		animatable.FadeIn(0.3f);
		// The count time grows with the number of digits. For example, 1000 gives 0.6 s, 100 gives
		// 0.4 s, and 1 gives 0 s.
		float duration = Mathf.Log10(amount) * 0.2f;
		yield return Util.RollUp(this, duration, 0f, (float)amount, v => { text.text = string.Format("+ {0}", string.Format(ST.Get("format_digitGrouping"), (int) v)); });
		yield return new WaitForSeconds(0.3f);
		yield return animatable.FadeOut(0.3f);
		ObjectPool.Unspawn(textObj);
	}

	// 애니메이션할 오브젝트 개수를 피드백을 받아 조정한다
	int GetParticleNumber(RewardType type, int number)
	{
		// The particle count is capped at 50, whatever the definition returns. It is also used as
		// an index into the CirclePacking tables.
		return Math.Min(Def.uiConsts.GetRewardAnimParticleNumber(type, number), 50);
	}

	/// <summary>
	/// scaler turns packed circle offsets into initial burst velocities. spawningTime is spread
	/// evenly over all spawns. explosionAnimTime is the slowing burst phase inside totalAnimTime.
	/// explosionOnlyAnimTime is used when there is no target.
	/// </summary>
	const float scaler = 3.0f;
	const float spawningTime = 0.4f;
	const float dragForceWeight = 0.8f; // <- 이것 값 늘리면 폭발하는 범위가 좁아짐
	const float explosionAnimTime = 0.5f;
	const float totalAnimTime = 1.2f;
	const float explosionOnlyAnimTime = 0.8f;

	IEnumerator _StartGainCostumeAnimation(CReward itemReward, Vector3 fromPos, 
		bool isAlreadyAdded, Action onFinish = null)
	{
		var template = GetTemplate(RewardType.costume);
		var realType = RewardType.costume;
		var virtualType = RewardType.costume;
		// A costume for the other gender shows a notice when the player has more than one
		// character. With only one character, it flies to the messenger panel instead of the bag.
		bool showOtherGenderSimpleMsg = !itemReward.IsSameGenderCostume() 
			&& GameData.MyCharacters.Count > 1;
		if (!itemReward.IsSameGenderCostume() && GameData.MyCharacters.Count <= 1)
			virtualType = RewardType.costume_other_gender;
		var targetObject = GetTarget(virtualType);
		var indicator = GetAvailableIndicator(virtualType);
		// Not yielded, so the panel fades in while the item is already moving.
		EnsureIndicatorActive(indicator, virtualType, 0, isAlreadyAdded);

		// spawn a mover gameObject
		var mover = ObjectPool.Spawn(template.gameObject);
		Util.SetParentPreservingLocalTransform(mover.transform, this.transform);
		mover.gameObject.SetActive(true);

		// set properties of a mover gameObject
		SoundManager.PlayOneShot("GetInEffect");
		// The texture is taken from the asset bundle under the reward's first parameter plus
		// ".png".
		mover.transform.Find("itemTex").GetComponent<RawImage>().texture
			= MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, itemReward.param[0] + ".png");

		if (showOtherGenderSimpleMsg)
		{
			// Builds a string-table key from the reward kind and the other gender. For example, a
			// costume received while the character's gender is w gives "textCostumeRecvInMale".
			var msgFmt = string.Format("text{0}RecvIn{1}", 
				(itemReward.type == RewardType.design) ? "Design" : "Costume", 
				(GameData.Character.gender == Gender.w) ? "Male" : "Female"
			);
			var costumeName = ST.GetCostumeName(itemReward.GetCostumeId());
			OverlayIconManager.Instance.ShowSimpleNotice(string.Format(ST.Get(msgFmt), costumeName));
		}

		// run a animation
		yield return Util.RollUp(this, EffectCanvas.totalAnimTime, fromPos, targetObject.transform.position, 
			(pos) => { mover.transform.position = pos; }, null, Util.ExpoEaseIn, () => {
			mover.SetActive(false);
			ObjectPool.Unspawn(mover);
			var targetTmp = targetObject.GetComponent<UIAnimatableObject>();
			if (targetTmp != null)
			{
				targetTmp.OverShooting();
				PlayGetAssetEffectSound(itemReward.type);
			}
		});
		yield return new WaitForSeconds(0.5f);
		// Releases the reservation before fading, so the fade's completion can deactivate the
		// panel when this was the last pending animation. realType is used because the reservation
		// was made for costume even when the flight went to the messenger panel.
		DecreaseReservedAnimation(realType);
		EnsureDummyIndicatorInactive(indicator, virtualType);
		onFinish.CallIfNotNull();
	}


	IEnumerator _StartGainMaterialAnimation(CReward itemReward, Vector3 fromPos,
		bool isAlreadyAdded, Action onFinish = null)
	{
		var template = GetTemplate(RewardType.material);
		var targetObject = GetTarget(RewardType.material);

		var indicator = GetAvailableIndicator(RewardType.material);
		EnsureIndicatorActive(indicator, RewardType.material, 0, isAlreadyAdded);

		// spawn a mover gameObject
		var mover = ObjectPool.Spawn(template.gameObject);
		Util.SetParentPreservingLocalTransform(mover.transform, this.transform);
		mover.gameObject.SetActive(true);

		// set properties
		SoundManager.PlayOneShot("GetInEffect");
		// The icon name comes from the material definition, keyed by the reward's first parameter
		// as a string.
		string icon = Def.costumeMaterialDefinition.materials[itemReward.param[0].ToString()].icon;
		mover.transform.Find("materialTex").GetComponent<RawImage>().texture
			= MonoSingleton<CachedAsset>.instance.GetAssetNow<Texture2D>(AssetWhere.AssetBundle, icon + ".png");

		// run an animation
		yield return Util.RollUp(this, totalAnimTime, fromPos, targetObject.transform.position,
			(pos) => { mover.transform.position = pos; }, null, Util.ExpoEaseIn, () => {
			mover.SetActive(false);
			ObjectPool.Unspawn(mover);
			var targetTmp = targetObject.GetComponent<UIAnimatableObject>();
			if (targetTmp != null)
			{
				targetTmp.OverShooting();
				PlayGetAssetEffectSound(itemReward.type);
			}
		});
		yield return new WaitForSeconds(0.5f);
		DecreaseReservedAnimation(RewardType.material);
		EnsureDummyIndicatorInactive(indicator, RewardType.material);
		onFinish.CallIfNotNull();
	}
	IEnumerator _StartAnimation(RewardType type, int amount, Vector3 fromPos, 
		bool isAlreadyAdded, Action onFinish = null)
	{
		yield return 0; // for the partcle count cache operation, we make a little bit delay.
		var template = GetTemplate(type);
		// Types without a template have nothing to animate and finish at once.
		if (template == null)
		{
			onFinish.CallIfNotNull();
			yield break;
		}
		int number = GetParticleNumber(type, amount);

		GameObject targetObj = GetTarget(type);

		var indicator = GetAvailableIndicator(type);
		EnsureIndicatorActive(indicator, type, amount, isAlreadyAdded);


		// generate movers
		List<GameObject> spawned = new List<GameObject>();
		// Half the template's larger side. Together with circleRatio, this scales the packed
		// offsets so that spread grows with particle size.
		float moverRadius = Mathf.Max(template.Size.x, template.Size.y) / 2;
		int bigCircleIndex = number;
		float scaleFactor = scaler * moverRadius * CirclePacking.circleRatio[bigCircleIndex];
		// Spreads the spawns over 0.4 s. For example, 8 particles spawn 0.05 s apart.
		float intervalDelay = spawningTime / number;
		// One packed offset per particle, shuffled so that spawn order does not follow the packing
		// layout.
		var circleIndice = CirclePacking.innerCirclePositions[bigCircleIndex];
		circleIndice.Shuffle();

		// The first arrival starts the "+ N" text and the byAnim count, so the number starts
		// rolling when the first particle lands. endMoverCount limits the arrival sound to the
		// first arrival.
		bool firstReach = false;
		int endMoverCount = 0;

		SoundManager.PlayOneShot("GetInEffect");
		for (int i = 0; i < number; i++)
		{
			var mover = ObjectPool.Spawn(template.gameObject).GetComponent<UIAnimatableObject>();
			spawned.Add(mover.gameObject);
			Util.SetParentPreservingLocalTransform(mover.transform, this.transform);
			mover.Init();
			mover.gameObject.SetActive(true);
			mover.FadeIn(0.2f, (obj) => { obj.Highlight(); });

			// run a animation
			var startVec = scaleFactor * (Vector3)circleIndice[i];

			if (targetObj != null)
			{
				StartCoroutine(_ExplosionAndMove(mover.gameObject, totalAnimTime, explosionAnimTime, 
					from: fromPos, to: targetObj.transform.position,
					v: startVec, onFinish: (obj) => {
						endMoverCount++;
						obj.SetActive(false);
						ObjectPool.Unspawn(obj);
						var targetTmp = targetObj.GetComponent<UIAnimatableObject>();
						if (targetTmp != null)
						{
							targetTmp.OverShooting();
							if(endMoverCount == 1)
								PlayGetAssetEffectSound(type);
						}
						if(!firstReach) 
						{
							firstReach = true;
							StartCoroutine(_EarnInfoAnim(type, amount, targetObj));
							StartCoroutine(_TextAnim(indicator, type, amount, isAlreadyAdded, byAnim: true));
						}
					})
				);
			}
			else
			{
				StartCoroutine(_Explosion(mover.gameObject, explosionOnlyAnimTime, 
					from: fromPos, v: startVec, onFinish: (obj) =>
					{
						endMoverCount++;
						obj.SetActive(false);
						ObjectPool.Unspawn(obj);
						if(endMoverCount == 1)
							PlayGetAssetEffectSound(type);
					}
				));
			}
			yield return new WaitForSeconds(intervalDelay);
		}

		float waitStartTm = Time.time;
		// Continues when every mover has finished or after three seconds, whichever comes first.
		yield return Util.WaitForSignal(() => { return endMoverCount >= number || waitStartTm + 3f < Time.time; });

		yield return new WaitForSeconds(0.5f);
		DecreaseReservedAnimation(type);
		// Fades out only if no later animation of this type is still reserved.
		if (!HasReservedAnimation(type))
		{
			EnsureDummyIndicatorInactive(indicator, type);
		}

		onFinish.CallIfNotNull();

		// deactivate indicator above 3 seconds elapsed after the last animation
		lastAnimFinishTimeMap[type] = Time.time;
		while (Time.time < lastAnimFinishTimeMap[type] + 3f)
		{
			yield return 0;
		}

		// execute the same codes of EnsureIndicatorInactive method
		if (indicator.GetHashCode() == this.GetHashCode() &&
		    GetIndicatorGroup(type) != null &&
		    GetIndicatorGroup(type).gameObject.activeInHierarchy)
		{
			GetIndicatorGroup(type).gameObject.SetActive(false);
		}
	}

	IEnumerator _StartGainDailyGiftExpAnimation(CReward itemReward, Vector3 fromPos, Action onFinish)
	{
		_prefabLoader.EnsureLoad();
		// Kept in a field because the arrival callbacks and the reward handling below use it.
		_dmExpTemplate = _prefabLoader.GetObject<DailyMissionGiftTemplate>();
		OverlayIconManager.Instance.BlockInput();	// 파티클 생성속도가 0.4초고, 0.8초가량 애니메이션되는데, 3초 지나면 입력이 가능해서 경합of상태 생기는 문제로 auto Unblock을 끕니다.
		RewardType type = itemReward.type;

		int amount = itemReward.GetAmount();
		var template = GetTemplate(type);
		int number = GetParticleNumber(type, amount);

		Transform targetObj = _dmExpTemplate.GetSliderTransfrom();

		// generate movers
		List<GameObject> spawned = new List<GameObject>();
		float moverRadius = Mathf.Max(template.Size.x, template.Size.y) / 2;
		int bigCircleIndex = number;
		float scaleFactor = scaler * moverRadius * CirclePacking.circleRatio[bigCircleIndex];
		float intervalDelay = spawningTime / number;
		var circleIndice = CirclePacking.innerCirclePositions[bigCircleIndex];
		circleIndice.Shuffle();

		int endMoverCount = 0;
		bool isFirstReach = false;

		DailyGiftExp dmExp = itemReward.dmExp.Value;
		// The gauge starts at the value before this gain, floored at 0. For example, value 40 with
		// amount 25 starts at 15. If the previous value had already reached the total, the gauge
		// starts full.
		int prevExp = Mathf.Max(0, dmExp.value - amount);
		if (dmExp.prevValue >= Def.missionDefinition.dailyGiftExpTot)
			prevExp = Def.missionDefinition.dailyGiftExpTot;
		_dmExpTemplate.RefreshUI(prevExp, dmExp.expire);
		_dailyGiftGroup.gameObject.SetActive(true);
		// Yielded, so the particles start only after the panel has faded in.
		yield return Util.RollUp(this, 0.3f, 0f, 1.0f, (a) => {
			_dailyGiftGroup.alpha = a;
		});


		SoundManager.PlayOneShot("GetInEffect");
		for (int i = 0; i < number; i++)
		{
			var mover = ObjectPool.Spawn(template.gameObject).GetComponent<UIAnimatableObject>();
			spawned.Add(mover.gameObject);
			Util.SetParentPreservingLocalTransform(mover.transform, this.transform);
			mover.Init();
			mover.gameObject.SetActive(true);
			mover.FadeIn(0.2f, (obj) => { obj.Highlight(); });

			// run a animation
			if (targetObj != null)
			{
				var startVec = scaleFactor * (Vector3)circleIndice[i];
				StartCoroutine(_ExplosionAndMove(mover.gameObject, totalAnimTime, explosionAnimTime,
					from: fromPos, to: targetObj.position,
					v: startVec, onFinish: (obj) => {
						endMoverCount++;
						obj.SetActive(false);
						ObjectPool.Unspawn(obj);
						var targetTmp = targetObj.GetComponent<UIAnimatableObject>();
						if (targetTmp != null)
						{
							targetTmp.OverShooting();
						}
						if (!isFirstReach)
						{
							isFirstReach = true;
							PlayGetAssetEffectSound(type);
							// intervalDelay times number equals spawningTime, so the gauge fill
							// lasts as long as the spawning did. savedExp hands the previous
							// step's value to SetExp with each new one.
							float animTm = intervalDelay * number;
							int savedExp = prevExp;
							Util.RollUp(this, animTm, prevExp, dmExp.value, (exp) =>
							{
								_dmExpTemplate.SetExp(savedExp, exp);
								savedExp = exp;
							});
						}
					})
				);
			}
			yield return new WaitForSeconds(intervalDelay);
		}

		// Waits for every mover, with no time cap, before granting the gauge rewards.
		yield return Util.WaitForSignal(() => { return endMoverCount == number; } );

		DecreaseReservedAnimation(type);
		if (!ExtensionMethods.IsNullOrEmpty(dmExp.rewards))
		{
			// Gets one slot transform per reward, so each reward flies out from its own slot on
			// the gauge.
			List<Transform> transforms = this._dmExpTemplate.GetRewardTransforms(dmExp.getRewardCnt, dmExp.rewards.Count);
			this.ApplyRewards(dmExp.rewards, transforms, RewardFromType.DmExp);
			// Applied rewards fly with isAlreadyAdded true. Exp rewards are skipped here because
			// ApplyRewards already started their flight.
			for (int i = 0; i < dmExp.rewards.Count; i++)
			{
				CReward reward = dmExp.rewards[i];
				if (reward.type == RewardType.exp)
				{
					continue;
				}
				UI.instance.effectCanvas.StartAnimation(reward, transforms[i].gameObject, true);
			}
		}

		yield return Util.RollUp(this, 0.3f, 1f, 0f, (a) => {
			_dailyGiftGroup.alpha = a;
		}, onFinish: () =>
		{
			_dailyGiftGroup.gameObject.SetActive(false);
		});
		// Input is unblocked only after the fade-out, since the block was started without
		// automatic unblocking.
		OverlayIconManager.Instance.UnblockInput();

		onFinish.CallIfNotNull();
	}

	void ApplyRewards(List<CReward> rewards, List<Transform> transforms, RewardFromType fromType)
	{
		for (int i = 0; i < rewards.Count; i++)
		{
			CReward reward = rewards[i];
			// Ownership is checked before CReward.ApplyReward runs for this reward, so a costume
			// received for the first time still counts as new and grants its initial exp.
			if (reward.type == RewardType.exp || (reward.type == RewardType.costume && reward.item != null && !GameData.Items.HaveItemByItemId(reward.item.itemId)))
			{
				int num = 0;
				if (reward.type == RewardType.exp)
				{
					num = reward.GetDisplayAmount(true, new RewardFromType?(fromType));
				}
				else
				{
					num = reward.item.initialGetExp;
				}
				// A fresh list per reward ties each level-up dialog to the exp flight that caused
				// it. The dialog appears only when that flight finishes.
				List<CAccount.ShowLevelupDlgInfo> levelUpdlgInfos = new List<CAccount.ShowLevelupDlgInfo>();
				if (num > 0)
				{
					CAccount.ShowLevelupDlgInfo item = GameData.Account.AddExpWithNoEvent(num, GetUseType.FirstCostumeGet);
					if (item.needShow)
					{
						levelUpdlgInfos.Add(item);
					}
					// transforms must have an entry for every reward index, because each exp
					// flight starts from the slot with the same index.
					UI.instance.effectCanvas.StartAnimation(RewardType.exp, num, transforms[i].gameObject, true, delegate ()
					{
						foreach (CAccount.ShowLevelupDlgInfo elem in levelUpdlgInfos)
						{
							UI.Appear<LevelupDialog>(delegate (LevelupDialog p)
							{
								p.Init(elem.prevLev, elem.curLev);
							}, null, null, true);
						}
					});
				}
			}
			// Exp was already added through AddExpWithNoEvent above, so only non-exp rewards go
			// through CReward.ApplyReward.
			if (reward.type != RewardType.exp)
			{
				CReward.ApplyReward(reward, fromType);
			}
		}
	}

	IEnumerator _ExplosionAndMove(GameObject mover, float duration, float explosionDuration,
           Vector3 from, Vector3 to, Vector3 v, Action<GameObject> onFinish = null)
	{
		// Drag is set so that burst velocity falls from v to 0.2 v by the end of the burst phase
		// (v minus 0.8 v).
		Vector3 dragForce = -v / explosionDuration * dragForceWeight;
		mover.transform.position = from;
		// Constant acceleration chosen so the mover lands on to at time duration. With 1.2 s and
		// 0.5 s, the divisor is 1.44 minus 0.25, which is 1.19. Position matches the burst end
		// exactly at t equal to explosionDuration.
		Vector3 a = 2 * (to - from - v * explosionDuration - 0.5f * dragForce * Mathf.Pow(explosionDuration, 2)) / (Mathf.Pow(duration, 2) - Mathf.Pow(explosionDuration, 2));
		float startAnimTime = Time.time;
		// The mover sits at from for one frame before moving.
		yield return 0;
		while ((Time.time - startAnimTime) <= duration)
		{
			float t = (Time.time - startAnimTime);
			if (t > explosionDuration)
			{
				mover.transform.position = from + v * explosionDuration + 0.5f * dragForce * Mathf.Pow(explosionDuration, 2) + 0.5f * a * (Mathf.Pow(t, 2) - Mathf.Pow(explosionDuration, 2));
			}
			else
			{
				mover.transform.position = from + v * t + 0.5f * dragForce * Mathf.Pow(t, 2);
			}
			yield return 0;
		}
		onFinish.CallIfNotNull(mover);
	}

	IEnumerator _Explosion(GameObject mover, float duration,
		Vector3 from, Vector3 v, Action<GameObject> onFinish = null)
	{
		// The same slowing burst over the whole duration. The mover ends 0.6 times v times
		// duration from its start.
		Vector3 dragForce = -v / duration * dragForceWeight;
		mover.transform.position = from;
		float startAnimTime = Time.time;
		yield return 0;
		while ((Time.time - startAnimTime) <= duration)
		{
			float t = (Time.time - startAnimTime);
			mover.transform.position = from + v * t + 0.5f * dragForce * Mathf.Pow(t, 2);
			yield return 0;
		}
		onFinish.CallIfNotNull(mover);
	}
#endregion
	/// <summary>
	/// Set by Init after the account handlers are subscribed.
	/// </summary>
	bool initialized = false;

	DailyMissionGiftTemplate _dmExpTemplate;
}
