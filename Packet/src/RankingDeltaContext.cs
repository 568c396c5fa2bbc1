using UnityEngine;
using UnityEngine.UI;

// How far a rank moved since the last ranking: up, down or unchanged, and by how much.
public class RankingDeltaContext : MonoBehaviour
{
	[SerializeField]
	GameObject _up;
	[SerializeField]
	GameObject _down;
	[SerializeField]
	GameObject _same;
	[SerializeField]
	Text _text;

	/// <summary>
	/// A positive delta shows the up mark. The text shows the size without sign, so -3 shows "3"
	/// and 0 shows "-".
	/// </summary>
	public void SetDelta(int delta)
	{
		_up.SetActive(delta > 0);
		_down.SetActive(delta < 0);
		_same.SetActive(delta == 0);
		_text.text = delta == 0 ? "-" : Mathf.Abs(delta).ToString();
	}
}
