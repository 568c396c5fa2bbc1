/*
 * Mirrors the input field's text into another Text every frame while both are active in the
 * hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextCloner : MonoBehaviour
{
    [SerializeField] public InputField _inputField;
    [SerializeField] public Text _clone;

    void Update()
    {
        if (_inputField.gameObject.activeInHierarchy && _clone.gameObject.activeInHierarchy)
            _clone.text = _inputField.text;
    }
}
