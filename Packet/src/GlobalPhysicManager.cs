/*
 * Holds two global ratios. ReduceDynamicRatio sets them at once, and Update then eases them back
 * to dynamicRatio 1 and followPositionRatio 0 over the given duration.
 */
using UnityEngine;

public class GlobalPhysicManager : MonoSingleton<GlobalPhysicManager> {
	
	public float followPositionRatio = 0f;
	public float dynamicRatio = 0.5f;
	public float durationReduceDynamic = 1f;
	public bool needStartReduceDynamic = false;

	public float timeEndReduceDynamic = -1f;
	public float valueReduceDynamic = 0.2f;
	public float valueFollowPosition = 0f;


	private void Update() {
		UpdateReduceDynamicRatio();
	}

	public void ReduceDynamicRatio(float duration = 1, float _valueReduceDynamic = 0.3f, float _valueFollowPosition = 0.8f) {
		if(duration <= 0) return;

		durationReduceDynamic = duration;
		valueReduceDynamic = _valueReduceDynamic;
		valueFollowPosition = _valueFollowPosition;

		needStartReduceDynamic = true;

		dynamicRatio = _valueReduceDynamic;
		followPositionRatio = _valueFollowPosition;
	}

	public void UpdateReduceDynamicRatio() {
		if(needStartReduceDynamic) {
			// The end time is set on the next Update rather than in ReduceDynamicRatio, so the
			// duration counts from that frame.
			timeEndReduceDynamic = Time.time + durationReduceDynamic;
			needStartReduceDynamic = false;
		}
		if(timeEndReduceDynamic < 0) return;
		
		if (timeEndReduceDynamic < Time.time) {
			dynamicRatio = 1;
			followPositionRatio = 0;
			timeEndReduceDynamic = -1;
		} else {
			// The coefficient falls from 1 to 0 and is then squared. Halfway through with the
			// defaults 0.3 and 0.8, it is 0.25, which gives dynamicRatio 0.7*0.25+0.3 = 0.475 and
			// followPositionRatio 0.8*0.75 = 0.6.
			var coefficient = ((timeEndReduceDynamic - Time.time) / durationReduceDynamic);
			coefficient *= coefficient;
			dynamicRatio = (1 - valueReduceDynamic) * coefficient + valueReduceDynamic;
			followPositionRatio = valueFollowPosition * (1 - coefficient);
		}
	}
	
}
