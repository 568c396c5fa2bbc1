/*
 * Cycles a button through states shown by a list of images, with one image active at a time, and
 * reports the new state index on each click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIMultiValuableButton : MonoBehaviour
{
    [SerializeField]
    public List<Image> images;
    [SerializeField]
    public System.Action<int> OnClickHandler;

    int _value;

    public int Value
    {
        get { return _value; }
        set
        {
            _value = value;
            // Values at or past the image count wrap to 0; for example, with 3 images, setting 3
            // shows images[0].
            if (_value >= images.Count)
            {
                _value = 0;
            }
            foreach (var image in images)
            {
                image.gameObject.SetActive(false);
            }
            images[_value].gameObject.SetActive(true);
        }
    }

    Button button;

    void Start()
    {
        // Requires a Button on the same GameObject.
        button = GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            // The increment goes through the setter, so wrap-around and image switching happen
            // before the handler sees the value.
            Value++;
            OnClickHandler.CallIfNotNull(Value);
        });
    }
}
