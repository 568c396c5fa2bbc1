/*
 * Each frame, copies _target's sprite name onto this object's UISprite when they differ, then
 * makes it pixel-perfect.
 */
using UnityEngine;

public class UISpriteReference : MonoBehaviour 
{
    [SerializeField]
    private UISprite _target;

    private void Update () 
    {
        if (GetComponent<UISprite>().spriteName != _target.spriteName)
        {
            GetComponent<UISprite>().spriteName = _target.spriteName;
            GetComponent<UISprite>().MakePixelPerfect();
        }
    }
}
