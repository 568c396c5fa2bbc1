/*
 * Sizes a count badge to the number of digits and shows the count, capped at 999.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessengerBadgeUIScript : MonoBehaviour {
	[SerializeField]
	private Text _cnt;

	private RectTransform rect;
	
	public void SetCnt(int cnt) {
		string cntStr = cnt.ToString();
		int length = cntStr.Length;
		// Each extra digit widens the badge by 15: "7" gives 60 and "42" gives 75.
		int width = 60 + (length - 1) * 15; // 15dp가 label에 상대적으로 커진 텍스트 사이즈
		if (this.rect == null) {
			rect = GetComponent<RectTransform>();
		}
		this.rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
		this._cnt.text = cnt > 999 ? "999" : cntStr;
	}
}
