using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class CoupleFashionShowEventMyBagPanel : MyBagPanel
{
	public FashionShowConditionSubPanel fashionShowConditionSubPanel; 

	[SerializeField] private Text _conceptText;
	
	// 콘테스트 종류의 tc.ID. 의상 변경하면 갱신해 줘야 함
	public string tc;

	// Is Logical Sub Panel
	public override bool IsLogicalSubPanel()
	{
		return true;
	}
	
	// back key event
	public override bool OnHardwareBack(System.Action action = null)
	{
		// 전시회에서 백 하드웨어키 누를 시 의상 변경은 하지 않고 메인 패널로 
		if (action == null && this._DyeObjs != null && this._DyeObjs.activeInHierarchy)
		{
			// Dye is reset, dye mode closed and the list refreshed; returning true consumes the
			// back press so the panel stays open.
			this.OnClickDyeReset();
			this.DyeModeChange(false);
			this.RefreshItemList(true);

			return true;
		}

		return base.OnHardwareBack(action);
	}

	protected override void OnDisappearFinish()
	{
		base.OnDisappearFinish();
		// This pairs with SetStage in InitLazyLoadOnAppear.
		FashionShowConditionSubPanel.UnsetStage();
	}

	protected override void OnUncoverFinish(bool fromOpaqueFullScreen)
	{
		base.OnUncoverFinish(fromOpaqueFullScreen);
	}
	
	// 초기화
	public void Init(string tc)
	{
		// 페어룩이벤트에서는 유저 캐릭터를 변경할 수 없음
		base.Init(AvatarManager.GameAvatar);	// 마이백은 변경된 코스튬을 임시로 입힌다.

		// The provider is rebuilt from the avatar's current costumes on every Init.
		this.gameDataProvider = new GameDataProvider(this.Avatar.GetCostumeList());
		this.gameDataProvider.LoadHavingItems();
		
		// tc must be set before the appear load, which looks up the stage by it.
		this.tc = tc;
	}

	// 전시회 정보 불러오기
	private void LoadCurrentContestInfo()
	{
		this._conceptText.text = ST.GetContestTitle(this.tc);
	}

	protected override IEnumerator InitLazyLoad(bool appearing)
	{
		// This is set before the base lazy load runs.
		this.VolatilityMode = false;

		yield return base.InitLazyLoad(appearing);
	}
	
	// Appear 등으로 호출됨. 여기서 하는게 나을 수 있는 것들을 여기 놓자
	protected override IEnumerator InitLazyLoadOnAppear()
	{
		yield return base.InitLazyLoadOnAppear();

		// The avatar finishes applying before the stage is set.
		yield return Avatar.Apply();

		// 스테이지 설정
		TasteCatchStagePrototype stageProto = Def.tasteCatchDefinition.tasteCatchs[tc];
		FashionShowConditionSubPanel.SetStage(ST.Get("coupleFashionShow"), stageProto);
	}

	protected override IEnumerator OnLazyLoadDone()
	{
		yield return base.OnLazyLoadDone();

		// 전시회 정보
		LoadCurrentContestInfo();

		// 조건.
		fashionShowConditionSubPanel.Init( _singleAvatarContext.GetAvatar());
	}
}
