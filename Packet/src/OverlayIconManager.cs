/*
 * Runs the screen-wide overlay layer: per-panel animated markers taken from the object pool, a
 * sliding text notice, a mission-complete banner, and an input-blocking cover with a loading
 * indicator. Markers are filed under the type of the panel context that is current when they are
 * added, so one name can exist once per panel type. The simple notice and the banner each run as
 * one tracked coroutine that a new request stops and restarts.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;


public class OverlayIconManager : MonoBehaviour {
	
	/// <summary>
	/// Parent of every spawned marker; Awake sets it to this object's own transform.
	/// </summary>
	Transform _markerRoot;
	/// <summary>
	/// Assigned in Awake, so Instance is null until this component has woken, and a second instance
	/// would replace the first.
	/// </summary>
	static OverlayIconManager instance;
	
	public static OverlayIconManager Instance { get { return instance; } }
	
	[SerializeField] GameObject _showNetworkSlow;
	[SerializeField] GameObject _simpleNoticeObj;
	[SerializeField] GameObject _missionCompleteNoticeObj;
	[SerializeField] GameObject _areaBlockInput;
	[SerializeField] GameObject _loadingObj;
	[SerializeField] Text _missionName;
	[SerializeField] Text _missionDesc;
	Coroutine simpleNoticeCoroutine;
	/// <summary>
	/// Set when a running notice is cut short; it is the stop condition given to the Util.RollUp
	/// fades, and the next notice clears it after a frame.
	/// </summary>
	bool stopShowSimpleNotice;

	/// <summary>
	/// Mission key held back while delayed display is on; only the latest one is kept.
	/// </summary>
	string reservedMissionKey;
	bool _setDelayMissionCompleteShow;

	Coroutine showMissionCompleteCoroutine;

	public bool BlockBackBtn;
	
	/// <summary>
	/// Panel context type, then marker name, to the spawned marker object.
	/// </summary>
	Dictionary<Type, Dictionary<string, GameObject>> panelMarkerMap= new Dictionary<Type, Dictionary<string, GameObject>>();

	void Awake() {
		_markerRoot = transform;
		instance = this;
	}

	public void AddMarker (string markerName, OverlayIconType type, Transform transform) {

		var bounds = UIUtil.GetBoundOf (transform.GetComponent<RectTransform> ());

		AddMarker (markerName, type, bounds);
	}

	/// <summary>
	/// An existing marker with this name under the current panel is reused and replayed rather than
	/// spawned again.
	/// </summary>
	public void AddMarker (string markerName, OverlayIconType type, Bounds bounds) {
		Type currentPanelKey = GetCurrentPanelKey();
		// With no current panel there is no key to file the marker under, so nothing is shown.
		if(currentPanelKey==null)return;
		
		if(!panelMarkerMap.ContainsKey(currentPanelKey))	panelMarkerMap[currentPanelKey]=new Dictionary<string, GameObject>();
		
		GameObject marker=null;
		if(panelMarkerMap[currentPanelKey].ContainsKey(markerName))	marker=panelMarkerMap[currentPanelKey][markerName];
		
		if(marker==null){
			var prepab = MonoSingleton<CachedAsset>.instance.GetAssetNow<GameObject>(AssetWhere.AssetBundle, GetPrepabPathByType(type));
			marker = ObjectPool.Spawn(prepab);
			marker.name = markerName;
			panelMarkerMap[currentPanelKey][markerName]=marker;
		}
		
		// Reparented on every call because a pooled object may arrive under another parent.
		Util.SetParentNoPreservingLocalTransform (marker.transform, _markerRoot);
		marker.SetActive (true);
		
		marker.transform.position = bounds.center;
		
		marker.GetComponent<Animator>().Play("Play");
	}

	/// <summary>
	/// Only the current panel's markers are searched; a marker added under another panel stays
	/// until that panel's markers are cleared.
	/// </summary>
	public void RemoveMarker (string markerName) {
		Type currentPanelKey = GetCurrentPanelKey();
		if(currentPanelKey==null)return;
		
		if(!panelMarkerMap.ContainsKey(currentPanelKey))	return;
		if(!panelMarkerMap[currentPanelKey].ContainsKey(markerName))	return;
		
		ObjectPool.Unspawn(panelMarkerMap[currentPanelKey][markerName]);
		panelMarkerMap[currentPanelKey].Remove(markerName);
	}
	
	/// <summary>
	/// Clears by the given context's type, whichever panel is current.
	/// </summary>
	public void RemoveAllMarkersInPanel(PanelContext ctx){
		Type type = ctx.GetType();
		
		if(panelMarkerMap.ContainsKey(type)){
			foreach(var keyValuePair in panelMarkerMap[type]){
				ObjectPool.Unspawn(keyValuePair.Value);
			}
			panelMarkerMap.Remove(type);
		}
	}

	Type GetCurrentPanelKey (){
		var ctx = UI.GetCurrentPanelContext();
		return ctx == null? null: ctx.GetType();
	}

	string GetPrepabPathByType (OverlayIconType type) {
		
		switch (type) {
		case OverlayIconType.recommend:
			return "recommend";
			
		case OverlayIconType.remark:
			return "remark";
		}
		
		// Any other icon type yields a null prefab path.
		return null;
	}

	/// <summary>
	/// Also hides the loading object and lifts the input block, whatever isShow is.
	/// </summary>
	public void ShowNetworkSlow (bool isShow) {
		_showNetworkSlow.SetActive (isShow);
		_loadingObj.SetActive(false);
		UnblockInput();
	}

	public void ShowSimpleNotice (string msg) {
		// The flag tells the incoming coroutine that a notice was interrupted.
		if (simpleNoticeCoroutine != null) {
			StopCoroutine (simpleNoticeCoroutine);
			stopShowSimpleNotice = true;
		}
		
		simpleNoticeCoroutine = StartCoroutine (_ShowSimpleNotice(msg));
	}
	
	public void ShowSimpleNoticeST (string st) {	ShowSimpleNotice(ST.Get("text"+st));	}

	IEnumerator _ShowSimpleNotice (string msg) {
		// After an interruption it waits a frame before clearing the flag and another frame before
		// showing.
		if (stopShowSimpleNotice) {
			yield return null;
			stopShowSimpleNotice = false;
			yield return null;
		}
		
		_simpleNoticeObj.SetActive (true);
		
		_simpleNoticeObj.GetComponentInChildren<Text>().text = msg;
		
		CanvasGroup canvasGroup = _simpleNoticeObj.GetComponent<CanvasGroup>();

		// Over 0.25s alpha goes 0 to 1 while y rises from 55 to 155; the 1s fade then moves y from
		// 155 to 455.
		yield return Util.RollUp(this, 0.25f, 0f, 1f, v => {
			canvasGroup.alpha = v;
			_simpleNoticeObj.transform.localPosition = new Vector3 (0f, 55 + v * 100, 0f);
		}, ()=> stopShowSimpleNotice, Util.ExponentialEaseInOut);
		yield return new WaitForSeconds (4f);
		yield return Util.RollUp(this, 1f, 1f, 0f, v => {
			canvasGroup.alpha = 1 - v;
			_simpleNoticeObj.transform.localPosition = new Vector3 (0f, 155 + v * 300, 0f);
		}, ()=> stopShowSimpleNotice, Util.ExponentialEaseInOut);
		
		_simpleNoticeObj.SetActive (false);
		
		simpleNoticeCoroutine = null;
	}

	public void HideSimpleNotice () {
		if (simpleNoticeCoroutine != null) {
			StopCoroutine (simpleNoticeCoroutine);
			simpleNoticeCoroutine = null;
		}
		_simpleNoticeObj.SetActive(false);
	}

	/// <summary>
	/// Turning the delay off immediately shows any mission held while it was on.
	/// </summary>
	public bool setDelayMissionCompleteShow { 
		get { 
			return _setDelayMissionCompleteShow; 
		} 
		set {
			_setDelayMissionCompleteShow = value; 
			if (!setDelayMissionCompleteShow && !reservedMissionKey.IsNullOrEmpty()) {
				ShowMissionComplete(reservedMissionKey);
			}
		} 
	}

	/// <summary>
	/// A forced show ignores the delay and leaves any held key in place, so that mission still
	/// appears when the delay ends.
	/// </summary>
	public void ShowMissionComplete (string missionKey, bool force = false) {

		if (setDelayMissionCompleteShow && !force) {
			reservedMissionKey = missionKey;
		}
		else {
			if (showMissionCompleteCoroutine != null) {
				StopCoroutine(showMissionCompleteCoroutine);
			}
			showMissionCompleteCoroutine = StartCoroutine(_ShowMissionComplete (missionKey));
			if (!force) reservedMissionKey = null;
		}
	}

	IEnumerator _ShowMissionComplete (string missionKey) {

		MissionStateInfo mi = GameData.MissionInfo.GetMissionState(missionKey);
		CMissionDefinition.CMissionPrototype mp = Def.missionDefinition.missions[missionKey];
		// 스테이지 숫자 포함.
		if (mp.phases.Count > 1) {
			// For multi-phase missions the title string is a format whose placeholder takes the
			// stage number as a Roman numeral.
			_missionName.text = string.Format(ST.GetMissionST(mp.titleST), Util.ToRoman(Def.missionDefinition.GetMissionStageNum(missionKey)));
		} else {
			_missionName.text = ST.GetMissionST(mp.titleST);
		}
		// Progress is appended, for example " (3/10)" when curVal is 3 and totVal is 10.
		_missionDesc.text = ST.GetMissionST(Def.missionDefinition.code[mp.code].codeST)+String.Format(" ({0}/{1})",mi.curVal,mi.totVal);

		_missionCompleteNoticeObj.SetActive (true);

		// Slides in from y 1200 to 717 over 0.5s, holds 5s, then slides back out.
		yield return Util.RollUp( this, 0.5f,
				new Vector3 (0, 1200, 0f),
				new Vector3 (0, 717, 0f),
				v => _missionCompleteNoticeObj.transform.localPosition = v,
				null,
				Util.EasedInOutValue);
		
		yield return new WaitForSeconds (5f);
		
		yield return Util.RollUp( this, 0.5f,
				new Vector3 (0, 717, 0f),
				new Vector3 (0, 1200, 0f),
				v => _missionCompleteNoticeObj.transform.localPosition = v,
				null,
				Util.EasedInOutValue);
		
		_missionCompleteNoticeObj.SetActive (false);
	}

	public void OnClickGotoMissionPanel() {
		StopCoroutine(showMissionCompleteCoroutine);
		_missionCompleteNoticeObj.SetActive(false);
		UI.Appear<MissionPanel>(p=>p.Init());
	}

	public void HideMissionComplete () {
		if (showMissionCompleteCoroutine != null) {
			StopCoroutine(showMissionCompleteCoroutine);
		}
		_missionCompleteNoticeObj.SetActive(false);
	}

	/// <summary>
	/// BlockBackBtn is a public flag that other code can read to ignore the back button while the
	/// cover is up.
	/// </summary>
	public void BlockInput (bool showLoaindObj = true) {
		_areaBlockInput.SetActive(true);
		_loadingObj.SetActive(showLoaindObj);
		BlockBackBtn = true;
	}

	public void UnblockInput () {
		// The loading object is left as it is; ShowNetworkSlow is the path that also hides it.
		_areaBlockInput.SetActive(false);	
		BlockBackBtn = false;
	}
}
