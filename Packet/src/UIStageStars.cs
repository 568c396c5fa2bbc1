/*
 * Setting score shows the first score children and hides the rest: score 2 with three children
 * shows two.
 */
using UnityEngine;

public class UIStageStars : MonoBehaviour {

    private int _score;

    public int score
	{
		get
		{
			return _score;
		}
		set
		{
			_score = value;
            
			for(int i=0; i<transform.childCount; ++i)
			{
				transform.GetChild(i).gameObject.SetActive(i<score);
			}
		}
	}

}
