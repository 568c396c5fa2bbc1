/*
 * Mirrors account values from GameData.Account onto status bar labels and slider through
 * write-only setters. OnEnable pushes every value via Refresh. A timer started in Awake keeps the
 * energy refill countdown live and swaps the home and change-character buttons depending on
 * whether the current panel is MainMenuPanel. The plus buttons route to AssetPurchaseDialog, and
 * the image getters look up children by fixed hierarchy paths.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StatusBar : MonoBehaviour, IRepresentativeAssetIndicator
{
	[SerializeField] public Text _labelMoney;
	[SerializeField] public Text _labelGem;
	[SerializeField] public Text _labelEnergy;
	[SerializeField] public GameObject _remainTimeForEnergy;
	[SerializeField] public Text _labelEnergyRemainTime;
	[SerializeField] public Text _labelLevel;
	[SerializeField] public Slider _progressBarLevel;
	[SerializeField] public Button _btnMessenger;
	[SerializeField] public RectTransform _areaAssetPurchaseGem;
	[SerializeField] public Button _btnChangeCharacter;
	[SerializeField] public Button _btnHome;
	[SerializeField] public RemainTimeCounter _timer;

	private int _exp;

	public int money
	{
		set {
			// Updates are skipped while the label is hidden, so a later Refresh from OnEnable is
			// what brings it up to date.
			if (_labelMoney.gameObject.activeInHierarchy) {
				_labelMoney.text = string.Format(ST.Get("format_digitGrouping"), value);
			}
		}
	}

	public int gem
	{
		set {
			if (_labelGem.gameObject.activeInHierarchy) {
				_labelGem.text = string.Format(ST.Get("format_digitGrouping"), value);
			}
		}
	}

	public int energy
	{
		set {
			// The countdown group shows only below max energy. For example, with max 30 a value of
			// 30 hides it, and the timer then stops refreshing energy because it checks that
			// group's visibility.
			_remainTimeForEnergy.SetActive(value < GameData.Account.energy.GetMaxValue());
			_labelEnergy.text = string.Format("{0} / {1}", value, GameData.Account.energy.GetMaxValue());
		}
	}

	public int exp
	{
		get {
			return _exp;
		}
		set {
			_exp = value;

			// Level comes from total exp, and the bar shows progress within that level's band. For
			// example, min 100, max 200 and exp 150 give 0.5.
			int lev = Def.expDefinition.GetLevByExp(exp);
			_labelLevel.text = "Lv." + lev.ToString();

			int minExp = Def.expDefinition.GetMinExpByLev(lev);
			int maxExp = Def.expDefinition.GetMaxExpByLev(lev);
			_progressBarLevel.value = (1f * exp - minExp) / (1f * maxExp - minExp);
		}
	}

	protected void Awake()
	{
		_timer.Init(DateTime.MaxValue, (span, t) =>
        {
			// Energy and its mm:ss refill time are re-read only while the countdown is shown, but
			// button visibility is re-evaluated on every tick.
			if (_remainTimeForEnergy.activeInHierarchy)
			{
				var energyInfo = GameData.Account.energy.GetCurrentValue();
				energy = energyInfo.valueCurrent;
				_labelEnergyRemainTime.text = string.Format("{0}:{1:D2}", energyInfo.refillTimeLeft.Minutes, energyInfo.refillTimeLeft.Seconds);
			}

			var panel = UI.GetCurrentPanelContext();
			// Exactly one of the two buttons is active: change-character on the main menu, home
			// elsewhere.
			_btnHome.gameObject.SetActive(!(panel is MainMenuPanel));
			_btnChangeCharacter.gameObject.SetActive(panel is MainMenuPanel);
		});
	}

	private void OnEnable()
	{
		Refresh();
    }

    public bool IsVirtualIndicator()
    {
        return false;
    }

    public void Refresh()
	{
		money = GameData.Account.money;
		gem = GameData.Account.gem;
		energy = GameData.Account.energy.value;
		exp = GameData.Account.exp;
	}

	public IEnumerator Appear()
	{
		// When already active nothing happens and the coroutine ends without yielding.
		if (!gameObject.activeInHierarchy)
		{
			gameObject.SetActive(true);
			yield return UIUtil.PlayPanelStackAnimation(gameObject, TweenDirection.Appear);

		}
	}

	public IEnumerator Disappear()
	{
		if (gameObject.activeInHierarchy)
		{
			// The tween plays before deactivation so the bar stays visible for the whole disappear
			// animation.
			yield return UIUtil.PlayPanelStackAnimation(gameObject, TweenDirection.Disappear);
			gameObject.SetActive(false);
		}
	}

    public void OnClickMessenger()
    {
        UI.Appear<MessengerPanel>(null, null, null, blockInput: true);
    }

    public GameObject GetGemImage()
    {
        // These paths must match the child hierarchy. A renamed node makes Find return null, and
        // reading gameObject from it then throws.
        return transform.Find("tweener/ForNormal/Gem Group/i-Gem").gameObject;
    }

    public GameObject GetMoneyImage()
    {
        return transform.Find("tweener/ForNormal/Money Group/i-Money").gameObject;
    }

    public GameObject GetEnergyImage()
    {
        return transform.Find("tweener/ForNormal/Energy Group/i-Energy").gameObject;
    }

    public GameObject GetExpImage()
    {
        return transform.Find("tweener/ForNormal/Level Group/ProgressBar").gameObject;
    }

    public GameObject GetMessengerImage()
    {
        return transform.Find("tweener/ForNormal/Messenger").gameObject;
    }

	/** @brief 아바타 교체 씬의 상태 표시줄에서 뒤로가기 버튼이 클릭되었을때 처리. */
	public void OnClickBlueBtn()
	{
		UI.DoHardwareBack();
	}

	/** @brief 게임 시작했을 때 상태 표시줄 요소를 지운다. */
	public void OnStartPlaying()
	{
		gameObject.SetActive(false);
	}

	/** @brief 메인메뉴 돌아왔을 때 상태 표시줄 요소를 만든다. */
	public void OnStartWaiting()
	{
		gameObject.SetActive(true);
	}

    public void OnClickMoneyPlus()
    {
        // An already open purchase dialog is re-initialised with the new type and refreshed in
        // place rather than opened again.
        AssetPurchaseDialog dialog = UI.GetCurrentPanelContext() as AssetPurchaseDialog;
        if (dialog != null)
        {
            dialog.Init(type: RewardType.money);
            dialog.RefreshList();
        }
        else
        {
            UI.Appear<AssetPurchaseDialog>(p => p.Init(type: RewardType.money));
        }
    }

    public void OnClickGemPlus()
    {
        AssetPurchaseDialog dialog = UI.GetCurrentPanelContext() as AssetPurchaseDialog;
        if (dialog != null)
        {
            dialog.Init(type: RewardType.gem);
            dialog.RefreshList();
        }
        else
        {
            UI.Appear<AssetPurchaseDialog>(p => p.Init(type: RewardType.gem));
        }
    }

    public void OnClickEnergyPlus()
    {
        AssetPurchaseDialog dialog = UI.GetCurrentPanelContext() as AssetPurchaseDialog;
        if (dialog != null)
        {
            dialog.Init(type: RewardType.energy);
            dialog.RefreshList();
        }
        else
        {
            UI.Appear<AssetPurchaseDialog>(p => p.Init(type: RewardType.energy));
        }
    }

    public void OnClickDevelopmentOption()
    {
        UI.Appear<DevelopmentOptionDialog>();
    }

    public void OnClickHome()
    {
        var panel = UI.GetCurrentPanelContext();
        // Does nothing on the main menu or with no panel. Otherwise it lets the current panel
        // handle back first, with DisappearTo<MainMenuPanel> as its continuation.
        if (panel != null && !(panel is MainMenuPanel))
        {
            panel.OnHardwareBack(() =>
            {
                UI.DisappearTo<MainMenuPanel>();
            });
        }
    }

    public void OnClickChangeCharacter()
    {
        var panel = UI.GetCurrentPanelContext();
        // Only the main menu panel handles character change, so clicks elsewhere are ignored.
        if (panel is MainMenuPanel)
        {
            (panel as MainMenuPanel).OnClickChangeCharacter();
        }
    }
}
