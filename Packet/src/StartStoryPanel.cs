/*
 * Plays the opening story as the phases in Def.generalDefinition.startStory, each fading a cover
 * over its background object, typing out its text and playing a voice clip; phases whose param is
 * "inputAccountName" ask for the account name instead. Assigning curPhase drives everything: a
 * valid index starts DoChangePhase, while stepping past the last phase opens CharacterSelectPanel
 * and destroys the backgrounds. OnClickNext advances on taps, with isNowChangingPhase guarding
 * against overlapping transitions. The name phase advances only after AccountNameSet is answered.
 */
using System.Collections;
using System.Collections.Generic;
using Packet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class StartStoryPanel : PanelContext
{
	[SerializeField] private Transform _backRoot;
	[SerializeField] private Image _cover;
	[SerializeField] private Text _labelStoryStatic;
	[SerializeField] private TextTyping _textTypingStory;

	[SerializeField] private GameObject _accountNameInputObj;
	[SerializeField] private InputField _inputAccountName; // 계정명 입력 필드
    [SerializeField]
    private Text _inputLengthText;

    /// <summary>
    /// Starts at -1 until OnAppearStart sets 0; it changes only through curPhase, so each change
    /// triggers a transition.
    /// </summary>
    private int _curPhase = -1;
	/// <summary>
	/// Background objects keyed by bgKey and shared by phases with the same key; a null value marks
	/// a prefab that failed to load.
	/// </summary>
	private Dictionary<string, GameObject> storyObjMap = new Dictionary<string, GameObject>();

	private bool isNowChangingPhase = false;

	private int curPhase
	{
		get { return _curPhase; }
		set
		{
			_curPhase = value;
			// Any index up to the last phase starts a transition; with 5 phases, index 4 plays and
			// index 5 ends the story.
			if (curPhase <= Def.generalDefinition.startStory.Count - 1)
			{
				StartCoroutine(DoChangePhase());
			}
			else
			{
				UI.Appear<CharacterSelectPanel>(afterAppearFinish: p =>
				{
					foreach (var elem in storyObjMap)
					{
						Destroy(elem.Value);
					}

					storyObjMap.Clear();
				}, blockInput: true);
			}
		}
	}

	public StartStoryPanel()
	{
		_showStatusBar = false;
		_opaqueFullscreen = true;
	}

	protected override void Awake()
	{
		base.Awake();
        _inputAccountName.onValueChanged.AddListener(OnInputTextChanged);
    }

    public override bool OnHardwareBack(System.Action action = null)
    {
        return true;
    }

    protected override void OnAppearStart()
	{
		base.OnAppearStart();

		storyObjMap.Clear();

		var cnt = Def.generalDefinition.startStory.Count;
		for (int i = 0; i < cnt; ++i)
		{
            var startStoryPhase = Def.generalDefinition.startStory[i];

			// Phases that share a bgKey reuse one object.
			if (storyObjMap.ContainsKey(startStoryPhase.bgKey))
			{
				continue;
			}

			var prefab = MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, startStoryPhase.bgKey);
			if (prefab != null)
			{
				var obj = Instantiate(prefab);
				obj.transform.SetParentPreservingLocalTransform(_backRoot);
				obj.SetActive(false);

				storyObjMap.Add(startStoryPhase.bgKey, obj);
			}
			else
			{
				// Stored as null so the key still exists; later lookups neither throw nor retry
				// the load.
				storyObjMap.Add(startStoryPhase.bgKey, null);
			}
		}
        

		curPhase = 0;
		isNowChangingPhase = false;

        _inputAccountName.characterLimit = Def.generalDefinition.accountNameLengthLimit;
        _inputLengthText.text = string.Format( "{0}/{1}", 0, Def.generalDefinition.accountNameLengthLimit);
    }

	public void OnClickNext()
	{
		// A tap during typing only completes the text, and the following tap advances.
		if (!_textTypingStory.IsEndTyping())
        {
            _textTypingStory.Skip();
            return;
        }

        // Name entry advances only through OnClickAccountNameSet.
        if (_accountNameInputObj.activeInHierarchy)
		{
			return;
		}

		if (isNowChangingPhase)
		{
			return;
		}

		curPhase++;
	}

	IEnumerator DoChangePhase()
	{
		isNowChangingPhase = true;
		var startStoryPhase = Def.generalDefinition.startStory[curPhase];

		// 이름입력 화면이면
		if (startStoryPhase.param == "inputAccountName")
		{
            SoundManager.StopEFS();
            
			// Name entry fades the cover only to half opacity, leaving the background visible
			// behind the input.
			_cover.gameObject.SetActive(true);

			yield return Util.RollUp(this, 0.5f, _cover.color.a, 0.5f, v =>
			{
                UIHelper.SetGraphicAlpha(_cover,v);
			});

            _accountNameInputObj.SetActive(true);
		}
		else
		{
			_cover.gameObject.SetActive(true);
			// The first phase starts fully covered with no fade; later phases fade to opaque
			// first, so the background swap is hidden.
			if (curPhase == 0)
			{
				UIHelper.SetGraphicAlpha(_cover,1f);
			}
			else
			{
                SoundManager.StopEFS();
                
                yield return Util.RollUp(this, 0.5f, _cover.color.a, 1f, v =>
				{
                    UIHelper.SetGraphicAlpha(_cover, v);
                });

                var prevPhase = Def.generalDefinition.startStory[curPhase - 1];
				if (storyObjMap[prevPhase.bgKey] != null)
				{
					storyObjMap[prevPhase.bgKey].SetActive(false);
				}
			}

			if (storyObjMap[startStoryPhase.bgKey] != null)
			{
				storyObjMap[startStoryPhase.bgKey].SetActive(true);
			}

			// Story text receives the character name as {0}, nothing as {1} and the account name
			// as {2}, with empty strings when either is missing.
			_labelStoryStatic.text = string.Format
			(
                ST.GetStartStory(startStoryPhase.stKey),
                GameData.Character == null ? string.Empty : GameData.Character.name,
                string.Empty,
                GameData.Account == null ? string.Empty : GameData.Account.name
            );

			_textTypingStory.SetText(_labelStoryStatic.text);

			// 보이스 먼저 로드
			var yieldable = new WaitFrameYieldable();
			// Voice assets are keyed by phase index, for example voice_startStory_3.
			MonoSingleton<CachedAsset>.instance.AddRequest(AssetWhere.AssetBundle, "voice_startStory_" + curPhase.ToString());
			MonoSingleton<CachedAsset>.instance.LoadAsync(() => yieldable.SetDone());
			yield return yieldable;
			var voice = MonoSingleton<CachedAsset>.instance.GetAsset<AudioClip>(AssetWhere.AssetBundle, "voice_startStory_" + curPhase.ToString());

			// Hides the name input in case the previous phase showed it.
			_accountNameInputObj.SetActive(false);

			yield return Util.RollUp(this, 0.5f, _cover.color.a, 0f, v =>
            {
                UIHelper.SetGraphicAlpha(_cover, v);
			});

			_cover.gameObject.SetActive(false);

			SoundManager.PlayOneShot(voice);
		}

		isNowChangingPhase = false;
	}

	public void OnClickAccountNameSet()
	{
		// Only acts during a name-entry phase.
		if (Def.generalDefinition.startStory[curPhase].param != "inputAccountName")
		{
			return;
		}
        
		// 계정명 입력값이 없으면 팝업
		var inputText = _inputAccountName.text.Trim();
        if (inputText.IsNullOrEmpty())
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("EmptyAccountName");
            return;
        }

        // A trimmed name needs at least 2 characters; the upper bound is enforced by
        // characterLimit and OnInputTextChanged.
        if (inputText.Length < 2)
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("TooShortAccountName");
            return;
        }

        if (IsValidInput(inputText) == false)
        {
            UI.ShowMessageBoxST("InvalidCharacterName");
            return;
        }

        if (Def.ngWordDefinition.HasNgWordInNickname(inputText))
        {
            OverlayIconManager.Instance.ShowSimpleNoticeST("IncludeProhibittedWord");
            return;
        }

        // Input stays blocked until the server answers, and the phase advances only on that
        // answer.
        UI.BlockInput();

        new AccountNameSet(inputText).Send(r =>
        {
            curPhase++;

            UI.UnblockInput();
        });

	}

    /// <summary>
    /// 입력시 글자수 제한
    /// </summary>
    public void OnInputTextChanged(string currentString)
    {
        // Cuts the text to the limit, then shows the count, for example "7/12".
        if(currentString.Length > Def.generalDefinition.accountNameLengthLimit)
        {
            currentString = currentString.Substring(0, Def.generalDefinition.accountNameLengthLimit );
            _inputAccountName.text = currentString;
        }

        _inputLengthText.text = string.Format("{0}/{1}", currentString.Length, Def.generalDefinition.accountNameLengthLimit);

    }
	bool IsValidInput(string text)
	{
        return InputNameValidator.IsAllowedString(text);
	}
}
