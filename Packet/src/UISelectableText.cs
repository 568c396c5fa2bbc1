/*
 * Shows a text whose style setters write to both a visible and a hidden Text element, with editing
 * done through an InputField. A click toggles selection when Selectable is true. While the text is
 * selected, a screen-transform gesture drags it. StartEdit opens the field for typing and
 * OnEditEnd closes it.
 */
using System;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
 
public class UISelectableText : MonoBehaviour, IPointerClickHandler {

	[SerializeField]
	private Text _text;
	[SerializeField]
	private Text _hiddenText;
	[SerializeField]
	private InputField _inputField;
	[SerializeField]
	private BetterOutline _outline;
	[SerializeField]
	private GameObject _selectedGo;

	[SerializeField]
	private ScreenTransformGesture _gesture;

	public bool Selectable { get; set; }
	private bool _selected;
	public bool Selected {
		get { return _selected; }
		// Also shows or hides the selection marker object, so the marker always matches this flag.
		set {
			_selected = value;
			_selectedGo.SetActive (value);
		}
	}

	public Action OnSelected;
	
	public string Text {
		get {
			return _inputField.text;
		}
		set {
			_inputField.text = value;
		}
	}

	public TextAnchor Alignment {
		get {
			return _text.alignment;
		}
		set {
			_text.alignment = value;
			_hiddenText.alignment = value;
		}
	}

	public FontStyle FontStyle {
		get {
			return _text.fontStyle;
		}
		set {
			_text.fontStyle = value;
			_hiddenText.fontStyle = value;
		}
	}

	public Color FontColor {
		get {
			return _text.color;
		}
		// Only the visible text gets the colour, unlike the other style setters.
		set {
			_text.color = value;
		}
	}

	public int FontSize {
		get {
			return _text.fontSize;
		}
		set {
			_text.fontSize = value;
			_hiddenText.fontSize = value;
		}
	}

	public Color OutlineColor {
		get {
			return _outline.effectColor;
		}
		set {
			_outline.effectColor = value;
		}
	}

	public int OutlineSize {
		get {
			return (int)_outline.effectDistance.x;
		}
		set {
			// A size of 0 turns the outline off, and any other value turns it on. The distance is
			// stored in both cases, and the getter returns its x truncated to int.
			if (value == 0) {
				_outline.enabled = false;
			}
			else {
				if (!_outline.enabled) {
					_outline.enabled = true;
				}
			}
		
			_outline.effectDistance = new Vector2(value, value);
		}
	}

	void Awake()
	{
		// Subscribed in Awake, so drags are handled before Start runs.
		_gesture.Transformed += MoveHandler;
	}

	private void Start()
	{
		Selectable = true;
		// Going through the setter also hides the selection marker at startup.
		Selected = false;
	}

	public void StartEdit()
	{
		_inputField.gameObject.SetActive(true);
		_inputField.enabled = true;
		EventSystem.current.SetSelectedGameObject(_inputField.gameObject, null);
		// A synthetic click on the field, after selecting it, starts text entry without a real
		// tap.
		_inputField.OnPointerClick(new PointerEventData(EventSystem.current));
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (Selectable) {
			Selected = !Selected;
		}
	}

	void MoveHandler(object sender, EventArgs e)
	{
		if (Selected) {
			// The gesture delta is added in screen space. Converting back with the same screen z
			// keeps the object at its original camera depth.
			Vector3 objectPos = Camera.main.WorldToScreenPoint(transform.position);
			Vector3 newPos = objectPos + _gesture.DeltaPosition;

			Vector3 v3 = Camera.main.ScreenToWorldPoint(newPos);
			transform.position = v3;
		}
	}

	public void OnEditEnd()
	{
		_inputField.enabled = false;
	}
}
