using UnityEngine;
using UnityEngine.UI;

// The "waiting for players" box shown before a contest starts.
public class ContestStartWaitingContext : MonoBehaviour
{
	[SerializeField] private Text _userCntText;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void SetCurrentUserCnt(int cnt)
	{
		// Shows the count against maxRealUserCnt, e.g. 3 of 8 reads "3/8".
		_userCntText.text = string.Format("{0}/{1}", cnt, Def.contestDefinition.maxRealUserCnt);
	}
}
