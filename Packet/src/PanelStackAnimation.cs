/*
 * Holds the tweener lists that play when a panel appears or disappears. GetTweener picks the list
 * by direction and returns null for any other direction value.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelStackAnimation : MonoBehaviour
{
    public List<UITweener> appear;
    public List<UITweener> disappear;

    public List<UITweener> GetTweener(TweenDirection direction)
    {
        switch (direction)
        {
        case TweenDirection.Appear:
            return appear;
        case TweenDirection.Disappear:
            return disappear;
        default:
            return null;
        }
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    
    }
}
