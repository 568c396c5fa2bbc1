/*
 * Holds UI tuning data: shop cameras, tween curves and reward particle counts, whose formulas
 * OnCreate compiles into delegates that GetRewardAnimParticleNumber applies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using B83.ExpressionParser;

public class CShopCameraPrototype
{
	public float x;

	public float y;

	public float z;

	public float fov;

	public float tH;

	public float tW;

	public float aR;

	public List<int> bgRect;
    
    /// <summary>
    /// bgRect is x, y from top, width and height in 1024 pixels, and Y is flipped, so [0, 0, 512,
    /// 256] gives (0, 0.75, 0.5, 0.25).
    /// </summary>
    public Rect GetUvRect()
    {
        return new Rect(bgRect[0] / 1024f, (1024 - bgRect[1] - bgRect[3]) / 1024f, bgRect[2] / 1024f, bgRect[3] / 1024f);
    }
    
}

public class CUIConsts : IDef
{
	public FadeInOut autoFaderDuration;
	
	public float popupBGAppearTime;
	
	public Map<float[]> tweenTables;
	
	public StringMap tweenTableUse;
	
	public CMessengerTalk MessengerTalk;

	public CPictorialStudio PictorialStudio;
	
	public Dictionary<Gender, Dictionary<string, List<CShopCameraPrototype>>> shopCameras;

	/// <summary>
	/// reward anim paraticle creation factor
	/// </summary>
	public Dictionary<RewardType, string> rewardAnimParticleFactor;
	private Dictionary<RewardType, ExpressionDelegate> _rewardAnimParticleFactor = new Dictionary<RewardType, ExpressionDelegate>();
	
	public float[] GetTweenTable(TweenTableFor tweenTableFor)
	{
		// The enum name picks a table name in tweenTableUse, which then picks the curve; there is
		// no fallback here.
		return tweenTables[tweenTableUse[tweenTableFor.ToString()]];
	}
	
	public float[] GetTweenTable(string tweenTableName)
	{
		float[] tweenTable;
		if (tweenTables.TryGetValue(tweenTableName, out tweenTable))
		{
			return tweenTable;
		}
		else
		{
			// Unknown names fall back to the linear curve {0, 1}.
			return linear;
		}
	}

	public int GetRewardAnimParticleNumber(RewardType type, int number)
	{
		ExpressionDelegate exp;
		if (_rewardAnimParticleFactor.TryGetValue(type, out exp))
		{
			// The result is truncated and kept at least 1, so a formula x/10 with 5 gives 0.5,
			// then 0, then 1.
			return Math.Max(1, (int)exp(number));
		}
		else
		{
			return number;
		}
	}
	
	void IDef.OnCreate()
	{
		_rewardAnimParticleFactor.Clear();
		var parser = new ExpressionParser();
		
		foreach (var kv in rewardAnimParticleFactor)
		{
			// A formula that fails to parse is skipped, so that reward type returns number
			// unchanged.
			try
			{
				var expression = parser.EvaluateExpression(kv.Value);
				var deleg = expression.ToDelegate("x");
				_rewardAnimParticleFactor[kv.Key] = deleg;
			} 
			catch (Exception) { }
		}
	}
	
	private static float[] linear = new float[] { 0.0f, 1.0f };
}
