/*
 * A header row for a reward group. Setting type writes the label and tints both background images.
 * It uses one colour when the text equals the localized event-token name and another colour for
 * every other group.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardGroupTypeListItemContext : ListItemContext
{
    [SerializeField]
    protected Image _back;
    [SerializeField]
    protected Image _back2;
    [SerializeField]
    protected Text labelType;
    
    public string type
    {
        set
        {
            labelType.text = value;
            if (labelType.text == ST.Get(RewardGroupType.eventToken.ToString()))
            {
                Color col = new Color32(129, 192, 243, 255);
                _back2.color = col;
                _back.color = col;
            }
            else
            {
                Color col = new Color32(255, 151, 200, 255);
                _back2.color = col;
                _back.color = col;
            }
        }
    }
}
