/*
 * Copies the text of a sibling InputField, or of a SolnetiaInputField when there is none, into a
 * target Text on every frame. It writes only when the text has changed.
 */
using UnityEngine;
using UnityEngine.UI;



public class InputFieldContentsSender : MonoBehaviour {

    #region declaration

    [SerializeField] private Text _targetText;
    
    private InputField _inputField;
    private SolnetiaInputField _solnetiaInputField;

    private string prevText;

    #endregion

    #region connect ui

    void Awake() {
        _inputField = GetComponent<InputField>();
        if (_inputField == null) {
            // The SolnetiaInputField is looked up only when no InputField is found. With neither
            // present, GetInputText returns null.
            _solnetiaInputField = GetComponent<SolnetiaInputField>();
        }
    }
    
    #endregion

    #region logic

    private string GetInputText() {
        if (_inputField != null) {
            return _inputField.text;
        }

        if (_solnetiaInputField != null) {
            return _solnetiaInputField.text;
        }

        return null;
    }

    public void OnChangeText() {
        string nextText = GetInputText();
        
        if (nextText == prevText) {
            return;
        }
        
        _targetText.text = nextText;
        if (string.IsNullOrEmpty(_targetText.text)) {
            // An empty or null input leaves a single space in the target rather than an empty
            // string.
            _targetText.text = " ";
        }
        prevText = nextText;
    }

    void Update() {
        OnChangeText();
    }

    #endregion
}
