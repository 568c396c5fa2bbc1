using UnityEngine;
using UnityEngine.UI;

// A one-line text that slides sideways in a loop when it is wider than the area it sits in.
public class SlidingText : MonoBehaviour
{
	[SerializeField]
	private Text _label;
	[SerializeField]
	private float _speed = 50f;

	public string text
	{
		get
		{
			return this._label.text;
		}
		set
		{
			this._label.text = value;
			// New text starts again from the left edge.
			this._label.rectTransform.anchoredPosition = Vector2.zero;
		}
	}

	void Update()
	{
		var area = (RectTransform)transform;
		float overflow = this._label.rectTransform.rect.width - area.rect.width;
		if (overflow <= 0f)
		{
			return;
		}
		Vector2 pos = this._label.rectTransform.anchoredPosition;
		pos.x -= this._speed * Time.deltaTime;
		// After sliding the full overflow it jumps back to 0. A label 300 wide in an area 200 wide
		// overflows by 100, which takes 2 s at speed 50.
		if (pos.x < -overflow)
		{
			pos.x = 0f;
		}
		this._label.rectTransform.anchoredPosition = pos;
	}
}
