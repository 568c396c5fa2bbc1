using UnityEngine;
using UnityEngine.UI;

// Types a text into its Text a few characters at a time; Skip shows the rest at once.
public class TextTyping : MonoBehaviour
{
	[SerializeField]
	private Text _text;
	[SerializeField]
	private float _charsPerSecond = 30f;

	private string fullText = string.Empty;
	private float shownChars;

	void Awake()
	{
		if (this._text == null)
		{
			this._text = GetComponent<Text>();
		}
	}

	public void SetText(string text)
	{
		// null is taken as empty, which counts as typing already ended.
		this.fullText = text ?? string.Empty;
		this.shownChars = 0f;
		this._text.text = string.Empty;
	}

	public void Skip()
	{
		this.shownChars = this.fullText.Length;
		this._text.text = this.fullText;
	}

	public bool IsEndTyping()
	{
		return this.shownChars >= this.fullText.Length;
	}

	void Update()
	{
		if (IsEndTyping())
		{
			return;
		}
		// shownChars is fractional so slow rates still advance, e.g. 30 per second at 60 fps adds
		// 0.5 a frame, one character every two frames.
		this.shownChars = Mathf.Min(this.fullText.Length, this.shownChars + this._charsPerSecond * Time.deltaTime);
		this._text.text = this.fullText.Substring(0, (int)this.shownChars);
	}
}
